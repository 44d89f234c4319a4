using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Morph.Agent.Security
{
	/// <summary>
	/// Common pipe security configuration for inter-process security
	/// </summary>
	public static class PipeSecurityHelper
	{
		/// <summary>
		/// Creates pipe security that allows only:
		/// - The dispatcher process (via stored SID)
		/// - The agent process (current owner)
		/// </summary>
		/// <param name="dispatcherSid">Security identifier of dispatcher process as string (required)</param>
		public static PipeSecurity CreateStandardPipeSecurity(string dispatcherSid, Guid agentInstanceId)
		{
			// The rules grant access only to the dispatcher SID and the current process's owner or
			// user SID.
			var pipeSecurity = new PipeSecurity();

			// Grant dispatcher process full read/write access (required)
			if (!string.IsNullOrEmpty(dispatcherSid))
			{
				// An invalid SID string makes the SecurityIdentifier constructor throw before any
				// rule is added.
				var dispatcherSidObj = new SecurityIdentifier(dispatcherSid);

				// Grant data read/write (for service method calls)
				pipeSecurity.AddAccessRule(new PipeAccessRule(
					dispatcherSidObj,
					PipeAccessRights.ReadWrite,
					AccessControlType.Allow));
			}
			else
			{
				// A null or empty dispatcher SID fails here instead of producing a pipe that only
				// the agent can open.
				throw new InvalidOperationException(
					"DispatcherSid is required for pipe security configuration. "
					+ "Ensure the dispatcher passes -DispatcherSid when launching the agent."
				);
			}

			// Grant agent process (current owner) full read/write access
			using var currentIdentity = WindowsIdentity.GetCurrent();
			var currentSid = currentIdentity.Owner ?? currentIdentity.User;
			// The agent also gets CreateNewInstance so it can open further server instances of the
			// same pipe; ReadPermissions lets it read this ACL.
			pipeSecurity.AddAccessRule(new PipeAccessRule(
				currentSid!,
				PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.CreateNewInstance |
				PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes |
				PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadPermissions,
				AccessControlType.Allow));

			return pipeSecurity;
		}
	}
}
