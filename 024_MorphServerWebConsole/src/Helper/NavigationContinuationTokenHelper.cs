/*
 * Turns an event's metadata id into its decimal text and back; text that is not a valid ulong
 * decodes to 0.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Helper
{
	public static class NavigationContinuationTokenHelper
	{
		public static string EncodeContinuationToken(EventMetadataSection metadataSection) => metadataSection.Id.ToString();
		public static ulong DecodeContinuationToken(string token)
		{
			if (ulong.TryParse(token, out ulong ret))
			{
				return ret;
			}

			return 0;
		}
	}
}
