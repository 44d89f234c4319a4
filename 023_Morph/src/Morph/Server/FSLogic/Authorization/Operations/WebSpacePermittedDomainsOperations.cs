/*
 * Provides three static arrays of authorization requirements for the permitted-domain settings of
 * a web space: reading the current configuration and managing the allow and block lists. Each
 * getter returns its array only when InitCount has reached that getter's position (1, 2 or 3) and
 * otherwise calls FailStaticInit.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using System;
using App.Connectors;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Microsoft.FSharp.Core;

[Serializable]
[AbstractClass]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public abstract class WebSpacePermittedDomainsOperations
{
    internal static IAuthorizationRequirement[] CurrentConfigRequirements;

    internal static IAuthorizationRequirement[] AllowListRequirements;

    internal static IAuthorizationRequirement[] BlockListRequirements;

    /// <summary>
    /// With InitCount at 1, only RetrieveCurrentConfig succeeds; ManageAllowList needs 2 and
    /// ManageBlockList needs 3.
    /// </summary>
    internal static int InitCount;

    public static IAuthorizationRequirement[] RetrieveCurrentConfig
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpacePermittedDomainsOperations.InitCount < 1)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return WebSpacePermittedDomainsOperations.CurrentConfigRequirements;
        }
    }

    public static IAuthorizationRequirement[] ManageAllowList
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpacePermittedDomainsOperations.InitCount < 2)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return WebSpacePermittedDomainsOperations.AllowListRequirements;
        }
    }

    public static IAuthorizationRequirement[] ManageBlockList
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpacePermittedDomainsOperations.InitCount < 3)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            // Returns the shared array reference rather than a copy, so callers see the same
            // array.
            return WebSpacePermittedDomainsOperations.BlockListRequirements;
        }
    }

    static WebSpacePermittedDomainsOperations()
    {
        // Touching this marker makes WebFeaturePolicyRegistrar's type initialization run first;
        // the written 0 is read back and discarded.
        ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker = 0;
        _ = ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker;
    }
}
