/*
 * Message lifecycle states, from New through Processing and Processed to Archived.
 */
namespace Morph.WebHook.ApiModels
{
    public enum MessageState
    {
        None = 0,
        New = 1,
        Processing = 10,
        Processed = 100,
        Archived = 1001
    }
}
