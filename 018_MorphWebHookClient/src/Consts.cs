/*
 * Holds shared constant strings: a licence text location, a contact page and a sales address.
 */
namespace Morph.WebHook.Client
{
	public class Consts
	{
		public const string EulaUrl = "https://vendor.example/eula.txt";
		public const string ContactUsUrl = "https://vendor.example/ask-us.html";
		public const string SalesEmail = "sales@vendor.example";
	}
}
