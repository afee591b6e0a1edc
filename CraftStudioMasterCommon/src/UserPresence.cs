/*
 * Online state, sent as one byte. Count, which is 2, equals the number of real states.
 */
namespace CraftStudioMasterCommon
{
	public enum UserPresence
	{
		Offline,

		Online,

		Count
	}
}
