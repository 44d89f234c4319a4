/*
 * Publishes the authorization requirement arrays for three catalog operations through static
 * getters, each backed by an internal field and guarded by CatalogInitLevel. The thresholds 1, 2
 * and 3 follow declaration order, so the level works as a count of how many fields, from the top,
 * may be read. A getter whose threshold is above the current level fails through FailStaticInit
 * instead of returning. The static constructor touches CatalogSetup first, so that type's static
 * initialization has run before any getter is read.
 */
namespace Morph.Server.FSLogic.Authorization.Operations
{
    using System;
    using System.Data.Common;
    using System.Text.Json;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using FSharp.Data.Sql;
    using Morph.Server.FSLogic;
    using Morph.Server.FSLogic.Models.AuthorizationModels;

    [Serializable()]
    [Microsoft.FSharp.Core.AbstractClassAttribute()]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public abstract partial class CatalogOperations
    {
        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] RetrieveEnvironmentRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] RetrieveEnvironment
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // FailStaticInit raises an exception, so the return below is reached only once the
                // level is 1 or more; at level 0 every getter here fails.
                if (CatalogOperations.CatalogInitLevel < 1)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return CatalogOperations.RetrieveEnvironmentRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] CatalogItemsListRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] CatalogItemsList
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Needs level 2, so at level 1 RetrieveEnvironment already returns while this
                // getter still fails.
                if (CatalogOperations.CatalogInitLevel < 2)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return CatalogOperations.CatalogItemsListRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] CatalogItemsRunComputedRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] CatalogItemsRunComputed
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // This is the highest threshold in the class, so a level of 3 lets all three
                // getters return.
                if (CatalogOperations.CatalogInitLevel < 3)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return CatalogOperations.CatalogItemsRunComputedRequirements;
            }
        }

        /// <summary>
        /// All three getters share this counter, and nothing in this class writes it; at its
        /// default of 0 every getter fails.
        /// </summary>
        internal static int CatalogInitLevel;

        /// <summary>
        /// Writing and then reading CatalogSetup.CatalogInit touches that type, so its static
        /// initialization runs before any member here is first used. The discard keeps the read in
        /// place.
        /// </summary>
        static CatalogOperations()
        {
            App.Connectors.CatalogSetup.CatalogInit = 0;
            _ = App.Connectors.CatalogSetup.CatalogInit;
        }
    }
}
