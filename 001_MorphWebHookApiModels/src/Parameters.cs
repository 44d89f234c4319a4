/*
 * Names for a session parameter and an HTML parameter prefix.
 */
namespace Morph.WebHook.ApiModels
{
    public class Parameters
    {
        public const string SignalRSessionParameter = "session";
        public const string HtmlParameterPrefix = "parameter";
    }
}
