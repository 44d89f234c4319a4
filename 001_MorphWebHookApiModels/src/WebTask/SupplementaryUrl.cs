/*
 * A titled link. It can be created without arguments or with both title and url set.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
	public class SupplementaryUrl
	{
		public SupplementaryUrl() { }
		public SupplementaryUrl(string title, string url)
		{
			Title = title;
			Url = url;
		}

		public string Title { get; set; }
		public string Url { get; set; }
	}
}
