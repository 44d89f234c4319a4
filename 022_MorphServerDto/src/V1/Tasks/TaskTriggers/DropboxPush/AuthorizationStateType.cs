/*
 * Authorization states, with Failure as the zero default value.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.DropboxPush
{
    public enum AuthorizationStateType
    {
        Failure = 0,
        NotAuthorized = 1,
        Authorized = 2,
        AuthorizationFailed = 3
    }
}
