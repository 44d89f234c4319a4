/*
 * Holds the Microsoft Graph error code string for a denied authorization request.
 */
namespace Morph.Server.BusinessLogic.Clients.Graph;

public static class GraphError
{
    public const string AuthorizationRequestDenied = "Authorization_RequestDenied";
}
