/*
 * Builds InitiatorContext values from different sources: an anonymous HTTP request, a user session
 * paired with client details or HTTP request details, a system module type, a system subtype, or
 * special authentication.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Creates value of <see cref="InitiatorContext"/> based on different origin
/// </summary>
public interface IInitiatorContextFactory
{
    InitiatorContext CreateFromAnonymousRequest(HttpRequestDetails httpRequestDetails);
    InitiatorContext CreateFromSession(ClientDetails clientDetails, UserSessionBase userSession);
    InitiatorContext BuildFromSession(HttpRequestDetails httpRequestDetails, UserSessionBase userSession);
    /// <summary>
    /// The generic type argument alone selects the system module; no value is passed in.
    /// </summary>
    InitiatorContext ForSystemModule<T>();
    InitiatorContext ForSystem(InitiatorSystemSubtype initiatorSystemSubtype);
    InitiatorContext SystemWithSpecialAuthentication(InitiatorType initiatorType, InitiatorAuthentication initiatorAuthentication, ClientDetails clientDetails);
}
