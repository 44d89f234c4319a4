/*
 * Options type that adds no settings beyond the base scheme options.
 */
using Microsoft.AspNetCore.Authentication;
using Morph.Server.BusinessLogic.Services.Auth;

namespace Morph.Server.WebConsole.Authentication;

public class SignalRAuthenticationOptions : AuthenticationSchemeOptions
{
}
