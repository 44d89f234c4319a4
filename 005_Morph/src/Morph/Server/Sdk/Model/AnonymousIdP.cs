namespace Morph.Server.Sdk.Model
{
    /// <summary>Access without signing in.</summary>
    public sealed class AnonymousIdP : IdentityProviderBase
    {
        public AnonymousIdP(string displayName, string idPId, bool canKeepLongSession)
            : base(displayName, idPId, canKeepLongSession)
        {
        }
    }
}
