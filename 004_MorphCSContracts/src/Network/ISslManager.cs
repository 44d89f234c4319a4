namespace Morph.CSContracts.Network
{
    /// <summary>
    /// Interface containing SSL cert validation methods
    /// </summary>
    public interface ISslManager : ISslCertificateValidator
    {
        /// <summary>
        /// Applies a new configuration to later certificate checks.
        /// </summary>
        void Update(SslManagerConfiguration config);
    }
}
