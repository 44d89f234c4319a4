/*
 * Handles the debug admin sign-in request by running async workflows and builds one of two
 * approval results. Success approves an existing account: it creates a real identity from the
 * account's user id and its group ids, and records the external login. VirtualSuccess approves
 * with no user account, marks the initiator as a rescue login and grants ServerAdminViaWeb. Both
 * turn the group entities into an id array in the same order.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AuthorizationRequirementHandlers;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Ply;


namespace Morph.Server.FSLogic.UserSignIn
{
    [Serializable]
    [Sealed]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public sealed class AdminDebugSignInAuthenticationProvider : UserAuthenticationProviderBase<DebugAdminSignInRequest>
	{
		/// <summary>
		/// Success calls userIdentityFactory, so the field must be assigned before any approval for
		/// an existing account is built.
		/// </summary>
		internal IUserIdentityFactory userIdentityFactory;

		internal IIdPDefinitionResolver iIdPDefinitionResolver;

		internal IExtLoginAndGroupsQueryService extLoginAndGroupsQueryService;

		/// <summary>
		/// A null groups argument throws ArgumentNullException, and an empty array approves with no
		/// group ids. For example, groups [A, B] give ids [A's id, B's id], and that same array
		/// goes both to the identity factory and to SigninApprovedData.
		/// </summary>
		public UserSignInHandlerResult Success(ExtIdPClaimsData extIdPClaimsData, UserAccountWithLogin userAccountWithLogin, UserGroupEntity[] groups)
		{
			if (groups == null)
			{
				throw new ArgumentNullException("array");
			}
			UserGroupId[] array = new UserGroupId[groups.Length];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = groups[i].userGroupId;
			}
			MorphUserIdentityBase identity = this.userIdentityFactory.CreateRealIdentity(userAccountWithLogin.UserId, this.idProviderType, array);
			InitiatorAuthentication newExternalIdentity = InitiatorAuthentication.NewExternalIdentity(extIdPClaimsData.userFqn);
			return UserSignInHandlerResult.NewApprove(new SigninApprovedData(userAccountWithLogin.UserId, identity, newExternalIdentity, SigninLogin.NewExternal(userAccountWithLogin.Login, extIdPClaimsData), array));
		}

		public Task<UserSignInHandlerResult> ProcessSigninAsync(ExtIdPClaimsData claimsData, SignInContext signinContext, CancellationToken cancellationToken)
		{
			// Wraps a ProcessSigninWorkflow over this provider, the claims and the token in a Task
			// through Ply's runAsTask; signinContext is not passed to it.
			return TplPrimitives.runAsTask<UserSignInHandlerResult>(new SignInAsyncWorkflows.ProcessSigninWorkflow(this, claimsData, cancellationToken));
		}

		public UserSignInHandlerResult VirtualSuccess(IdPIdDefinition idPDefinition, ExtIdPClaimsData extIdPClaimsData, UserGroupEntity[] groups)
		{
			// The initiator is built before the groups null check, so a null extIdPClaimsData
			// throws NullReferenceException before groups is examined.
			InitiatorAuthentication initiator = InitiatorAuthentication.NewRescueLogin(extIdPClaimsData.userFqn);
			if (groups == null)
			{
				throw new ArgumentNullException("array");
			}
			UserGroupId[] array = new UserGroupId[groups.Length];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = groups[i].userGroupId;
			}
			// The fixed note string and the single ServerAdminViaWeb permission travel with the
			// approval for whoever creates the account.
			return UserSignInHandlerResult.NewApproveButNoUserAccount(new ApproveButNoUserAccountData(idPDefinition, extIdPClaimsData, initiator, array, new ServerWideUserPermission[]
			{
				ServerWideUserPermission.ServerAdminViaWeb
			}, "Created automatically on Admin Debug login"));
		}

		public override Task<UserSignInHandlerResult> HandleInternal(DebugAdminSignInRequest signInRequest, SignInContext signinContext, CancellationToken cancellationToken)
		{
			// Runs a HandleInternalWorkflow over this provider, the sign-in context and the token;
			// the request object itself is not handed to the workflow.
			return TplPrimitives.runAsTask<UserSignInHandlerResult>(new SignInAsyncWorkflows.HandleInternalWorkflow(this, signinContext, cancellationToken));
		}
	}

}
