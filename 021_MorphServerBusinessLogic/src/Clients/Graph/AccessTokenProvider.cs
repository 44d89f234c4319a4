/*
 * Delegate type for a parameterless callback that returns an access token string.
 */
namespace Morph.Server.BusinessLogic.Clients.Graph;

public delegate string AccessTokenProvider();
