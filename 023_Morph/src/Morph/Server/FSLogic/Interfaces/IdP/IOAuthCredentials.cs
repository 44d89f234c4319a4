using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces.IdP;

public interface IOAuthCredentials : IConfigurableCredentials
{
    string ClientId { get; }
    string ClientSecret { get; }
    string ClientSecretMask { get; }
    string RedirectHost { get; }
    FSharpOption<int> RedirectPort { get; }
    bool RedirectUseSSL { get; }
    string GetRedirectUrl();
}
