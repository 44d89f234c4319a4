/*
 * Client states, where Active is 1 and Inactive is 1001.
 */
namespace Morph.WebHook.ApiModels
{
    public enum ClientState
    {
        None = 0,
        Active = 1,
        Inactive = 1001
    }
}
