/*
 * Plain data for a store game: a slug, a title, and a description that defaults to empty.
 */
namespace CraftStudioMasterCommon.Store
{
	public class GameInfo
	{
		public string Slug;

		public string Title;

		public string Description;

		public GameInfo( string _strSlug, string _strTitle, string _strDescription = "" )
		{
			Slug = _strSlug;
			Title = _strTitle;
			Description = _strDescription;
		}
	}
}
