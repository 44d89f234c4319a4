/*
 * Text format of a value, either plain text or HTML.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public enum TextTypeEnum
    {
        None = 0,
        PlainText = 1,
        Html = 2
    }
}
