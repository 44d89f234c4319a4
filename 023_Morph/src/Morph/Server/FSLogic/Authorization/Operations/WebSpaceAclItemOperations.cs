/*
 * Exposes four fixed sets of authorization requirements for actions on a single ACL item (update,
 * delete, suspend and activate) as static arrays. Each array sits behind a getter that checks an
 * initialization counter. The counter works as a progress mark: a getter at position N returns its
 * array only once InitCount is at least N. The arrays therefore become readable in declaration
 * order.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using System;
using App.Connectors;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Microsoft.FSharp.Core;

[Serializable]
[AbstractClass]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public abstract class WebSpaceAclItemOperations
{
    internal static IAuthorizationRequirement[] UpdateAclItemRequirements;

    internal static IAuthorizationRequirement[] DeleteAclItemRequirements;

    internal static IAuthorizationRequirement[] SuspendAclItemRequirements;

    internal static IAuthorizationRequirement[] ActivateAclItemRequirements;

    /// <summary>
    /// Counts how many requirement arrays are ready. For example, at 2, UpdateAclItem and
    /// DeleteAclItem return their arrays, while SuspendAclItem calls FailStaticInit.
    /// </summary>
    internal static int InitCount;

    public static IAuthorizationRequirement[] UpdateAclItem
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpaceAclItemOperations.InitCount < 1)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            // Hands back the stored array itself, not a copy, so any change a caller makes to it
            // is seen by every later caller.
            return WebSpaceAclItemOperations.UpdateAclItemRequirements;
        }
    }

    public static IAuthorizationRequirement[] DeleteAclItem
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpaceAclItemOperations.InitCount < 2)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return WebSpaceAclItemOperations.DeleteAclItemRequirements;
        }
    }

    public static IAuthorizationRequirement[] SuspendAclItem
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpaceAclItemOperations.InitCount < 3)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return WebSpaceAclItemOperations.SuspendAclItemRequirements;
        }
    }

    public static IAuthorizationRequirement[] ActivateAclItem
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpaceAclItemOperations.InitCount < 4)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return WebSpaceAclItemOperations.ActivateAclItemRequirements;
        }
    }

    static WebSpaceAclItemOperations()
    {
        // Writing and then reading this marker touches WebFeaturePolicyRegistrar, so that type's
        // initialization runs before any member here is used; the value 0 is not used further.
        ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker = 0;
        _ = ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker;
    }
}
