/*
 * Shared constants and message codes used to talk to the master. The enum numbers travel on the
 * wire, so members must keep their order and explicit starting values.
 */
namespace CraftStudioMasterCommon
{
	public static class Network
	{
		public const ushort ProtocolVersion = 8;

		public const ushort CurrentServerAdFormatVersion = 1;

		public const int ServerSaltLength = 32;

		public const string MasterAppIdentifier = "CraftStudioMaster";

		public const string MasterHostname = "game-master.example";

		public const string CraftStudioWebsite = "game-master.example";

		public const int MasterPort = 4231;

		public enum ServerMessageType
		{
			DeprecatedAdvertiseServer,
			
			AdvertiseServer,
		}

		public enum ProjectFilter
		{
			None,

			Featured,

			Game,

			Movie
		}

		/// <summary>
		/// The explicit values leave gaps: 7 to 9, then 11 to 16 for the remaining members in
		/// order.
		/// </summary>
		public enum MasterClientMessageType
		{
			GetServerAuthenticationKey = 7,

			RequestServerIntroduction,

			RequestPublicProjects,

			GetOnlinePlayersCount = 11,

			GetMyProjectsList,

			GetRoster,

			AddRosterEntry,

			ConfirmRosterEntry,

			RemoveRosterEntry,

			SendChatMessage,
		}

		/// <summary>
		/// The codes run 3 to 5, then 9 to 20 in declaration order.
		/// </summary>
		public enum MasterServerMessageType
		{
			ServerAuthenticationKey = 3,

			ServerIntroductionTicket,

			PublicProjectsList,

			OnlinePlayersCount = 9,

			ProjectsList,

			Roster,

			RosterEntryAdded,

			AddRosterEntryTicket,

			RosterEntryConfirmed,

			ConfirmRosterEntryTicket,

			RosterEntryRemoved,

			RemoveRosterEntryTicket,

			UserPresenceUpdated,

			ChatMessage,

			SendChatMessageTicket,
		}
	}
}
