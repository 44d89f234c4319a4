/*
 * Pairs a workspace identifier with an optional resolved Guid. GetWorkspaceRealGuid returns the
 * Guid when one is present and otherwise throws through ThrowUnknownWorkspaceGuid. A caller that
 * needs a real Guid should therefore call it only after resolution has succeeded.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	using Morph.FSContracts;
	using Microsoft.FSharp.Core;
	using System;
	using System.Runtime.CompilerServices;

	public sealed class ResolvedWorkspaceId
	{
		private readonly WorkspaceId workspaceId;

		private readonly FSharpOption<Guid> workspaceGuid;

		public WorkspaceId WorkspaceId
		{
			get
			{
				return this.workspaceId;
			}
		}

		public FSharpOption<Guid> WorkspaceGuid
		{
			get
			{
				return this.workspaceGuid;
			}
		}

		public ResolvedWorkspaceId(WorkspaceId workspaceId, FSharpOption<Guid> workspaceGuid)
		{
			this.workspaceId = workspaceId ?? throw new ArgumentNullException(nameof(workspaceId));
			// Only the workspace identifier is checked; the Guid option is stored exactly as
			// given.
			this.workspaceGuid = workspaceGuid;
		}

		public Guid GetWorkspaceRealGuid()
		{
			return OptionExt.Match<Guid, Guid>(this.WorkspaceGuid, (Guid a) => {
				return a;
			}, new Func<Guid>(this.ThrowUnknownWorkspaceGuid));
		}

		private Guid ThrowUnknownWorkspaceGuid()
		{
			// The message embeds the identifier's ToString output, which is the same text the
			// ToString override below returns.
			throw new Exception($"The Workspace Guid is not known for the Workspace '{this.WorkspaceId}'. This is the result of an internal error. Please contact EasyMorph support to get further assistance with this issue.");
		}

		public override string ToString()
		{
			return this.WorkspaceId.ToString();
		}
	}
}
