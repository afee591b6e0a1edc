/*
 * Runs the launcher's main menu: it logs the user in to the master server, brings the client,
 * runtime and server installs up to date, then starts the client app. On login, DoLogin installs
 * handlers on MasterClient and connects; Update pumps that client every frame. The connected
 * handler stores the latest version strings and calls LaunchOrUpdate. LaunchOrUpdate compares them
 * with the local versions read from assembly metadata at construction. Each mismatch starts a
 * single DownloadFile, whose completion callback unpacks the archive, records the new local
 * version and calls LaunchOrUpdate again. When all versions match, LaunchCraftStudio starts the
 * client and sets a flag that makes Update exit the game.
 */
using System;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NuclearWinter.UI;
using Group = NuclearWinter.UI.Group;
using Lidgren.Network;
using Ionic.Zip;
using CraftStudioMasterCommon;
using CraftStudioLauncher.i18n;
using Mono.Unix.Native;
using MonoMac.AppKit;

namespace CraftStudioLauncher
{
	/// <summary>
	/// Swaps two pages in and out of mContentGroup: the login form, and a connecting page with a
	/// spinner, a status label and a cancel button.
	/// </summary>
	internal class MainMenuManager : MenuManager<CraftStudioLauncher>
	{
		private string mstrLocalClientVersion;	// if empty, then not installed
		private string mstrLocalServerVersion;	// if empty, then not installed
		private string mstrLocalRuntimeVersion;	// if empty, then not installed
		/// <summary>
		/// Set only by the master server's connected handler. LaunchOrUpdate compares these with
		/// plain string inequality, so any difference, older or newer, triggers a download.
		/// </summary>
		private string mstrLatestClientVersion;
		private string mstrLatestServerVersion;
		private string mstrLatestRuntimeVersion;
		/// <summary>
		/// Holds one page at a time; DoLogin and DisplayLoginPage clear it before adding the page
		/// to show.
		/// </summary>
		private Group mContentGroup;
		//
		private Group mLoginPage;
		/// <summary>
		/// Kept for the menu's lifetime; UpdateUserPicture never disposes this texture, only
		/// downloaded ones that replaced it.
		/// </summary>
		private Texture2D mDefaultUserPicture;
		private Image mUserPictureImage;
		private EditBox mUsernameEditBox;
		private EditBox mPasswordEditBox;
		//
		private Group mConnectingPage;
		private Label mConnectionStatusLabel;
		private Button mCancelButton;
		//
		MasterClient mMasterClient;
		/// <summary>
		/// Assigned by DownloadFile and set back to null when a download completes, so it is
		/// non-null only while a download is in flight. The cancel button checks it before
		/// cancelling.
		/// </summary>
		private WebClient mWebClient;
		/// <summary>
		/// Set after the client has been launched; Update acts on it at the start of the next frame
		/// instead of exiting from inside the launch code.
		/// </summary>
		private bool mbReadyToExit;

		public MainMenuManager(CraftStudioLauncher _game)
			: base(_game, _game.UIStyle, _game.Content)
		{
			// GetVersion turns a missing or unreadable file into an empty string, so a fresh
			// machine starts with all three local versions empty and every component gets
			// downloaded.
			mstrLocalClientVersion = GetVersion(Path.Combine(Game.ClientPath, "CraftStudioClient.app", "Contents", "MonoBundle", "CraftStudioClient.exe"));
			mstrLocalServerVersion = GetVersion(Path.Combine(Game.ServerPath, "CraftStudioServer.exe"));
			mstrLocalRuntimeVersion = GetVersion(Path.Combine(Game.RuntimePath, "CraftStudioRuntime.app", "Contents", "MonoBundle", "CraftStudioRuntime.exe"));

			mMasterClient = new MasterClient();

			// The shadow panel's insets are 25 smaller on each side than the main panel's (170 vs
			// 195, 135 vs 160, 65 vs 90), so it extends 25 pixels beyond the panel all round.
			var _shadowPanel = new Panel(MenuScreen, Content.Load<Texture2D>("Sprites/Panels/ShadowPanel"), 50);
			_shadowPanel.AnchoredRect = AnchoredRect.CreateFull(170, 135, 170, 65);
			MenuScreen.Root.AddChild(_shadowPanel);

			var _panel = new Panel(MenuScreen, MenuScreen.Style.Panel, MenuScreen.Style.PanelCornerSize);
			_panel.AnchoredRect = AnchoredRect.CreateFull(195, 160, 195, 90);
			MenuScreen.Root.AddChild(_panel);

			var _logo = new Image(MenuScreen, Content.Load<Texture2D>("Sprites/CraftStudioLogo"));
			_logo.AnchoredRect = AnchoredRect.CreateTopAnchored(0, 60, 0, _logo.ContentHeight);
			MenuScreen.Root.AddChild(_logo);

			mContentGroup = new Group(MenuScreen);
			mContentGroup.AnchoredRect = AnchoredRect.CreateFull(140, 100, 140, 60);
			MenuScreen.Root.AddChild(mContentGroup);

			string _strLauncherVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
			var _copyrightLabel = new Label(MenuScreen, string.Format("© Norrefen Labs 2012-2013 — Launcher v{0}", _strLauncherVersion), Anchor.Auto, Color.Black * 0.375f);
			_copyrightLabel.Font = MenuScreen.Style.SmallFont;
			_copyrightLabel.AnchoredRect = AnchoredRect.CreateBottomAnchored(0, 20, 0, 20);
			MenuScreen.Root.AddChild(_copyrightLabel);

			mLoginPage = new Group(MenuScreen);
			//
			var _userPicturePanel = new Panel(MenuScreen, Content.Load<Texture2D>("Sprites/Panels/ToolPanel"), 10);
			_userPicturePanel.Padding = new Box(6);
			_userPicturePanel.AnchoredRect = AnchoredRect.CreateTopLeftAnchored(70, 150, 84, 84);
			mLoginPage.AddChild(_userPicturePanel);
			//
			mDefaultUserPicture = Content.Load<Texture2D>("Sprites/UserPictures/Default");
			mUserPictureImage = new Image(MenuScreen, mDefaultUserPicture);
			mUserPictureImage.Stretch = true;
			_userPicturePanel.AddChild(mUserPictureImage);
			//
			var _fieldsGroup = new BoxGroup(MenuScreen, Orientation.Vertical, 2, Anchor.Auto);
			_fieldsGroup.AnchoredRect = AnchoredRect.CreateTopAnchored(70, 150, 70, 126);
			mLoginPage.AddChild(_fieldsGroup);
			//
			mUsernameEditBox = new EditBox(MenuScreen, Game.Authentication.Username);
			mUsernameEditBox.AnchoredRect = AnchoredRect.CreateFull(86, 0, 0, 0);
			_fieldsGroup.AddChild(mUsernameEditBox, true);
			mUsernameEditBox.TextColor = MenuScreen.Style.DefaultTextColor;
			mUsernameEditBox.PlaceholderText = Strings.Username;
			// Returning false rejects the typed character, so accented and other non-ASCII letters
			// can't be entered either.
			mUsernameEditBox.TextEnteredHandler = _char =>
				(_char >= 'a' && _char <= 'z') || (_char >= 'A' && _char <= 'Z') || (_char >= '0' && _char <= '9');	// only accept alphanumerical chars
			mUsernameEditBox.FocusHandler = EditBox.SelectAll;
			// The picture is refreshed when the field loses focus rather than on each keystroke.
			// This means one fetch per edited name.
			mUsernameEditBox.BlurHandler = (EditBox e) =>
				{
					mUsernameEditBox.ClearSelection();
					UpdateUserPicture();
				};
			// Loads the picture for the username restored from saved authentication.
			UpdateUserPicture();
			//
			mPasswordEditBox = new EditBox(MenuScreen, Game.Authentication.Password);
			mPasswordEditBox.AnchoredRect = AnchoredRect.CreateFull(86, 0, 0, 0);
			_fieldsGroup.AddChild(mPasswordEditBox, true);
			mPasswordEditBox.TextColor = MenuScreen.Style.DefaultTextColor;
			mPasswordEditBox.PlaceholderText = Strings.Password;
			mPasswordEditBox.PasswordChar = '•';
			mPasswordEditBox.FocusHandler = EditBox.SelectAll;
			mPasswordEditBox.BlurHandler = (EditBox e) =>
				{
					mPasswordEditBox.ClearSelection();
				};
			mPasswordEditBox.ValidateHandler = (EditBox e) =>
				{
					DoLogin();
				};
			//
			var _actionsGroup = new BoxGroup(MenuScreen, Orientation.Horizontal, 2, Anchor.Auto);
			_fieldsGroup.AddChild(_actionsGroup, true);
			//
			var _rememberMeCheckbox = new CheckBox(MenuScreen, Strings.RememberMe);
			_actionsGroup.AddChild(_rememberMeCheckbox, true);
			// The checkbox only toggles the in-memory flag; credentials reach disk later, in
			// DoLogin or LaunchCraftStudio.
			_rememberMeCheckbox.CheckState = Game.Authentication.RememberMe ? CheckBoxState.Checked : CheckBoxState.Unchecked;
			_rememberMeCheckbox.ChangeHandler = (_checkBox, _state) =>
				{
					Game.Authentication.RememberMe = (_state == CheckBoxState.Checked);
				};
			//
			var _createAccountLabel = new Label(MenuScreen, Strings.CreateAccount, Anchor.Auto);
			_createAccountLabel.ClickHandler = (e) =>
				{
					Process.Start("http://studio-host.example/signup");
				};
			_createAccountLabel.Underline = true;
			_createAccountLabel.Color = MenuScreen.Style.DefaultLinkColor;
			_actionsGroup.AddChild(_createAccountLabel);
			//
			var _submitButton = new Button(MenuScreen, i18n.Strings.LogIn);
			_actionsGroup.AddChild(_submitButton);
			// Enter in either field and the button all lead to DoLogin, which ignores calls while
			// a connection is already running.
			mUsernameEditBox.ValidateHandler = mPasswordEditBox.ValidateHandler =
				(EditBox e) =>
				{
					DoLogin();
				};
			_submitButton.ClickHandler = (Button e) =>
				{
					DoLogin();
				};


			mConnectingPage = new Group(MenuScreen);
			//
			var _wheel = new SpinningWheel(MenuScreen, Content.Load<Texture2D>("Sprites/Menu/SpinningWheel"));
			_wheel.AnchoredRect = AnchoredRect.CreateCentered(_wheel.ContentWidth, _wheel.ContentHeight);
			_wheel.AnchoredRect.Top = 130;
			mConnectingPage.AddChild(_wheel);
			//
			mConnectionStatusLabel = new Label(MenuScreen, string.Empty, Anchor.Auto);
			mConnectionStatusLabel.AnchoredRect = AnchoredRect.CreateBottomAnchored(20, 80, 20, MenuScreen.Style.DefaultButtonHeight);
			mConnectingPage.AddChild(mConnectionStatusLabel);
			//
			var _buttonGroup = new BoxGroup(MenuScreen, Orientation.Horizontal, 0, Anchor.Auto);
			_buttonGroup.AnchoredRect = AnchoredRect.CreateBottomAnchored(20, 40, 20, MenuScreen.Style.DefaultButtonHeight);
			mConnectingPage.AddChild(_buttonGroup);
			//
			mCancelButton = new Button(MenuScreen, i18n.Strings.Cancel);
			// Resets the master connection and cancels any download. A cancelled download's
			// completion handler returns without calling either callback, so the login page shown
			// here stays the final state.
			mCancelButton.ClickHandler = (Button e) =>
				{
					mMasterClient.Reset();
					if (mWebClient != null && mWebClient.IsBusy)
					{
						mWebClient.CancelAsync();
					}
					DisplayLoginPage();
				};
			_buttonGroup.AddChild(mCancelButton);


			mContentGroup.AddChild(mLoginPage);

			// The username field starts with focus, since it leads the login form.
			MenuScreen.Focus(mUsernameEditBox);
			Game.IsMouseVisible = true;
		}

		/// <summary>
		/// Drops back to the default picture at once and disposes the previous texture if it was a
		/// downloaded one, then asks for the new user's picture. A null buffer, meaning no picture,
		/// leaves the default in place.
		/// </summary>
		private void UpdateUserPicture()
		{
			Texture2D _previousPicture = mUserPictureImage.Texture;
			mUserPictureImage.Texture = mDefaultUserPicture;
			if (_previousPicture != mDefaultUserPicture)
			{
				_previousPicture.Dispose();
			}
			UserAccount.GetPicture(mUsernameEditBox.Text, _buffer =>
				{
					if (_buffer != null)
					{
						mUserPictureImage.Texture = Texture2D.FromStream(Game.GraphicsDevice, new MemoryStream(_buffer));
					}
				});
		}

		private string GetVersion(string _strFilepath)
		{
			string _strVersion;
			try
			{
				_strVersion = AssemblyName.GetAssemblyName(_strFilepath).Version.ToString();
			}
			catch
			{
				_strVersion = string.Empty;
			}
			return _strVersion;
		}

		/// <summary>
		/// The exit flag is checked before pumping, so the frame after a launch ends the game. The
		/// master client is pumped only here, so it advances only while this menu is updated.
		/// </summary>
		public override void Update(float _fElapsedTime)
		{
			if (mbReadyToExit)
			{
				Game.Exit();
			}
			mMasterClient.Pump();
			base.Update(_fElapsedTime);
		}

		/// <summary>
		/// Stores the typed credentials, optionally writes them to disk, switches to the connecting
		/// page, installs fresh connection handlers and connects. A failed credentials write aborts
		/// before any network activity and leaves the login page shown.
		/// </summary>
		private void DoLogin()
		{
			// Any status other than NotRunning means a login is already under way. Handlers call
			// Reset before leaving, which presumably returns the client to NotRunning for the next
			// attempt.
			if (mMasterClient.Status != NetPeerStatus.NotRunning || mUsernameEditBox.Text == string.Empty)
			{
				return;
			}
			//
			if (Game.Authentication.Username != mUsernameEditBox.Text)
			{
				Game.Authentication.Username = mUsernameEditBox.Text;
				Game.Authentication.AccountType = UserAccountType.None;
			}
			Game.Authentication.Password = mPasswordEditBox.Text;
			if (Game.Authentication.RememberMe)
			{
				try
				{
					UpdateStoredCredentials();
				}
				catch (Exception _error)
				{
					System.Windows.Forms.MessageBox.Show(string.Format(Strings.CouldNotWriteLoginFile, _error.Message), Strings.CouldNotStartCraftStudioTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
					return;
				}
			}
			//
			mContentGroup.Clear();
			mContentGroup.AddChild(mConnectingPage);
			MenuScreen.Focus(mCancelButton);
			mConnectionStatusLabel.Text = Strings.StatusCheckingForUpdates;
			// The handlers are reassigned on every login, replacing those of the previous attempt.
			mMasterClient.ConnectedHandler = (_accountType, _strClientVersion, _strServerVersion, _strRuntimeVersion) =>
			{
				// The connection is reset as soon as the versions are known, because the rest of
				// the flow only needs these strings.
				Game.Authentication.AccountType = _accountType;
				mstrLatestClientVersion = _strClientVersion;
				mstrLatestServerVersion = _strServerVersion;
				mstrLatestRuntimeVersion = _strRuntimeVersion;
				mMasterClient.Reset();
				LaunchOrUpdate();
			};
			mMasterClient.DisconnectedHandler = (_reason, _strMessage) =>
			{
				mMasterClient.Reset();
				switch (_reason)
				{
					// An installed client, meaning a non-empty local version, lets the user start
					// offline; with nothing installed only a close button is offered.
					case MasterClient.DisconnectReason.CouldNotConnect:
						if (mstrLocalClientVersion != string.Empty)
						{
							MessagePopup.Setup(Strings.MasterServerErrorTitle, string.Format(Strings.CouldNotConnectStartAnyway, _strMessage), Strings.StartAnyway, NuclearWinter.i18n.Common.Close, _bConfirm =>
								{
									if (_bConfirm)
									{
										LaunchCraftStudio(true);
									}
									else
									{
										DisplayLoginPage();
									}
								});
							// The popup height is two corner sizes plus four button heights plus
							// 20. For example, a corner of 10 and buttons of 40 give 20 + 160 + 20
							// = 200.
							MessagePopup.Open(600, MenuScreen.Style.PopupFrameCornerSize * 2 + MenuScreen.Style.DefaultButtonHeight * 4 + 20);
						}
						else
						{
							MessagePopup.Setup(Strings.MasterServerErrorTitle, string.Format(Strings.CouldNotConnect, _strMessage), NuclearWinter.i18n.Common.Close, false);
							MessagePopup.Open(600, MenuScreen.Style.PopupFrameCornerSize * 2 + MenuScreen.Style.DefaultButtonHeight * 4 + 20);
						}
						break;
					// A protocol mismatch is treated as an outdated launcher, and the user is
					// offered a download of the new launcher package.
					case MasterClient.DisconnectReason.ProtocolVersionMismatch:
						MessagePopup.Setup(Strings.LauncherUpdateAvailableTitle, Strings.LauncherUpdateAvailable, Strings.InstallUpdate, NuclearWinter.i18n.Common.Cancel, _bConfirm =>
						{
							if (_bConfirm)
							{
								DoLauncherUpdate();
							}
							else
							{
								DisplayLoginPage();
							}
						});
						MessagePopup.Open(600, MenuScreen.Style.PopupFrameCornerSize * 2 + MenuScreen.Style.DefaultButtonHeight * 4 + 20);
						break;
					case MasterClient.DisconnectReason.Unknown:
						MessagePopup.Setup(Strings.MasterServerErrorTitle, string.Format(Strings.DisconnectedReason, _strMessage), NuclearWinter.i18n.Common.Close, false);
						MessagePopup.Open(600, MenuScreen.Style.PopupFrameCornerSize * 2 + MenuScreen.Style.DefaultButtonHeight * 4 + 20);
						DisplayLoginPage();
						break;
					// Any other disconnect reason returns to the login page without a message.
					default:
						DisplayLoginPage();
						break;
				}
			};
			mMasterClient.Connect(Game.Authentication.Username, Game.Authentication.Password, "studio-host.example", Network.MasterPort);
		}

		/// <summary>
		/// Downloads into a fresh random folder under Temp. It keeps the URI's extension, so a
		/// ".zip" URI yields something like Temp/ab12cd34.x1y/ef56gh78.z9w.zip. The status label
		/// shows the text plus progress, such as "Updating (42 %)". Exceptions thrown by the
		/// completion callback go to the error callback, so an install step can throw and still end
		/// in the failure handler.
		/// </summary>
		private void DownloadFile(string _strUri, string _strStatusLabel, Action<string /* temp filepath */> _completeCallback, Action<Exception> _errorCallback)
		{
			string _strTmpFilename = Path.Combine(GetTempDirectory(true), Path.GetRandomFileName() + Path.GetExtension(_strUri));
			//
			mWebClient = new WebClient();
			mWebClient.Proxy = null;
			mWebClient.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs e) =>
				{
					mConnectionStatusLabel.Text = _strStatusLabel
						+ string.Format(" ({0} %)", e.ProgressPercentage);
				};
			mWebClient.DownloadFileCompleted += (object _sender, AsyncCompletedEventArgs _e) =>
				{
					// Cleared before the outcome checks, so Cancel no longer sees a finished
					// client as busy.
					mWebClient = null;
					if (_e.Cancelled)
					{
						return;
					}
					if (_e.Error != null)
					{
						_errorCallback(_e.Error);
						return;
					}
					try
					{
						_completeCallback(_strTmpFilename);
					}
					catch (Exception _error)
					{
						_errorCallback(_error);	// a corrupt archive, or a move or delete that failed
					}
				};
			// The label is set after the async start; progress events then overwrite it with a
			// percentage.
			mWebClient.DownloadFileAsync(new Uri(_strUri), _strTmpFilename);
			mConnectionStatusLabel.Text = _strStatusLabel;
		}

		private void DoLauncherUpdate()
		{
			DownloadFile(string.Format("http://studio-host.example/files/{0}/CraftStudio.{1}", Platform.OSX.ToString(), "pkg"), Strings.StatusDownloadingLauncherUpdate, OnLauncherUpdateDownloadCompleted, OnLauncherUpdateDownloadFailed);
		}

		/// <summary>
		/// Opens the downloaded package with the system's default handler, then exits the launcher.
		/// If opening fails, the launcher stays on the connecting page after the message.
		/// </summary>
		private void OnLauncherUpdateDownloadCompleted(string _strFilepath)
		{
			try
			{
				Process.Start(_strFilepath);
			}
			catch (Exception _error)
			{
				System.Windows.Forms.MessageBox.Show(string.Format(Strings.CouldNotStartCraftStudioMSI, _error.Message), Strings.CouldNotStartLauncherUpdateTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return;
			}
			Game.Exit();
		}

		private void OnLauncherUpdateDownloadFailed(Exception _error)
		{
			System.Windows.Forms.MessageBox.Show(string.Format(Strings.CouldNotStartCraftStudioMSI, _error.Message), Strings.CouldNotStartLauncherUpdateTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			DisplayLoginPage();
		}

		/// <summary>
		/// Only one component is handled per call, in the order client, runtime, server. Each
		/// successful install calls back here, so the chain ends in a launch once all three
		/// versions match. A missing server folder is downloaded without asking. Declining an
		/// update to an existing server launches immediately with the old server.
		/// </summary>
		private void LaunchOrUpdate()
		{
			if (mstrLatestClientVersion != mstrLocalClientVersion)
			{
				DownloadFile("http://studio-host.example/files/" + Platform.OSX.ToString() + "/CraftStudioClient/CraftStudioClient" + mstrLatestClientVersion + ".zip", Strings.StatusUpdatingClient, OnClientUpdateDownloadCompleted, OnClientUpdateFailed);
				return;
			}
			if (mstrLatestRuntimeVersion != mstrLocalRuntimeVersion)
			{
				DownloadFile("http://studio-host.example/files/" + Platform.OSX.ToString() + "/CraftStudioRuntime/CraftStudioRuntime" + mstrLatestRuntimeVersion + ".zip", Strings.StatusUpdatingRuntime, OnRuntimeUpdateDownloadCompleted, OnRuntimeUpdateFailed);
				return;
			}
			if (mstrLatestServerVersion != mstrLocalServerVersion)
			{
				Action<bool> _updateServer = (bool _bConfirm) =>
					{
						if (_bConfirm)
						{
							DownloadFile("http://studio-host.example/files/CraftStudioServer/CraftStudioServer" + mstrLatestServerVersion + ".zip", Strings.StatusUpdatingServer, OnServerUpdateDownloadCompleted, OnServerUpdateFailed);
						}
						else
						{
							LaunchCraftStudio(false);
						}
					};
				if (Directory.Exists(Game.ServerPath))
				{
					MessagePopup.Setup(Strings.ServerUpdateAvailableTitle, Strings.ServerUpdateAvailable, Strings.DownloadUpdate, Strings.NotNow, _updateServer);
					MessagePopup.Open(600, MenuScreen.Style.PopupFrameCornerSize * 2 + MenuScreen.Style.DefaultButtonHeight * 4 + 20);
				}
				else
				{
					_updateServer(true);
				}
				return;
			}
			LaunchCraftStudio(false);
		}

		/// <summary>
		/// Returns a new random path under Temp. With true it creates that folder. With false it
		/// creates only the Temp parent, so the returned path does not exist and can be the target
		/// of Directory.Move, which needs an absent destination.
		/// </summary>
		private string GetTempDirectory(bool _bCreate)
		{
			string _strPath = Path.Combine(Game.DataPath, "Temp", Path.GetRandomFileName());
			Directory.CreateDirectory(_bCreate ? _strPath : Path.Combine(Game.DataPath, "Temp"));
			return _strPath;
		}

		/// <summary>
		/// The non-recursive delete removes Temp only when it is empty; otherwise Directory.Delete
		/// throws and the exception is swallowed, so launching goes on.
		/// </summary>
		private void DeleteTempFolder()
		{
			string _strPath = Path.Combine(Game.DataPath, "Temp");
			if (Directory.Exists(_strPath))
			{
				try
				{
					Directory.Delete(_strPath);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// A missing path is accepted. Otherwise it deletes recursively and polls up to 20 times at
		/// 100 ms, about 2 seconds, before giving up with an IOException.
		/// </summary>
		private void EnsureDirectoryIsDeleted(string _strPath)
		{
			if (Directory.Exists(_strPath))
			{
				Directory.Delete(_strPath, true);
			}
			//
			// (hack) wait until the path has been deleted
			for (int i = 0; Directory.Exists(_strPath) && i < 20; i++)
			{
				Thread.Sleep(100);
			}
			//
			if (Directory.Exists(_strPath))
			{
				throw new IOException(string.Format("The path {0} still exists", _strPath));
			}
		}

		/// <summary>
		/// Unpacks the client zip next to itself and swaps its top folder, CraftStudioClient plus
		/// the version, into ClientPath. It then removes the download leftovers and loops back to
		/// LaunchOrUpdate. Failures outside the try propagate to DownloadFile, which routes them to
		/// OnClientUpdateFailed.
		/// </summary>
		private void OnClientUpdateDownloadCompleted(string _strFilepath)
		{
			// The extract folder takes the archive's name without extension; for example,
			// Temp/abc/def.zip unpacks into Temp/abc/def.
			string _strTempFolder = Path.Combine(Path.GetDirectoryName(_strFilepath), Path.GetFileNameWithoutExtension(_strFilepath));
			//
			using (ZipFile _zip = new ZipFile(_strFilepath))
			{
				_zip.ExtractAll(_strTempFolder);
			}
			//
			try
			{
				EnsureDirectoryIsDeleted(Game.ClientPath);
			}
			catch (Exception _e)
			{
				OnClientUpdateFailed(_e);
				return;
			}
			Directory.Move(Path.Combine(_strTempFolder, "CraftStudioClient" + mstrLatestClientVersion), Game.ClientPath);
			//
			Directory.Delete(_strTempFolder);
			File.Delete(_strFilepath);
			Directory.Delete(Path.GetDirectoryName(_strFilepath));
			//
			mstrLocalClientVersion = mstrLatestClientVersion;
			LaunchOrUpdate();
		}

		private void OnClientUpdateFailed(Exception _error)
		{
			System.Windows.Forms.MessageBox.Show(string.Format(Strings.CouldNotUpdateClient, _error.Message), Strings.CouldNotUpdateClientTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			DisplayLoginPage();
		}

		/// <summary>
		/// Works like the client install, but the user's Projects folder is moved out of ServerPath
		/// first and put back after the swap. If the replacement fails, the projects are restored
		/// into a recreated server folder before the failure is reported.
		/// </summary>
		private void OnServerUpdateDownloadCompleted(string _strFilepath)
		{
			string _strTempFolder = Path.Combine(Path.GetDirectoryName(_strFilepath), Path.GetFileNameWithoutExtension(_strFilepath));
			//
			using (ZipFile _zip = new ZipFile(_strFilepath))
			{
				_zip.ExtractAll(_strTempFolder);
			}
			//
			// move projects to Temp directory to keep them
			string _strProjectsPath = Path.Combine(Game.ServerPath, "Projects");
			string _strTempPath = null;
			if (Directory.Exists(_strProjectsPath))
			{
				// False is passed so the destination does not exist yet, as Directory.Move
				// requires.
				_strTempPath = GetTempDirectory(false);
				try
				{
					Directory.Move(_strProjectsPath, _strTempPath);
				}
				catch (Exception _e)
				{
					OnServerUpdateFailed(_e);
					return;
				}
			}
			//
			try
			{
				EnsureDirectoryIsDeleted(Game.ServerPath);
				Directory.Move(Path.Combine(_strTempFolder, "CraftStudioServer" + mstrLatestServerVersion), Game.ServerPath);
				//
				Directory.Delete(_strTempFolder);
				File.Delete(_strFilepath);
				Directory.Delete(Path.GetDirectoryName(_strFilepath));
			}
			catch (Exception _e)
			{
				// move projects back to Server directory, so that they aren't left in Temp
				if (_strTempPath != null)
				{
					// ServerPath may already have been deleted when the failure happened;
					// CreateDirectory gives the Projects move a parent folder again.
					Directory.CreateDirectory(Game.ServerPath);
					Directory.Move(_strTempPath, _strProjectsPath);
				}
				OnServerUpdateFailed(_e);
				return;
			}
			//
			// move projects back to Server directory
			if (_strTempPath != null)
			{
				try
				{
					Directory.Move(_strTempPath, _strProjectsPath);
				}
				catch (Exception _e)
				{
					OnServerUpdateFailed(_e);
					return;
				}
			}
			//
			mstrLocalServerVersion = mstrLatestServerVersion;
			LaunchOrUpdate();
		}

		private void OnServerUpdateFailed(Exception _error)
		{
			System.Windows.Forms.MessageBox.Show(string.Format(Strings.CouldNotUpdateServer, _error.Message), Strings.CouldNotUpdateServerTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			DisplayLoginPage();
		}

		/// <summary>
		/// Same install steps as the client, applied to the runtime archive and RuntimePath.
		/// </summary>
		private void OnRuntimeUpdateDownloadCompleted(string _strFilepath)
		{
			string _strTempFolder = Path.Combine(Path.GetDirectoryName(_strFilepath), Path.GetFileNameWithoutExtension(_strFilepath));
			//
			using (ZipFile _zip = new ZipFile(_strFilepath))
			{
				_zip.ExtractAll(_strTempFolder);
			}
			//
			try
			{
				EnsureDirectoryIsDeleted(Game.RuntimePath);
			}
			catch (Exception _e)
			{
				OnRuntimeUpdateFailed(_e);
				return;
			}
			Directory.Move(Path.Combine(_strTempFolder, "CraftStudioRuntime" + mstrLatestRuntimeVersion), Game.RuntimePath);
			//
			Directory.Delete(_strTempFolder);
			File.Delete(_strFilepath);
			Directory.Delete(Path.GetDirectoryName(_strFilepath));
			//
			mstrLocalRuntimeVersion = mstrLatestRuntimeVersion;
			LaunchOrUpdate();
		}

		private void OnRuntimeUpdateFailed(Exception _error)
		{
			System.Windows.Forms.MessageBox.Show(string.Format(Strings.CouldNotUpdateRuntime, _error.Message), Strings.CouldNotUpdateRuntimeTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			DisplayLoginPage();
		}

		private void DisplayLoginPage()
		{
			mContentGroup.Clear();
			mContentGroup.AddChild(mLoginPage);
			MenuScreen.Focus(mUsernameEditBox);
		}

		/// <summary>
		/// Clears Temp and writes the credentials file unconditionally here, unlike DoLogin, which
		/// writes it only with RememberMe. It then gives the four executables owner read, write and
		/// execute plus read for group and others, opens the client bundle and flags the exit. A
		/// credentials write failure aborts the launch; any failure after that returns to the login
		/// page.
		/// </summary>
		private void LaunchCraftStudio(bool _bStartOffline)
		{
			// delete temp folder
			DeleteTempFolder();
			//
			try
			{
				UpdateStoredCredentials();
			}
			catch (Exception _error)
			{
				System.Windows.Forms.MessageBox.Show(string.Format(Strings.CouldNotWriteLoginFile, _error.Message), Strings.CouldNotStartCraftStudioTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return;
			}
			//
			try
			{
				string _strClientPath = Path.Combine(Game.ClientPath, "CraftStudioClient.app", "Contents", "MacOS", "CraftStudioClient");
				Syscall.chmod(_strClientPath, Mono.Unix.Native.FilePermissions.S_IRUSR | Mono.Unix.Native.FilePermissions.S_IWUSR | Mono.Unix.Native.FilePermissions.S_IXUSR | Mono.Unix.Native.FilePermissions.S_IRGRP | Mono.Unix.Native.FilePermissions.S_IROTH);	// chmod 744
				
				string _strServerManagerPath = Path.Combine(Game.ClientPath, "CraftStudioServerManager.app", "Contents", "MacOS", "CraftStudioServerManager");
				Syscall.chmod(_strServerManagerPath, Mono.Unix.Native.FilePermissions.S_IRUSR | Mono.Unix.Native.FilePermissions.S_IWUSR | Mono.Unix.Native.FilePermissions.S_IXUSR | Mono.Unix.Native.FilePermissions.S_IRGRP | Mono.Unix.Native.FilePermissions.S_IROTH);	// chmod 744
				
				string _strRuntimePath = Path.Combine(Game.RuntimePath, "CraftStudioRuntime.app", "Contents", "MacOS", "CraftStudioRuntime");
				Syscall.chmod(_strRuntimePath, Mono.Unix.Native.FilePermissions.S_IRUSR | Mono.Unix.Native.FilePermissions.S_IWUSR | Mono.Unix.Native.FilePermissions.S_IXUSR | Mono.Unix.Native.FilePermissions.S_IRGRP | Mono.Unix.Native.FilePermissions.S_IROTH);	// chmod 744
				
				string _strCraftStudioServerPath = Path.Combine(Game.ServerPath, "CraftStudioServer.exe");
				Syscall.chmod(_strCraftStudioServerPath, Mono.Unix.Native.FilePermissions.S_IRUSR | Mono.Unix.Native.FilePermissions.S_IWUSR | Mono.Unix.Native.FilePermissions.S_IXUSR | Mono.Unix.Native.FilePermissions.S_IRGRP | Mono.Unix.Native.FilePermissions.S_IROTH);	// chmod 744
				// The client bundle is then opened by name alone, after the working directory has
				// been set to the client folder.
				Directory.SetCurrentDirectory(Game.ClientPath);
				NSWorkspace.SharedWorkspace.LaunchApplication("CraftStudioClient.app");

				// The exit is left to Update, so this method returns normally to whichever handler
				// called it.
				mbReadyToExit = true;
			}
			catch (Exception _error)
			{
				System.Windows.Forms.MessageBox.Show(string.Format(Strings.CouldNotStartCraftStudioClientEXE, _error.Message), Strings.CouldNotStartCraftStudioTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				DisplayLoginPage();
			}
		}

		/// <summary>
		/// Writes the current authentication to Auth.cfg under DataPath. Exceptions are not caught
		/// here; both callers show a message and stop.
		/// </summary>
		private void UpdateStoredCredentials()
		{
			string _strFilepath = Path.Combine(Game.DataPath, "Auth.cfg");
			Game.Authentication.WriteToFile(_strFilepath);
		}
	}
}
