/*
 * Manages a Windows Firewall inbound TCP rule by running netsh hidden through ProcessHelper.
 * Adding a rule opens one port on the private and domain profiles, and deleting removes rules by
 * the same fixed name that adding uses.
 */
using System;

namespace Morph.Server.BusinessLogic.Helper
{
    public static class AdvFirewallWrapper
    {
        /// <summary>
        /// A failed netsh run is returned as false rather than thrown.
        /// </summary>
        public static bool TryDeleteIncomingConnectionsRule()
        {
            var processResult = ProcessHelper.ExcecuteProcessHidden(
                "netsh",
                $"advfirewall firewall delete rule name=\"TordaNix Server Incoming Connections\""
            );
            return processResult.Succeed;
        }

        /// <summary>
        /// Nothing is deleted first, so calling this twice adds a second rule with the same name.
        /// </summary>
        public static void AllowIncomingConnections(int port)
        {
            var arg = $"advfirewall firewall add rule localport={port} name=\"TordaNix Server Incoming Connections\" dir=in profile=private,domain action=allow protocol=TCP";
            var processResult = ProcessHelper.ExcecuteProcessHidden(
                "netsh",
                arg
            );
            // On failure, the message carries netsh's captured standard output.
            if (!processResult.Succeed)
                throw new Exception("Unable to  add firewall rule :" + processResult.StandartOutput);
        }
    }
}
