/*
 * Builds a named-pipe ACL that lets any account read and write the pipe. The current process
 * identity additionally gets CreateNewInstance, so it can open further server instances of the
 * same pipe.
 */
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.AgentSdk
{
    public static class DispatcherPipeSecurityHelper
    {
        public static PipeSecurity CreateStandardPipeSecurity()
        {
            var ps = new PipeSecurity();

            var worldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            ps.AddAccessRule(new PipeAccessRule(worldSid, PipeAccessRights.ReadWrite, AccessControlType.Allow));

            using var currentIdentity = WindowsIdentity.GetCurrent();
            // Owner can be null for some tokens, so the user SID is used instead.
            var currentOwner = currentIdentity.Owner ?? currentIdentity.User;
            ps.AddAccessRule(new PipeAccessRule(currentOwner,
                PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.CreateNewInstance |
                PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes |
                PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadPermissions,
                AccessControlType.Allow));

            return ps;
        }

    }
}
