using System.Collections.Generic;

namespace Morph.Server.Sdk.Model
{
    /// <summary>The sign-in providers a server offers.</summary>
    public class AuthProvidersList
    {
        public AuthProvidersList(IReadOnlyList<IdentityProviderBase> items)
        {
            Items = items ?? new List<IdentityProviderBase>();
        }

        public IReadOnlyList<IdentityProviderBase> Items { get; }
    }
}
