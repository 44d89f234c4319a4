using System;
using System.Runtime.Versioning;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// Helper for configuring/releasing HTTP listening ports
    /// </summary>
    public static class WebListenerIntegrationHelper
    {
        /// <summary>
        /// Configures Windows' HTTP.sys to allow non-admin web server application
        /// to bind to the specified port
        /// </summary>
        /// <param name="port">port number to configure</param>
        /// <param name="useHttps">whether to use HTTPS</param>
        /// <param name="certificateThumbprint">certificate thumbprint, if having HTTPS</param>
        [SupportedOSPlatform("windows")]
        [Obsolete("HTTP.sys bindings are no longer needed for Kestrel", true)]
        public static void ConfigureListeningPort(int port, bool useHttps, string certificateThumbprint = null)
        {
            // Any earlier reservations, certificate binding and firewall rule are removed first,
            // so the setup below starts from a clean state and adding does not fail on duplicates.
            ReleaseListeningPort(port);

            // ACLs need to be set first for port to become "blessed"
            NetshWrapperHelper.AddUrlAcl(port, useHttps);
            // A certificate binding is added only for HTTPS with a thumbprint; HTTPS without one
            // gets only the URL reservation and the firewall rule.
            if (useHttps && !string.IsNullOrWhiteSpace(certificateThumbprint))
                NetshWrapperHelper.AddSslCertBinding(port, certificateThumbprint);
            AdvFirewallWrapper.AllowIncomingConnections(port);
        }

        /// <summary>
        /// Routine that just tries to remove all port integration configurations
        /// without bothering to check if such configuration exists
        /// </summary>
        /// <param name="port"></param>
        [SupportedOSPlatform("windows")]
        public static void ReleaseListeningPort(int port)
        {
            // Both the https and http reservations are removed, because the port may have been set
            // up either way before.
            NetshWrapperHelper.TryDeleteUrlAcl(port, true);
            NetshWrapperHelper.TryDeleteUrlAcl(port, false);
            NetshWrapperHelper.TryRemoveSslCertBinding(port);
            // The firewall rule is deleted without a port argument.
            AdvFirewallWrapper.TryDeleteIncomingConnectionsRule();
        }        
    }
}
