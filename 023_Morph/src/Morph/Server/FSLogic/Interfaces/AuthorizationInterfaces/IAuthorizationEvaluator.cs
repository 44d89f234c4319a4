namespace Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

/// <summary>
/// Turns the handlers' verdicts into an authorization result; the authorization service is given
/// one and keeps it.
/// </summary>
public interface IAuthorizationEvaluator
{
}
