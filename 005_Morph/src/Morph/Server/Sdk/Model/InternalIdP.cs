namespace Morph.Server.Sdk.Model
{
    /// <summary>The server's own users, signed in with a user name and password.</summary>
    public sealed class InternalIdP : IdentityProviderBase
    {
        public InternalIdP(string displayName, string idPId, bool canKeepLongSession)
            : base(displayName, idPId, canKeepLongSession)
        {
        }
    }
}
