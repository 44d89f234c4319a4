namespace Morph.Server.Sdk.Model
{
    /// <summary>Sign-in through an OpenID provider.</summary>
    public sealed class OpenIdP : IdentityProviderBase
    {
        public OpenIdP(string displayName, string idPId, bool canKeepLongSession)
            : base(displayName, idPId, canKeepLongSession)
        {
        }
    }
}
