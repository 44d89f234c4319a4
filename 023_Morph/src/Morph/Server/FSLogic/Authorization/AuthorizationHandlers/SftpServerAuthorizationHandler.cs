/*
 * Authorizes SFTP server requests against a space. It builds an SftpServerCheck from the context,
 * requirement and space resource, and returns the Task that Ply's runAsTask produces.
 */
using System.Net;
using System.Threading.Tasks;
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Operators = Microsoft.FSharp.Core.Operators;

using App.Connectors;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Requirements;
using HinqExpression = System.Linq.Expressions.Expression;

namespace Morph.Server.FSLogic.Authorization.AuthorizationHandlers
{
		[Serializable]
		[CompilationMapping(SourceConstructFlags.ObjectType)]
		public class SftpServerAuthorizationHandler : AuthorizationHandler<SftpServerAuthorizationRequirement, SpaceResource>
		{
			/// <summary>
			/// All three arguments are forwarded unchanged. Unlike in the remote files handler, the
			/// contents of the requirement can therefore change the outcome.
			/// </summary>
			public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, SftpServerAuthorizationRequirement requirement, SpaceResource resource)
			{
				return Ply.TplPrimitives.runAsTask<RequirementResult>(new SftpServerRules.SftpServerCheck(context, requirement, resource));
			}
		}

}
