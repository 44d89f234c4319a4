namespace Morph.Server.FSLogic.Models.UserSignIn
{
    public sealed partial class DiscoveredAuthProvider
    {
        public string PublicName => this.publicName;

        public IdPType IdPType => this.idPType;

        // ReSharper disable once InconsistentNaming
        public IdPId idPId => this.ProviderId;

        public bool CanKeepLongSession => this.canKeepLongSession;
    }
}
