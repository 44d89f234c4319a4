using Morph.DataDrivers.RepositoryProviders.Model;


namespace Morph.DataDrivers.ExtendedMorphSdk.Model
{
    /// <summary>
    /// Model for a shared connector together with its editor policy.
    /// </summary>
    public sealed class SharedConnectorV6
    {
        /// <summary>
        /// Both properties have no initializer and may be null.
        /// </summary>
        public SharedConnector SharedConnector { get; set; }
        public ConnectorEditorPolicy EditorPolicy { get; set; }
    }
}
