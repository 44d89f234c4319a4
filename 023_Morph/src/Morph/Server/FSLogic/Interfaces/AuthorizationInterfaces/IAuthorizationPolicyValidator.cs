namespace Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

/// <summary>
/// Checks authorization policies before they are evaluated; the authorization service is given
/// one and keeps it.
/// </summary>
public interface IAuthorizationPolicyValidator
{
}
