namespace Morph.DataDrivers.Common.Azure.Model
{
    public sealed partial class AzureAdAuthenticationRequest
    {
        /// <summary>
        /// The tenant text that older connectors kept in place of a real tenant; it names no tenant.
        /// </summary>
        public const string TokenPlaceholderObsolete = "YOUR_TENANT";

        /// <summary>
        /// The client secret of the app registration, for the application (client credentials) flow.
        /// </summary>
        public string ClientSecret { get; set; }
    }
}
