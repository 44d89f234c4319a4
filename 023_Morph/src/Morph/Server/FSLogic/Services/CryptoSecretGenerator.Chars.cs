namespace Morph.Server.FSLogic.Services
{
    public partial class CryptoSecretGenerator
    {
        /// <summary>Secrets are drawn from the Latin letters and the digits.</summary>
        public CryptoSecretGenerator()
        {
            this.chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789".ToCharArray();
        }
    }
}
