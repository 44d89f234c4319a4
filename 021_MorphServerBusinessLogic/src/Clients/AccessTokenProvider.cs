/*
 * A parameterless delegate that returns an access token string.
 */
namespace Morph.Server.BusinessLogic.Clients;

public delegate string AccessTokenProvider();
