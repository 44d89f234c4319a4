/*
 * Chooses the server link the launcher uses and turns it into a data connector and a
 * ServerLinkType. When UseDefaultServerLink is off, the link is found by the configured host and
 * port and given the configured space name; otherwise, the link selected in the desktop
 * configuration is used.
 */
using Morph.Engine;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.DataConnectors;

namespace Morph.Launcher
{
    static class ServerLinkManager
    {
        public static ServerLink ServerLink
        {
            get
            {
                ServerLink serverLink = null;
                // Each read of this property sets SelectedSpaceName on the found link again.
                if (!Global.Configuration.UseDefaultServerLink)
                {
                    // take server link defined in the user configuration
                    serverLink = Global.DesktopConfiguration.ServerLinks.Find(Global.Configuration.ServerHostAndPort);
                    serverLink.SelectedSpaceName = Global.Configuration.SpaceName;
                }
                else
                {
                    // take selected server link in desktop app settings
                    serverLink = Global.DesktopConfiguration.ServerLinks.SelectedServerLink;
                }
                return serverLink;
            }
        }

        public static MorphServerDataConnector CreateConnector()
        {
            ServerLink serverLink = ServerLink;
            // A null link or one that isn't configured yields null, which CreateServerLinkType
            // maps to ServerLinkType.None.
            if (serverLink != null && serverLink.IsConfigured)
                return serverLink.CreateConnector();
            return null;
        }

        public static ServerLinkType CreateServerLinkType()
        {
            MorphServerDataConnector connector = CreateConnector();
            return connector != null ? ServerLinkType.NewConnector(connector) : ServerLinkType.None;
        }
    }
}
