namespace Morph.Server.Sdk.Model
{
    /// <summary>A way of signing in that a server offers, as its provider list names it.</summary>
    public abstract class IdentityProviderBase
    {
        protected IdentityProviderBase(string displayName, string idPId, bool canKeepLongSession)
        {
            DisplayName = displayName;
            IdPId = idPId;
            CanKeepLongSession = canKeepLongSession;
        }

        public string DisplayName { get; }

        /// <summary>The provider's id on the server; a sign-in through the provider names it.</summary>
        public string IdPId { get; }

        /// <summary>Whether a session of this provider may be kept signed in.</summary>
        public bool CanKeepLongSession { get; }
    }
}
