/*
 * Holds seven static arrays of authorization requirements for operations on a web space access
 * list. They cover listing entries, adding one user, updating a user, and batch upsert, delete,
 * suspend and activation actions. Each public getter guards its array with InitCount and demands a
 * higher count for each later property in declaration order, from 1 for ListAcl to 7 for
 * InitiateBatchActivation. A getter reached before its count is met calls FailStaticInit instead
 * of returning. The static constructor only touches a registrar marker so that the registrar's
 * initialization has run first.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using System;
using App.Connectors;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Microsoft.FSharp.Core;

[Serializable]
[AbstractClass]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public abstract class WebSpaceAclOperations
{
    internal static IAuthorizationRequirement[] ListAclRequirements;

    internal static IAuthorizationRequirement[] AddSingleUserRequirements;

    internal static IAuthorizationRequirement[] UserUpdateRequirements;

    internal static IAuthorizationRequirement[] BatchUpsertEmailsRequirements;

    internal static IAuthorizationRequirement[] BatchDeleteRequirements;

    internal static IAuthorizationRequirement[] BatchSuspendRequirements;

    internal static IAuthorizationRequirement[] BatchActivationRequirements;

    /// <summary>
    /// Readiness counter shared by all seven getters. With a value of 4, ListAcl through
    /// BatchUpsertEmails return their arrays, and InitiateBatchDelete, which needs 5, fails.
    /// </summary>
    internal static int InitCount;

    public static IAuthorizationRequirement[] ListAcl
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpaceAclOperations.InitCount < 1)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return WebSpaceAclOperations.ListAclRequirements;
        }
    }

    public static IAuthorizationRequirement[] AddSingleUser
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpaceAclOperations.InitCount < 2)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return WebSpaceAclOperations.AddSingleUserRequirements;
        }
    }

    /// <summary>
    /// Property and backing field names differ here: InitiateUserUpdate returns
    /// UserUpdateRequirements. The three batch properties named with Initiate below follow the same
    /// pattern.
    /// </summary>
    public static IAuthorizationRequirement[] InitiateUserUpdate
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpaceAclOperations.InitCount < 3)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return WebSpaceAclOperations.UserUpdateRequirements;
        }
    }

    public static IAuthorizationRequirement[] BatchUpsertEmails
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpaceAclOperations.InitCount < 4)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return WebSpaceAclOperations.BatchUpsertEmailsRequirements;
        }
    }

    public static IAuthorizationRequirement[] InitiateBatchDelete
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpaceAclOperations.InitCount < 5)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return WebSpaceAclOperations.BatchDeleteRequirements;
        }
    }

    public static IAuthorizationRequirement[] InitiateBatchSuspend
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            if (WebSpaceAclOperations.InitCount < 6)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return WebSpaceAclOperations.BatchSuspendRequirements;
        }
    }

    public static IAuthorizationRequirement[] InitiateBatchActivation
    {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
            // This is the highest threshold in this class, so this getter succeeds only after all
            // seven arrays are counted.
            if (WebSpaceAclOperations.InitCount < 7)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return WebSpaceAclOperations.BatchActivationRequirements;
        }
    }

    static WebSpaceAclOperations()
    {
        // Assigns and reads the registrar marker only to run that type's initialization before
        // this class's members are used; the 0 itself is not used here.
        ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker = 0;
        _ = ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker;
    }
}
