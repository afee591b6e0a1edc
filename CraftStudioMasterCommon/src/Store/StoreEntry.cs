/*
 * Plain data for a store item identified by an unsigned Id, with a title and a description.
 */
namespace CraftStudioMasterCommon.Store
{
	public class StoreEntry
	{
		public uint Id;

		public string Title;

		public string Description;

		public StoreEntry( uint _uiId, string _strTitle, string _strDescription )
		{
			Id = _uiId;
			Title = _strTitle;
			Description = _strDescription;
		}
	}
}
