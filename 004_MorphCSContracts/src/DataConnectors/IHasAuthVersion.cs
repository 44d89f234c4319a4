namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Interface for data connectors that have an authentication version.
    /// </summary>
    public interface IHasAuthVersion
    {
        /// <summary>
        /// Gets the authentication version for this data connector.
        /// </summary>
        string AuthVersion { get; }
    }
}
