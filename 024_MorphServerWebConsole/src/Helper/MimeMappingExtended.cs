/*
 * Maps a file name to a MIME type by its extension using ASP.NET Core's built-in table, and falls
 * back to application/octet-stream when the extension is unknown or absent.
 */
using Microsoft.AspNetCore.StaticFiles;

namespace Morph.Server.WebConsole.Helper
{
    public static class MimeMappingExtended
    {
        private static FileExtensionContentTypeProvider provider = new FileExtensionContentTypeProvider();
        private static string _fallbackMimeType = "application/octet-stream";

        public static string GetMimeType(string fileName)
        {
            if (provider.TryGetContentType(fileName, out string ret))
            {
                return ret;
            }

            return _fallbackMimeType;
        }
    }
}
