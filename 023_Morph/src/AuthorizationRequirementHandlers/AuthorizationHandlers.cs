/*
 * Authorization checks, each deciding one requirement for a request, written as F# function
 * objects that take Unit and return a Ply of RequirementResult. Each class keeps its inputs in
 * public fields: the handler context, and where needed the requirement, the resource or a handler
 * instance. Invoke takes its inputs only from those fields, so they must be set before it runs.
 * Most checks look up the caller's effective permissions for the resource's space and return
 * Authorize when the needed permissions are present, otherwise NotApplicable rather than Deny. The
 * DataCatalog and WebPages checks work the other way: a Disabled toggle gives Deny and anything
 * else gives NotApplicable.
 */
using Ply;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// Grants a catalog requirement when the caller's effective permissions for the resource's
    /// space include CatalogReadAssets. No outcome here is Deny: a missing permission set or a
    /// missing permission both give NotApplicable.
    /// </summary>
    static class CatalogAuthorizationClosures
    {
        [global::System.Serializable]
        internal sealed class CatalogAuthorizationClosure : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            /// <summary>
            /// Handler context whose effectivePermissions supplies the per-space permission set.
            /// Set by the constructor and read only by Invoke.
            /// </summary>
            public global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context;
            /// <summary>
            /// Requirement whose catalogOperationName tag selects the branch in Invoke.
            /// </summary>
            public global::Morph.Server.FSLogic.Authorization.Requirements.CatalogAuthorizationRequirement requirement;
            /// <summary>
            /// Resource whose serverSpace is the key for the permission lookup.
            /// </summary>
            public global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal CatalogAuthorizationClosure(global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context, global::Morph.Server.FSLogic.Authorization.Requirements.CatalogAuthorizationRequirement requirement, global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource)
            {
                this.context = context;
                this.requirement = requirement;
                this.resource = resource;
            }

            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // TryGetForSpaceOption returns an F# option, and F# represents None as null. The
                // null test below is therefore the case where the caller has no permission entry
                // for this space.
                global::Microsoft.FSharp.Core.FSharpOption< global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions> perms = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
                if (perms == null)
                {
                    // With no permissions for the space the check abstains with NotApplicable
                    // instead of returning Deny.
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);

                }
                else
                {
                    global::Microsoft.FSharp.Core.FSharpOption< global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions> _perms = perms;
                    // Reading Value is valid here only because the None (null) case was handled
                    // above.
                    global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions x = _perms.Value;
                    bool flag;
                    // Both branches test the same permission. Whichever catalog operation tag the
                    // requirement carries, the result depends only on CatalogReadAssets. A new
                    // operation needing a different permission would have to change one branch.
                    if (requirement.catalogOperationName.Tag == global::Morph.Server.FSLogic.Authorization.OperationNames.CatalogOperationName.Tags.CatalogItemsList)
                    {
                        flag = x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.CatalogReadAssets);
                    }
                    else
                    {
                        flag = x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.CatalogReadAssets);
                    }
                    bool isOk = flag;
                    // A true flag authorizes. A false flag gives NotApplicable, not Deny, matching
                    // the no-permissions case above.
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
    /// Feature gate for the space's DataCatalog toggle. It can only block: it never returns
    /// Authorize.
    /// </summary>
    static class SpaceDataCatalogClosures
    {
        [global::System.Serializable]
        internal sealed class SpaceDataCatalogCheck : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            /// <summary>
            /// The space resource whose SpaceFeatures.DataCatalog toggle is inspected. No user
            /// context is needed, so the result depends only on the space.
            /// </summary>
            public global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal SpaceDataCatalogCheck(global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource)
            {
                this.resource = resource;
            }

            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // Only the Disabled tag produces Deny, carrying a feature-disabled failure with a
                // fixed message. Every other toggle tag falls to NotApplicable, so any other
                // requirement still has to grant access.
                if (resource.serverSpace.SpaceFeatures.DataCatalog.@switch.Tag == global::Morph.Server.FSLogic.Models.Spaces.SpaceFeatureToggle.Tags.Disabled)
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NewDeny(new global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureFeatureDisabled("DataCatalog disabled")));
                else
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);
            }
        }

    }

    /// <summary>
    /// Grants a catalog-item requirement only when the handler's own permission evaluation passes
    /// and the space permissions also include CatalogReadAssets.
    /// </summary>
    static class CatalogItemAuthorizationClosures
    {
        /// <summary>
        /// This class declares no constructor, so all four public fields must be assigned before
        /// Invoke, which reads each of them.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CatalogItemAuthorizationClosure : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            /// <summary>
            /// Handler instance whose evaluateHasPermission method decides the operation-specific
            /// part of the check.
            /// </summary>
            public global::Morph.Server.FSLogic.Authorization.AuthorizationHandlers.CatalogItemAuthorizationHandler @this;
            public global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context;
            public global::Morph.Server.FSLogic.Authorization.Requirements.CatalogItemAuthorizationRequirement requirement;
            public global::Morph.Server.FSLogic.Authorization.Resources.CatalogItemResource resource;

            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // Same per-space lookup as the catalog check. A null option means no permission
                // entry for the item's space.
                global::Microsoft.FSharp.Core.FSharpOption< global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions> permissions = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
                if (permissions == null)
                {
                    // No permissions for the space gives NotApplicable, so nothing is evaluated
                    // for the item.
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);

                }
                else
                {
                    global::Microsoft.FSharp.Core.FSharpOption< global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions> _perms = permissions;
                    global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions x = _perms.Value;
                    // Both conditions must hold. Because && short-circuits, CatalogReadAssets is
                    // tested only after evaluateHasPermission returns true. Example:
                    // evaluateHasPermission true but no CatalogReadAssets gives isOk false and
                    // NotApplicable. With both true, the result is Authorize.
                    bool isOk = this.@this.evaluateHasPermission(resource, x, requirement.operationName) && x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.CatalogReadAssets);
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
    /// Grants when the caller has access to the resource's space and otherwise abstains.
    /// </summary>
    static class SpaceAccessClosures
    {
        [global::System.Serializable]
        internal sealed class SpaceAccessCheck : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context;
            public global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal SpaceAccessCheck(global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context, global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource)
            {
                this.context = context;
                this.resource = resource;
            }

            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // HasSpaceAccess is asked of the whole effective-permission set with the space as
                // argument, not of a per-space option. There is no separate no-entry case here: a
                // false answer simply gives NotApplicable.
                if (context.effectivePermissions.HasSpaceAccess(resource.serverSpace) == true)
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.Authorize);
                else
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);
            }
        }

    }

    /// <summary>
    /// Same inputs and the same decision as SpaceAccessCheck: Authorize when HasSpaceAccess holds
    /// for the resource's space, NotApplicable otherwise.
    /// </summary>
    static class SpaceAccessFallbackClosures
    {
        [global::System.Serializable]
        internal sealed class SpaceAccessFallbackCheck : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context;
            public global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal SpaceAccessFallbackCheck(global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context, global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource)
            {
                this.context = context;
                this.resource = resource;
            }

            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // A true result authorizes. Anything else leaves the requirement unmet without a
                // Deny.
                if (context.effectivePermissions.HasSpaceAccess(resource.serverSpace) == true)
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.Authorize);
                else
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);
            }
        }

    }

    /// <summary>
    /// Feature gate for the space's WebPages toggle. Like the DataCatalog gate, it can deny or
    /// abstain but never authorize.
    /// </summary>
    static class WebPagesClosures
    {
        [global::System.Serializable]
        internal sealed class WebPagesFeatureCheck : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal WebPagesFeatureCheck(global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource)
            {
                this.resource = resource;
            }

            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // A Disabled WebPages toggle returns Deny with a feature-disabled failure. Any
                // other tag returns NotApplicable.
                if (resource.serverSpace.SpaceFeatures.WebPages.@switch.Tag == global::Morph.Server.FSLogic.Models.Spaces.SpaceFeatureToggle.Tags.Disabled)
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NewDeny(new global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureFeatureDisabled("WebPages disabled")));
                else
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);
            }
        }

    }

    /// <summary>
    /// Another space-access check with the same logic: Authorize when the caller has access to the
    /// resource's space, NotApplicable otherwise.
    /// </summary>
    static class SpaceAccessRecheckClosures
    {
        [global::System.Serializable]
        internal sealed class SpaceAccessRecheck : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context;
            public global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal SpaceAccessRecheck(global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context, global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource)
            {
                this.context = context;
                this.resource = resource;
            }

            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // Uses the same HasSpaceAccess call on the same context and space as the other two
                // space-access checks, so all three give the same answer for the same inputs.
                if (context.effectivePermissions.HasSpaceAccess(resource.serverSpace) == true)
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.Authorize);
                else
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);
            }
        }

    }

    /// <summary>
    /// Initiator check that authorizes the sign-in system module or a user with the ephemeral IsAdminRescueSignedIn
    /// flag.
    /// </summary>
    static class InitiatorClosures
    {
        [global::System.Serializable]
        internal sealed class InitiatorAuthorizationCheck : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            /// <summary>
            /// Handler context supplying both the initiator and the ephemeral permissions. No
            /// requirement or resource is needed for this check.
            /// </summary>
            public global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal InitiatorAuthorizationCheck(global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context)
            {
                this.context = context;
            }

            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                global::Morph.Server.FSLogic.Models.InitiatorType initiator = context.initiator;
                // The initiator decides which branch runs. System initiators are matched by module
                // name and all others by ephemeral permissions, so a system initiator never
                // reaches the IsAdminRescueSignedIn check below.
                if (initiator is global::Morph.Server.FSLogic.Models.InitiatorType.System)
                {
                    // The cast is safe because of the type test above. _e holds the system
                    // initiator's detail record.
                    global::Morph.Server.FSLogic.Models.InitiatorType.System systemInitiator = (global::Morph.Server.FSLogic.Models.InitiatorType.System)initiator;
                    global::Morph.Server.FSLogic.Models.SystemInitiatorDetail detail = systemInitiator._e;
                    // The subtype decides whether this system initiator can be authorized at all.
                    global::Morph.Server.FSLogic.Models.InitiatorSystemSubtype subtype = detail.subtype;
                    // Only subtype tag 6 (SystemModule) can be authorized here. Every other system
                    // subtype falls through to NotApplicable, and the ephemeral IsAdminRescueSignedIn flag is never
                    // consulted for system initiators.
                    if (subtype.Tag == global::Morph.Server.FSLogic.Models.InitiatorSystemSubtype.Tags.SystemModule)
                    {
                        // Cast is guarded by the tag comparison above. _name is the module name
                        // the initiator identified itself with.
                        global::Morph.Server.FSLogic.Models.InitiatorSystemSubtype.SystemModule systemModule = (global::Morph.Server.FSLogic.Models.InitiatorSystemSubtype.SystemModule)subtype;
                        string moduleName = systemModule._name;
                        // Compares the module name with the simple Name of the UserSignInService
                        // type, taking the generic type definition when the type is generic; a
                        // generic definition's Name carries an arity suffix such as a backtick and
                        // digit. object.Equals on two strings is exact, case-sensitive equality,
                        // and a null name yields false. Example: a module name equal to the type's
                        // Name gives Authorize, while the same text in different case gives
                        // NotApplicable.
                        bool isOk = (object.Equals(moduleName, (typeof(global::Morph.Server.FSLogic.UserSignIn.UserSignInService).IsGenericType ? typeof(global::Morph.Server.FSLogic.UserSignIn.UserSignInService).GetGenericTypeDefinition() : typeof(global::Morph.Server.FSLogic.UserSignIn.UserSignInService)).Name) == true);
                        if (isOk == true)
                        {
                            return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.Authorize);
                        }
                        else
                            return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);
                    }
                    else
                        return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);
                }
                else
                    if (context.effectivePermissions.EphemeralPermissions.IsAdminRescueSignedIn == true)
                        return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.Authorize);
                    else
                        return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);
            }
        }

    }

    /// <summary>
    /// Administrator check. IsServerWebAdmin gates entry, and with requireRescueLogin set, IsAdminRescueSignedIn must also hold or
    /// the request is denied.
    /// </summary>
    static class AdminAuthorizationClosures
    {
        [global::System.Serializable]
        internal sealed class AdminRescueLoginCheck : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            /// <summary>
            /// Context whose EphemeralPermissions supplies both IsServerWebAdmin and
            /// IsAdminRescueSignedIn.
            /// </summary>
            public global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context;
            /// <summary>
            /// Requirement whose requireRescueLogin flag decides whether rescue sign-in is also
            /// demanded.
            /// </summary>
            public global::Morph.Server.FSLogic.Authorization.Requirements.AdminAuthorizationRequirement requirement;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal AdminRescueLoginCheck(global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context, global::Morph.Server.FSLogic.Authorization.Requirements.AdminAuthorizationRequirement requirement)
            {
                this.context = context;
                this.requirement = requirement;
            }

            /// <summary>
            /// Outcomes by case. Not admin: NotApplicable. Admin without requireRescueLogin:
            /// Authorize. Admin with requireRescueLogin and rescue sign-in: Authorize. Admin with
            /// requireRescueLogin but no rescue sign-in: Deny with a failure reason.
            /// IsAdminRescueSignedIn is read only in the third and fourth cases.
            /// </summary>
            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // When IsServerWebAdmin is false the result is NotApplicable rather than Deny, even if
                // requireRescueLogin is set. Only a user with IsServerWebAdmin can reach the Deny below.
                if (context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin == true)
                    if (requirement.requireRescueLogin == true)
                    {
                        // With IsServerWebAdmin set and a rescue-login demand, a false IsAdminRescueSignedIn is the one case in
                        // this handler that returns an explicit Deny instead of NotApplicable.
                        if (context.effectivePermissions.EphemeralPermissions.IsAdminRescueSignedIn == true)
                            return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.Authorize);
                        else
                            return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NewDeny(new global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason("User must be signed in via Server Monitor")));
                    }
                    else
                        return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.Authorize);
                else
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);
            }
        }

    }

    /// <summary>
    /// Grants shared-connector operations according to which repository connector permissions the
    /// caller holds in the resource's space. Every operation needs RepositoryReadConnectors, and
    /// most also need a second permission.
    /// </summary>
    static class SharedConnectorClosures
    {
        [global::System.Serializable]
        internal sealed class SharedConnectorAuthorizationCheck : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context;
            /// <summary>
            /// Requirement whose operationName tag selects which permission pair is checked.
            /// </summary>
            public global::Morph.Server.FSLogic.Authorization.Requirements.SpaceSharedConnectorAuthorizationRequirement requirement;
            public global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal SharedConnectorAuthorizationCheck(global::Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context, global::Morph.Server.FSLogic.Authorization.Requirements.SpaceSharedConnectorAuthorizationRequirement requirement, global::Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource)
            {
                this.context = context;
                this.requirement = requirement;
                this.resource = resource;
            }

            public override global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                // A null option means the caller has no permissions in this space, which gives
                // NotApplicable before any operation is examined.
                global::Microsoft.FSharp.Core.FSharpOption< global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions> permissions = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
                if (permissions == null)
                {
                    return new global::Ply.Ply<global::Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>(RequirementResult.NotApplicable);

                }
                else
                {
                    global::Microsoft.FSharp.Core.FSharpOption< global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions> _perms = permissions;
                    global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions x = _perms.Value;
                    bool flag;
                    // Operation-to-permission table. List needs Read only. CopyToClipboard needs
                    // Read and Copy. Create, Delete and Update each need Read and
                    // CreateEditDelete. Any other tag needs Read and Copy. Example: a caller with
                    // Read and CreateEditDelete but no Copy can list, create, delete and update,
                    // but not copy.
                    switch (requirement.operationName.Tag)
                    {
                        case global::Morph.Server.FSLogic.Authorization.OperationNames.SharedConnectorOperationName.Tags.CopyToClipboardConnector:
                            // Both permissions are required, and && skips the Copy test when Read
                            // is missing.
                            flag = x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryReadConnectors) && x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryCopyConnectors);
                            break;
                            
                        case global::Morph.Server.FSLogic.Authorization.OperationNames.SharedConnectorOperationName.Tags.ListConnectors:
                            // Listing is the only operation satisfied by RepositoryReadConnectors
                            // alone.
                            flag = x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryReadConnectors);
                            break;
                            
                        case global::Morph.Server.FSLogic.Authorization.OperationNames.SharedConnectorOperationName.Tags.CreateConnector:
                            // The nested if has the same effect as Read && CreateEditDelete:
                            // without Read the flag is false whatever else is held.
                            if (x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryReadConnectors))
                            {
                                flag = x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryCreateEditDeleteConnectors);
                            }
                            else
                            {
                                flag = false;
                            }
                            break;
                            
                        case global::Morph.Server.FSLogic.Authorization.OperationNames.SharedConnectorOperationName.Tags.DeleteConnector:
                            // Deleting uses the same pair as creating, so one edit permission
                            // covers create, delete and update.
                            if (x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryReadConnectors))
                            {
                                flag = x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryCreateEditDeleteConnectors);
                            }
                            else
                            {
                                flag = false;
                            }
                            break;
                            
                        case global::Morph.Server.FSLogic.Authorization.OperationNames.SharedConnectorOperationName.Tags.UpdateConnector:
                            // Updating applies the same Read plus CreateEditDelete test as the two
                            // cases above.
                            if (x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryReadConnectors))
                            {
                                flag = x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryCreateEditDeleteConnectors);
                            }
                            else
                            {
                                flag = false;
                            }
                            break;
                            
                        default:
                            // Any tag not listed above, including ones added to the operation
                            // union later, falls here and is held to Read plus Copy, the same pair
                            // as CopyToClipboard.
                            if (x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryReadConnectors))
                            {
                                flag = x.effectivePermissions.Contains(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryCopyConnectors);
                            }
                            else
                            {
                                flag = false;
                            }
                            break;
                            
                    }
                    // The flag from the switch alone decides the result. Failing it gives
                    // NotApplicable, never Deny, so this check never blocks on its own.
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
}
