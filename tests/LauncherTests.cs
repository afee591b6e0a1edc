/*
 * Each test first empties the CraftStudio folder in the user's application data and seeds its
 * Auth.cfg with remembered credentials for alice. Some tests then start a master process with
 * given versions and accounts and log in through MasterClient directly. Others run the launcher's
 * window and act on it from a 50 ms Forms timer, finding controls by their text, clicking buttons
 * and stepping through the scenario with local counters or flags until they close the form. Update
 * tests put zip archives under WEB_ROOT/files for the file server and afterwards check which files
 * are in the data folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CraftStudioLauncher;
using CraftStudioMasterCommon;
using Ionic.Zip;
using Xunit;

// Drives the launcher as its Main starts it, against the master stand-in and the file server that tests/run starts
public class LauncherTests : IDisposable
{
	public static readonly string WebRoot = Environment.GetEnvironmentVariable("WEB_ROOT");
	/// <summary>
	/// The launcher's real data folder: the constructor deletes and recreates it before every test,
	/// so anything already there is lost when the tests run.
	/// </summary>
	private static readonly string DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CraftStudio");
	/// <summary>
	/// Stays null until StartMaster, which is why StopMaster uses ?. and tests that never start a
	/// master still dispose.
	/// </summary>
	private Process mMaster;

	public LauncherTests()
	{
		if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
		Directory.CreateDirectory(DataPath);
		// The login page test expects these values back in its fields, and alice:secret is the
		// account the master is started with elsewhere.
		new Authentication { Username = "alice", Password = "secret", RememberMe = true }.WriteToFile(Path.Combine(DataPath, "Auth.cfg"));
	}

	public void Dispose()
	{
		StopMaster();
	}

	private void StartMaster(params string[] _args)
	{
		// The test of a known account expects the first three arguments back as the client, server
		// and runtime versions, in that order; later arguments are user:password accounts or
		// options.
		mMaster = Process.Start(new ProcessStartInfo("mono", "MasterServer.exe " + string.Join(" ", _args)) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
		// ReadLine blocks until the master prints its first line, so the test does not connect
		// before the master is listening.
		mMaster.StandardOutput.ReadLine();	// listening
	}

	private void StopMaster()
	{
		mMaster?.Kill();
		mMaster?.WaitForExit();
	}

	private static string LogIn(string _strUsername, string _strPassword)
	{
		var _client = new MasterClient();
		string _strResult = null;
		// Whichever handler fires first sets _strResult, which ends the loop below.
		_client.ConnectedHandler = (_type, _strClient, _strServer, _strRuntime) => _strResult = $"{_type} {_strClient} {_strServer} {_strRuntime}";
		_client.DisconnectedHandler = (_reason, _strMessage) => _strResult = $"{_reason}: {_strMessage}";
		_client.Connect(_strUsername, _strPassword, "studio-host.example", Network.MasterPort);
		// Pumps at most 500 times 10 ms, about 5 s; if neither handler fires, the result stays
		// null.
		for (int i = 0; _strResult == null && i < 500; i++)
		{
			Thread.Sleep(10);
			_client.Pump();
		}
		_client.Reset();
		return _strResult;
	}

	[Fact]
	public void TheMasterApprovesAKnownAccountAsBasicWithTheLatestVersions()
	{
		StartMaster("1.2", "3.4", "5.6", "alice:secret");
		Assert.Equal("Basic 1.2 3.4 5.6", LogIn("alice", "secret"));
	}

	[Fact]
	public void TheMastersRefusalsReachTheLauncher()
	{
		// No master is running yet, so the connection fails; only the reason is checked, as the
		// text after it can vary.
		Assert.StartsWith("CouldNotConnect: ", LogIn("alice", "secret"));
		StartMaster("1", "1", "1", "alice:secret");
		Assert.Equal("Unknown: Wrong username or password", LogIn("alice", "wrong"));
		StopMaster();
		// A master one protocol version ahead of the client refuses it with
		// ProtocolVersionMismatch, whose message is the same word.
		StartMaster("1", "1", "1", "alice:secret", "--protocol=" + (Network.ProtocolVersion + 1));
		Assert.Equal("ProtocolVersionMismatch: ProtocolVersionMismatch", LogIn("alice", "secret"));
	}

	// Runs the launcher's window, calling _onTick on its thread every 50 ms, until the launcher closes (or 30 s have passed)
	private static void RunLauncher(Action<Form> _onTick)
	{
		var _launcher = new CraftStudioLauncher.CraftStudioLauncher();
		// The launcher's Window wraps a Form, so its handle leads back to that Form.
		var _form = (Form)Control.FromHandle(_launcher.Window.Handle);
		using (var _timer = new System.Windows.Forms.Timer { Interval = 50 })
		{
			var _watch = Stopwatch.StartNew();
			_timer.Tick += (_sender, _args) =>
			{
				// Exit closes the form, so a scenario that stalls ends Run and fails its asserts
				// instead of hanging.
				if (_watch.Elapsed.TotalSeconds > 30) _launcher.Exit();
				else _onTick(_form);
			};
			_timer.Start();
			// Run blocks in the message loop; this Forms timer ticks on that same thread, so
			// _onTick may touch controls directly.
			_launcher.Run();
		}
	}

	private static IEnumerable<Control> All(Control _parent)
	{
		// Depth first, each control before its own children: a form holding a panel with a button
		// gives the panel, then the button.
		return _parent.Controls.Cast<Control>().SelectMany(_c => All(_c).Prepend(_c));
	}

	private static Control Find(Form _form, string _strText)
	{
		// Hidden or disabled controls are skipped, so null means the control is not offered yet;
		// StartsWith lets a prefix stand for a longer text.
		return All(_form).FirstOrDefault(_c => _c.Text.StartsWith(_strText) && _c.Visible && _c.Enabled);
	}

	/// <summary>
	/// Does nothing when no such button is shown, so ticks may ask for buttons that have not
	/// appeared yet.
	/// </summary>
	private static void Click(Form _form, string _strButton)
	{
		(Find(_form, _strButton) as Button)?.PerformClick();
	}

	private static string PictureSizes(Form _form)
	{
		// Each size prints like {Width=3, Height=5}; a box with no image adds an empty entry.
		return string.Join(" ", All(_form).OfType<PictureBox>().Select(_p => _p.Image?.Size));
	}

	private static void ServePicture(string _strUsername, int _iWidth, int _iHeight)
	{
		Directory.CreateDirectory(Path.Combine(WebRoot, "users", _strUsername));
		// Distinct sizes tell the users' pictures apart in the window; Save with no format writes
		// a PNG for a new bitmap.
		new System.Drawing.Bitmap(_iWidth, _iHeight).Save(Path.Combine(WebRoot, "users", _strUsername, "Picture.png"));
	}

	[Fact]
	public void TheLoginPageIsFilledFromAuthCfgAndLeavingTheUsernameShowsThatUsersPicture()
	{
		ServePicture("alice", 3, 5);
		ServePicture("carol", 4, 4);
		string _strFields = null;
		int _iStep = 0;
		RunLauncher(_form =>
		{
			// Ordering by Top gives the username box first and the password box second.
			var _boxes = All(_form).OfType<TextBox>().OrderBy(_b => _b.Top).ToArray();	// username, password
			// Waits for alice's 3 by 5 picture, loaded for the username taken from Auth.cfg,
			// before reading the fields.
			if (_iStep == 0 && PictureSizes(_form).Contains("{Width=3, Height=5}"))
			{
				_strFields = string.Join(" ", _boxes.Select(_b => _b.Text)) + " " + ((CheckBox)Find(_form, "Remember me")).Checked;
				_boxes[0].Text = "nobody";
				// Moving focus to the password box leaves the username box, which is what makes
				// the window show a picture for nobody.
				_boxes[1].Focus();
				_iStep++;
			}
			else if (_iStep == 1 && PictureSizes(_form).Contains("{Width=72, Height=72}"))
			{
				_boxes[0].Text = "carol";
				// Focus enters the username box on this tick and leaves it on the next, so that
				// carol's picture is requested.
				_boxes[0].Focus();
				_iStep++;
			}
			else if (_iStep == 2)
			{
				_boxes[1].Focus();
				_iStep++;
			}
			else if (_iStep == 3 && PictureSizes(_form).Contains("{Width=4, Height=4}"))
			{
				_form.Close();
				_iStep++;
			}
		});
		// A step of 4 proves every step ran before the form closed, rather than the 30 s limit
		// ending the run.
		Assert.Equal(("alice secret True", 4), (_strFields, _iStep));
	}

	[Fact]
	public void WithoutAMasterLogInStoresTheCredentialsThenSaysItCouldNotConnectAndCancelGoesBack()
	{
		bool _bSawMessage = false;
		RunLauncher(_form =>
		{
			// With no master running, logging in is expected to show this message; Close dismisses
			// it and Cancel returns to the login page.
			if (!_bSawMessage && Find(_form, "Could not connect to the master server: ") != null)
			{
				_bSawMessage = true;
				Click(_form, "Close");
				Click(_form, "Cancel");
			}
			else if (_bSawMessage && Find(_form, "Log in") != null)
			{
				_form.Close();
			}
			else if (Find(_form, "Log in") != null)
			{
				// The password box is the only one with a PasswordChar; it is typed into before
				// Log in.
				All(_form).OfType<TextBox>().Single(_b => _b.PasswordChar != 0).Text = "typed";
				Click(_form, "Log in");
			}
		});
		var _stored = new Authentication();
		_stored.ReadFromFile(Path.Combine(DataPath, "Auth.cfg"));
		Assert.True(_bSawMessage);
		// The password is stored even though the connection failed, so it was written before the
		// attempt.
		Assert.Equal("typed", _stored.Password);
	}

	/// <summary>
	/// Parts installed by InstallPart carry this assembly, so they count as already at the version
	/// the master is started with.
	/// </summary>
	private static readonly string Version = typeof(Authentication).Assembly.GetName().Version.ToString();

	// What a part's folder holds: an assembly of the given version, and for the client and runtime the bundle's program
	private static Dictionary<string, byte[]> Part(string _strName)
	{
		byte[] _assembly = File.ReadAllBytes(typeof(Authentication).Assembly.Location);
		// The server is a single program at its folder's root; client and runtime get a bundle
		// whose MacOS script touches started in its working directory.
		if (_strName == "Server") return new Dictionary<string, byte[]> { ["CraftStudioServer.exe"] = _assembly };
		string _strBundle = $"CraftStudio{_strName}.app/Contents/";
		return new Dictionary<string, byte[]>
		{
			[_strBundle + $"MonoBundle/CraftStudio{_strName}.exe"] = _assembly,
			[_strBundle + $"MacOS/CraftStudio{_strName}"] = Encoding.ASCII.GetBytes("#!/bin/sh\ntouch started\n"),
		};
	}

	private static void InstallPart(string _strName)
	{
		foreach (var _file in Part(_strName))
		{
			string _strPath = Path.Combine(DataPath, _strName, _file.Key);
			Directory.CreateDirectory(Path.GetDirectoryName(_strPath));
			File.WriteAllBytes(_strPath, _file.Value);
		}
	}

	private static void LogInUntilTheLauncherCloses()
	{
		RunLauncher(_form =>
		{
			// Clicks whichever of the two buttons is shown; the scenario relies on the launcher
			// closing itself after starting the client.
			Click(_form, "Log in");
			Click(_form, "Download update");
		});
		// The client's script runs as its own process, so this waits up to 100 times 50 ms for its
		// started file.
		for (int i = 0; !File.Exists(Path.Combine(DataPath, "Client", "started")) && i < 100; i++) Thread.Sleep(50);
	}

	[Fact]
	public void LogInUpdatesEveryPartToTheLatestVersionKeepingTheServersProjects()
	{
		foreach (string _strName in new[] { "Client", "Runtime", "Server" })
		{
			string _strZip = Path.Combine(WebRoot, "files", _strName == "Server" ? "" : "OSX", $"CraftStudio{_strName}", $"CraftStudio{_strName}{Version}.zip");
			Directory.CreateDirectory(Path.GetDirectoryName(_strZip));
			using (var _zip = new ZipFile())
			{
				// Entries sit inside a folder named after the part and version, which is the
				// folder the launcher moves in.
				foreach (var _file in Part(_strName)) _zip.AddEntry($"CraftStudio{_strName}{Version}/{_file.Key}", _file.Value);
				_zip.Save(_strZip);
			}
		}
		// An existing project that the update must leave in place.
		Directory.CreateDirectory(Path.Combine(DataPath, "Server", "Projects", "Demo"));
		StartMaster(Version, Version, Version, "alice:secret");

		LogInUntilTheLauncherCloses();
		foreach (string _strPath in new[] { "Client/started", "Client/CraftStudioClient.app/Contents/MonoBundle/CraftStudioClient.exe", "Runtime/CraftStudioRuntime.app/Contents/MacOS/CraftStudioRuntime", "Server/CraftStudioServer.exe", "Server/Projects/Demo" })
		{
			Assert.True(File.Exists(Path.Combine(DataPath, _strPath)) || Directory.Exists(Path.Combine(DataPath, _strPath)), _strPath);
		}
	}

	[Fact]
	public void AServerUpdateThatFailsSaysSoAndKeepsTheServersProjects()
	{
		// Client and runtime are current, so only the server is offered as an update.
		foreach (string _strName in new[] { "Client", "Runtime" }) InstallPart(_strName);
		Directory.CreateDirectory(Path.Combine(DataPath, "Server", "Projects", "Demo"));
		string _strZip = Path.Combine(WebRoot, "files", "CraftStudioServer", $"CraftStudioServer{Version}.zip");
		Directory.CreateDirectory(Path.GetDirectoryName(_strZip));
		using (var _zip = new ZipFile())
		{
			_zip.AddEntry("AnotherFolder/CraftStudioServer.exe", Part("Server")["CraftStudioServer.exe"]);	// not the folder that the launcher moves in
			_zip.Save(_strZip);
		}
		StartMaster(Version, Version, Version, "alice:secret");

		var _messages = new List<string>();
		RunLauncher(_form =>
		{
			// Any other open form is taken as the launcher's message box.
			var _messageBox = Application.OpenForms.Cast<Form>().FirstOrDefault(_f => _f != _form);
			if (_messageBox != null)
			{
				_messages.Add(_messageBox.Text);
				_messageBox.Close();
				// The second attempt then fails on an unreadable archive instead of a wrong
				// folder.
				File.WriteAllText(_strZip, "not a zip");	// then a corrupt archive
			}
			else if (_messages.Count == 2) _form.Close();
			else
			{
				Click(_form, "Log in");
				Click(_form, "Download update");
			}
		});
		// Both kinds of failure are expected to give the same message.
		Assert.Equal("Could not update the server, Could not update the server", string.Join(", ", _messages));
		Assert.True(Directory.Exists(Path.Combine(DataPath, "Server", "Projects", "Demo")));
	}

	[Fact]
	public void WithNothingNewerLogInStoresTheCredentialsAndLaunchesTheClientAtOnce()
	{
		foreach (string _strName in new[] { "Client", "Runtime", "Server" }) InstallPart(_strName);
		StartMaster(Version, Version, Version, "alice:secret");

		LogInUntilTheLauncherCloses();
		var _stored = new Authentication();
		_stored.ReadFromFile(Path.Combine(DataPath, "Auth.cfg"));
		Assert.True(File.Exists(Path.Combine(DataPath, "Client", "started")));
		// The account type comes from the master's answer, stored on login.
		Assert.Equal(UserAccountType.Basic, _stored.AccountType);
	}
}
