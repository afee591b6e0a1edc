/*
 * One contact or group chat in a roster. It is written as an 8-byte Id, a type byte, a
 * length-prefixed name and a status byte, and Deserialize reads them back in that order.
 */
namespace CraftStudioMasterCommon
{
	public class RosterEntry
	{
		public long Id;

		public RosterEntryType EntryType;

		public string Name;

		public RosterEntryStatus Status;

		public RosterEntry()
		{
			// nothing to do
		}

		/// <summary>
		/// Because the writer is dynamic, each Write overload is chosen at run time from the
		/// value's type.
		/// </summary>
		public void Serialize( dynamic _writer )
		{
			_writer.Write( Id );
			_writer.Write( (byte)EntryType );
			_writer.Write( Name );
			_writer.Write( (byte)Status );
		}

		public static RosterEntry Deserialize( dynamic _reader )
		{
			long iId = _reader.ReadInt64();
			RosterEntryType entryType = (RosterEntryType)_reader.ReadByte();
			string strName = _reader.ReadString();
			RosterEntryStatus status = (RosterEntryStatus)_reader.ReadByte();

			return new RosterEntry
			{
				Id = iId,
				EntryType = entryType,
				Name = strName,
				Status = status,
			};
		}
	}
}
