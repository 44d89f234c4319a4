using Ply;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// Task execution check for a specific task in a space. It yields Authorize or NotApplicable
    /// and never Deny.
    /// </summary>
    static class TaskExecutionRequirementClosures
    {
        /// <summary>
        /// Each closure captures its inputs in fields at construction and evaluates them only when
        /// invoked with unit. The result is wrapped in an already-completed Ply value, so no
        /// asynchronous work is done.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SpecificTaskExecutionClosure : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context;
            public global::Morph.Server.FSLogic.Authorization.Requirements.SpecificTaskExecutionRequirement requirement;
            public global::Morph.Server.FSLogic.Authorization.Resources.SpaceTaskResource resource;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal SpecificTaskExecutionClosure(global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context, global::Morph.Server.FSLogic.Authorization.Requirements.SpecificTaskExecutionRequirement requirement, global::Morph.Server.FSLogic.Authorization.Resources.SpaceTaskResource resource)
            {
                this.context = context;
                this.requirement = requirement;
                this.resource = resource;
            }

            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions> permissions = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
                // Without effective permissions for this space the requirement cannot be judged,
                // so the result is NotApplicable rather than Deny.
                if (permissions == null)
                {
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);

                }
                else
                {
                    global::Microsoft.FSharp.Core.FSharpOption< global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions> _perms = permissions;
                    // Value is safe to read here because the null case, which represents None,
                    // returned above.
                    global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions x = _perms.Value;
                    bool flag;
                    if (requirement.taskExecutionOption.Tag == 1)
                    {
                        // Authorization rests on the TasksSeeAndRun permission of the caller in
                        // the task's space.
                        flag = x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.TasksSeeAndRun);
                    }
                    else
                    {
                        flag = x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.TasksSeeAndRun);
                    }
                    // Lacking TasksSeeAndRun gives NotApplicable, which lets other handlers still
                    // decide.
                    bool isOk = flag;
                    if (isOk == true)
                    {
                        return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.Authorize);
                    }
                    else
                        return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);
                }
            }
        }

    }


    /// <summary>
    /// Feature gate for catalog items. It can deny when the data catalog is switched off but never
    /// authorizes.
    /// </summary>
    static class DataCatalogItemClosures
    {
        [global::System.Serializable]
        internal sealed class CatalogItemDataCatalogCheck : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public global::Morph.Server.FSLogic.Authorization.Resources.CatalogItemResource resource;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal CatalogItemDataCatalogCheck(global::Morph.Server.FSLogic.Authorization.Resources.CatalogItemResource resource)
            {
                this.resource = resource;
            }

            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // Tag 1 of the DataCatalog switch produces an explicit Deny with a
                // feature-disabled reason. Any other tag returns NotApplicable and leaves the
                // decision to the permission checks.
                if (resource.serverSpace.SpaceFeatures.DataCatalog.@switch.Tag == 1)
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NewDeny(new global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureFeatureDisabled("DataCatalog disabled")));
                else
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);
            }
        }

    }

    /// <summary>
    /// Custom API feature gate. It denies when the feature is off and otherwise stays neutral.
    /// </summary>
    static class ApiServerClosures
    {
        [global::System.Serializable]
        internal sealed class ApiServerFeatureCheck : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ApiServerFeatureCheck(global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource)
            {
                this.resource = resource;
            }

            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // Tag 1 of the ApiServer switch denies with a feature-disabled reason. This gate
                // grants nothing by itself, so access still needs a separate Authorize.
                if (resource.serverSpace.SpaceFeatures.ApiServer.@switch.Tag == 1)
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NewDeny(new global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureFeatureDisabled("CustomApiServer disabled")));
                else
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);
            }
        }

    }
}
