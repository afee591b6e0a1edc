/*
 * Kind of roster entry, written as one byte: Friend 0, GroupChat 1.
 */
namespace CraftStudioMasterCommon
{
	public enum RosterEntryType
	{
		Friend,

		GroupChat
	}
}
