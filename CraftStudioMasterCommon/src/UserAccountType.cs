/*
 * Account tiers, stored as one byte in auth files, checksums and keys.
 */
namespace CraftStudioMasterCommon
{
	public enum UserAccountType : byte
	{
		None,
		
		Basic,
		
		Premium,
		
		Funder,
		
		Supporter,
		
		ExtraSupporter,
		
		MasterOfAwesomeness,

		PremiumFreeWeekEnd
	}
}
