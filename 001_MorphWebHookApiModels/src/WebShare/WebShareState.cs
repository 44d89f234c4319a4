/*
 * States of a web share: active, expired, pending approval or revoked.
 */
namespace Morph.WebHook.ApiModels.WebShare
{
    public enum WebShareState
    {
        None = 0,
        Active = 1,

        Expired = 2,

        PendingApproval = 3,
        Revoked = 4,
    }
}
