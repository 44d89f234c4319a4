namespace Morph.Server.Sdk.Model
{
    /// <summary>Windows sign-in: the server takes the identity of the Windows account the client runs under.</summary>
    public sealed class AdSeamlessIdP : IdentityProviderBase
    {
        public AdSeamlessIdP(string displayName, string idPId, bool canKeepLongSession)
            : base(displayName, idPId, canKeepLongSession)
        {
        }
    }
}
