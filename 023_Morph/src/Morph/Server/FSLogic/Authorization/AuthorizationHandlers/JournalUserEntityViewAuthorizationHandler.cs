/*
 * Decides whether a user may view a journal entry by resolving the entry's space and then checking
 * the user's effective permissions there. Evaluate does this work synchronously, finding the space
 * through the injected ISpacesService. HandleRequirementAsync wraps the handler, context and
 * resource into a JournalUserViewRequirementRun for Ply's runAsTask.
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
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Interfaces;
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
    public class JournalUserEntityViewAuthorizationHandler : AuthorizationHandler<JournalEntityViewAuthorizationRequirement, JournalEntityResource>
    {
        /// <summary>
        /// Set once by the constructor, and used by Evaluate to build the lookup that turns a
        /// spaceId into a space.
        /// </summary>
        internal ISpacesService spacesService;

        public JournalUserEntityViewAuthorizationHandler(ISpacesService spacesService)
        {
            this.spacesService = spacesService;
        }

        public RequirementResult Evaluate(AuthorizationHandlerContext context, JournalEntityResource resource)
        {
            // Only events named "computation.finished" are considered, using ordinal,
            // case-sensitive string comparison. Every other event name falls straight through to
            // NotApplicable.
            if (string.Equals(resource.journalEventRecord.eventType.eventName, "computation.finished"))
            {
                FSharpOption<IServerSpace> option;
                FSharpOption<string> value = resource.journalEventRecord.spaceId;
                FSharpFunc<string, FSharpOption<IServerSpace>> lookupSpace = new JournalEntityHandlerHolder.SpaceByIdLookup(this.spacesService);
                // A missing spaceId gives no space, and the lookup is never called. For example, a
                // finished-computation event whose spaceId is None returns NotApplicable.
                if (value != null)
                {
                    option = lookupSpace.Invoke(value.Value);
                }
                else
                {
                    option = null;
                }

                // If the lookup finds no space for the id, the code also ends in NotApplicable
                // rather than a denial.
                if (option != null)
                {
                    IServerSpace space = option.Value;
                    // If the space is found but the context holds no effective permissions for it,
                    // the result is still NotApplicable. Only a space with permissions goes on to
                    // EvaluateSpaceJournalView.
                    FSharpOption<SpaceEffectivePermissions> fSharpOption = context.effectivePermissions.TryGetForSpaceOption(space);
                    if (fSharpOption != null)
                    {
                        return JournalEntityHandlerHolder.EvaluateSpaceJournalView(resource, context, space, fSharpOption, null);
                    }
                }
            }

            // Every path that did not reach EvaluateSpaceJournalView returns this value.
            return RequirementResult.NotApplicable;
        }

        /// <summary>
        /// Passes the handler itself to the run object, along with the context and resource; the
        /// requirement argument is not forwarded.
        /// </summary>
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, JournalEntityViewAuthorizationRequirement requirement, JournalEntityResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new JournalEntityHandlerHolder.JournalUserViewRequirementRun(this, context, resource));
        }
    }

}
