/*
 * Contact states, stored as one byte, so member order fixes their values.
 */
namespace CraftStudioMasterCommon
{
	public enum RosterEntryStatus
	{
		Confirmed,

		Unconfirmed,

		Blocked
	}
}
