/*
 * Holds the MIME type strings for JSON and HTML as constants.
 */
namespace Morph.WebHook.ApiModels.Constants
{
    public class ContentType
    {
        public const string Json = "application/json";
        public const string Html = "text/html";
    }
}
