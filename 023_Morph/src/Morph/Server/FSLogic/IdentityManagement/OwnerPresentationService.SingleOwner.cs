using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.IdentityManagement;

public sealed partial class OwnerPresentationService
{
	public OwnerPresentationService(IUsersQueryService usersQueryService)
	{
		this.usersQueryService = usersQueryService;
	}

	/// <summary>
	/// One owner, as the batched Resolve gives it: None for no owner, else the view of its account, or a Missing
	/// view when no account has its id.
	/// </summary>
	public FSharpOption<OwnerView> ResolveOne(FSharpOption<OwnerRef> owner) => Resolve(new[] { owner }).View(owner);

	/// <summary>The owner reference with its resolved view.</summary>
	public OwnerAssignment ResolveAssignment(FSharpOption<OwnerRef> owner) => new OwnerAssignment(owner, ResolveOne(owner));
}
