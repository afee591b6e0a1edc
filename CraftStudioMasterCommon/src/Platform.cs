/*
 * Operating systems the code distinguishes, numbered by declaration order.
 */
namespace CraftStudioMasterCommon
{
	public enum Platform
	{
		Windows,
		Linux,
		OSX
	}
}
