/*
 * Keeps a user's contact list as an ordered list plus lookups by Id. It is read and written as a
 * count followed by each entry, with an optional presence byte after each one. Both sides must
 * pass the same presence flag, or the stream misaligns.
 */
using System.Collections.Generic;
using System.IO;

namespace CraftStudioMasterCommon
{
	public class Roster
	{
		public readonly List< RosterEntry > Entries = new List< RosterEntry >();

		public readonly Dictionary< long, RosterEntry > EntriesById = new Dictionary< long, RosterEntry >();

		public readonly Dictionary< long, UserPresence > PresencesById = new Dictionary< long, UserPresence >();

		public Roster()
		{
			// nothing to do
		}

		public void Serialize( BinaryWriter _writer, bool _bPresence )
		{
			_writer.Write( (uint)Entries.Count );

			foreach( RosterEntry rosterEntry in Entries )
			{
				rosterEntry.Serialize( _writer );

				if( _bPresence )
				{
					// Every entry needs a PresencesById value here, or the lookup throws.
					_writer.Write( (byte)PresencesById[ rosterEntry.Id ] );
				}
			}
		}

		public void Deserialize( BinaryReader _reader, bool _bPresence )
		{
			Entries.Clear();
			EntriesById.Clear();

			uint uiCount = _reader.ReadUInt32();
			for( int i=0; i<uiCount; ++i )
			{
				RosterEntry rosterEntry = RosterEntry.Deserialize( _reader );

				Entries.Add( rosterEntry );

				// A duplicate Id keeps both items in Entries, but the last one wins in this map.
				EntriesById[ rosterEntry.Id ] = rosterEntry;

				// Without presence data, each entry is recorded as 0, which is Offline.
				PresencesById[ rosterEntry.Id ] = (UserPresence)( _bPresence ? _reader.ReadByte() : 0 );
			}
		}
	}
}
