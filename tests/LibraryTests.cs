/*
 * Checks pieces of CraftStudioMasterCommon on their own: the round trip of Authentication through
 * its file and its authentication key, Roster serialization with and without presences, and
 * UserAccount.GetPicture against the file server under WEB_ROOT.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CraftStudioMasterCommon;
using Xunit;

public class LibraryTests
{
	/// <summary>
	/// Writes to a fresh temp file; _alterFile may change its bytes before they are read back.
	/// </summary>
	private static Authentication WriteAndRead(Authentication _written, Action<string> _alterFile = null)
	{
		string _strPath = Path.GetTempFileName();
		_written.WriteToFile(_strPath);
		_alterFile?.Invoke(_strPath);
		var _read = new Authentication();
		_read.ReadFromFile(_strPath);
		return _read;
	}

	[Fact]
	public void CredentialsComeBackFromTheFileWithTheTypeThatItsChecksumVouchesFor()
	{
		var _read = WriteAndRead(new Authentication { Username = "alice", Password = "pässwörd", AccountType = UserAccountType.Funder, RememberMe = true });
		Assert.Equal(("alice", "pässwörd", UserAccountType.Funder, true), (_read.Username, _read.Password, _read.AccountType, _read.RememberMe));
		Assert.True(_read.IsPremium);

		// A PremiumFreeWeekEnd account is expected to come back as Basic and not premium, and
		// RememberMe left unset comes back false.
		_read = WriteAndRead(new Authentication { Username = "bob", Password = "x", AccountType = UserAccountType.PremiumFreeWeekEnd });
		Assert.Equal((UserAccountType.Basic, false, false), (_read.AccountType, _read.IsPremium, _read.RememberMe));

		_read = WriteAndRead(new Authentication { Username = "bob", Password = "x", AccountType = UserAccountType.Premium }, _strPath =>
		{
			byte[] _bytes = File.ReadAllBytes(_strPath);
			_bytes[_bytes.Length - 2] ^= 0xFF;	// the checksum's last byte
			File.WriteAllBytes(_strPath, _bytes);
		});
		// A wrong checksum keeps the username but drops the account type to None.
		Assert.Equal(("bob", UserAccountType.None), (_read.Username, _read.AccountType));
	}

	[Fact]
	public void TheAuthenticationKeyIsTheHexMd5OfSaltUsernameAndAccountType()
	{
		// md5("S4lt" + "alice" + "2"), worked out with python's hashlib
		Assert.Equal("e19bdb63e1653de9e5aa2b795b6045aa", Authentication.ComputeAuthenticationKey("alice", UserAccountType.Premium, "S4lt"));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ARosterComesBackFromItsSerialization(bool _bPresence)
	{
		var _roster = new Roster();
		// An id of 1L << 40 checks that ids beyond 32 bits survive.
		foreach (var _entry in new[] { new RosterEntry { Id = 7, Name = "bob", EntryType = RosterEntryType.Friend, Status = RosterEntryStatus.Unconfirmed }, new RosterEntry { Id = 1L << 40, Name = "crew", EntryType = RosterEntryType.GroupChat, Status = RosterEntryStatus.Blocked } })
		{
			_roster.Entries.Add(_entry);
			_roster.PresencesById[_entry.Id] = UserPresence.Online;
		}
		var _stream = new MemoryStream();
		_roster.Serialize(new BinaryWriter(_stream), _bPresence);
		_stream.Position = 0;

		var _read = new Roster();
		_read.Deserialize(new BinaryReader(_stream), _bPresence);
		// The reader must consume exactly what was written, no more and no less.
		Assert.Equal(_stream.Length, _stream.Position);
		Assert.Equal("7 Friend bob Unconfirmed, 1099511627776 GroupChat crew Blocked", string.Join(", ", _read.Entries.ConvertAll(_e => $"{_read.EntriesById[_e.Id].Id} {_e.EntryType} {_e.Name} {_e.Status}")));
		// Without presences in the stream, every entry is read as Offline.
		Assert.All(_read.PresencesById.Values, _presence => Assert.Equal(_bPresence ? UserPresence.Online : UserPresence.Offline, _presence));
	}

	[Fact]
	public async Task AUsersPictureComesFromTheStoreOrNullWhereThereIsNone()
	{
		byte[] _picture = { 137, 80, 78, 71, 1, 2, 3 };
		Directory.CreateDirectory(Path.Combine(LauncherTests.WebRoot, "users", "carol"));
		File.WriteAllBytes(Path.Combine(LauncherTests.WebRoot, "users", "carol", "Picture.png"), _picture);

		for (int i = 0; i < 3; i++)
		{
			Assert.Equal(_picture, await GetPicture("carol"));	// each download frees its connection for the next
		}
		// A user with no picture gives null rather than an error.
		Assert.Null(await GetPicture("nobody"));
	}

	private static Task<byte[]> GetPicture(string _strUsername)
	{
		// Turns the callback into a Task the test can await; SetResult throws if the callback runs
		// twice.
		var _result = new TaskCompletionSource<byte[]>();
		UserAccount.GetPicture(_strUsername, _result.SetResult);
		return _result.Task;
	}
}
