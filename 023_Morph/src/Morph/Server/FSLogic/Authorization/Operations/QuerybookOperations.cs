/*
 * Exposes the authorization requirement arrays for three querybook operations through static
 * getters. Each getter checks QuerybookInitLevel against its position, 1 to 3, and fails through
 * FailStaticInit when the level is lower. The static constructor touches QuerybookSetup, so its
 * static initialization has run before any getter here returns.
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
    public abstract partial class QuerybookOperations
    {
        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] OpenQuerybookRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] OpenQuerybookAndRunQueries
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // This getter fails at level 0; from level 1 on it returns
                // OpenQuerybookRequirements.
                if (QuerybookOperations.QuerybookInitLevel < 1)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return QuerybookOperations.OpenQuerybookRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] ModifyQuerybookRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] ModifyQuerybook
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Needs level 2. ModifyQuerybook and ModifyAndSaveQuerybook read separate fields
                // with separate thresholds, so one returning does not mean the other will.
                if (QuerybookOperations.QuerybookInitLevel < 2)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return QuerybookOperations.ModifyQuerybookRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] ModifyAndSaveQuerybookRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] ModifyAndSaveQuerybook
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Needs level 3, so this is the last getter in the class to become readable.
                if (QuerybookOperations.QuerybookInitLevel < 3)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return QuerybookOperations.ModifyAndSaveQuerybookRequirements;
            }
        }

        /// <summary>
        /// The three getters share this single counter; a value of 2, for example, lets the first
        /// two return and makes the third fail.
        /// </summary>
        internal static int QuerybookInitLevel;

        static QuerybookOperations()
        {
            // Writing and then reading QuerybookInit forces QuerybookSetup's static
            // initialization, and the discard keeps the read in place.
            App.Connectors.QuerybookSetup.QuerybookInit = 0;
            _ = App.Connectors.QuerybookSetup.QuerybookInit;
        }
    }
}
