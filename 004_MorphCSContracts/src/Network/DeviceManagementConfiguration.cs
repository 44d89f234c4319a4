namespace Morph.CSContracts.Network
{
    /// <summary>
    /// Represents the device management configuration.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <strong>Thread safety: </strong> all instances of this class are thread-safe for read operations but not for read ond write
    /// operations.
    /// </para>
    /// </remarks>
    public class DeviceManagementConfiguration
    {
        private SslManagerConfiguration _sslConfiguration;

        /// <summary>
        /// Constructs a <see cref="DeviceManagementConfiguration"/> object.
        /// </summary>
        public DeviceManagementConfiguration()
        {
        }

        /// <summary>
        /// Gets or sets the SSL management configuration.
        /// </summary>
        public SslManagerConfiguration SslManagerConfiguration
        {
            get
            {
                return _sslConfiguration;
            }

            set
            {
                // No validation is done, and null is accepted. A new instance holds null until
                // this is set, so readers must allow for a missing SSL configuration.
                _sslConfiguration = value;
            }
        }
    }
}
