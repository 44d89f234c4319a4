/*
 * Holds the authorization requirement arrays for dataset and analysis-view operations.
 * SaveAnalysisView is built inline as a single DatasetAuthorizationRequirement and can be read at
 * once. The other five are internal fields exposed through getters gated by DatasetsInitLevel,
 * with thresholds 1 to 5 in declaration order. A getter whose threshold exceeds the current level
 * fails through FailStaticInit instead of returning. The static constructor touches DatasetsSetup,
 * so that type's static initialization has run before any of these members is used.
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

    /// <summary>
    /// The class is abstract and has only static members, so it cannot be instantiated and serves
    /// purely as a holder for these arrays.
    /// </summary>
    [Serializable()]
    [Microsoft.FSharp.Core.AbstractClassAttribute()]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public abstract class DatasetsOperations
    {
        /// <summary>
        /// Saving the analysis view of a catalog asset (021 AnalysisViewService), checked on the space.
        /// </summary>
        public static readonly Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] SaveAnalysisView =
            new Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] { new Morph.Server.FSLogic.Authorization.Requirements.DatasetAuthorizationRequirement(Morph.Server.FSLogic.Authorization.OperationNames.DatasetsOperationName.SaveAnalysisView) };

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] SourceDsetAnalysisRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] GetSourceDsetAnalysisView
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 1 marks the first gated field; while DatasetsInitLevel is still 0 the
                // call fails and nothing is returned.
                if (DatasetsOperations.DatasetsInitLevel < 1)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return DatasetsOperations.SourceDsetAnalysisRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] SourceCatalogAnalysisRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] GetSourceCatalogAnalysisView
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 2, so reading this at level 1 fails even though
                // GetSourceDsetAnalysisView succeeds.
                if (DatasetsOperations.DatasetsInitLevel < 2)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return DatasetsOperations.SourceCatalogAnalysisRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] ChartDatasetRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] GetChartDatasetRequest
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 3; the thresholds rise by one per getter, matching the order in which
                // the fields are declared.
                if (DatasetsOperations.DatasetsInitLevel < 3)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return DatasetsOperations.ChartDatasetRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] BoardSectionDatasetRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] GetBoardSectionDataset
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 4, so at level 3 the three gated getters above succeed and this one
                // fails.
                if (DatasetsOperations.DatasetsInitLevel < 4)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return DatasetsOperations.BoardSectionDatasetRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] DatasetsDownloadRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] DatasetsDownloadInAnalysisView
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 5 is the last; only at level 5 or more do all five gated getters in
                // this class return.
                if (DatasetsOperations.DatasetsInitLevel < 5)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return DatasetsOperations.DatasetsDownloadRequirements;
            }
        }

        /// <summary>
        /// Its default of 0 keeps every gated getter failing. SaveAnalysisView never consults it.
        /// </summary>
        internal static int DatasetsInitLevel;

        static DatasetsOperations()
        {
            // Writing and then reading DatasetsInit touches DatasetsSetup, which forces that
            // type's static initialization before any member here is first used.
            App.Connectors.DatasetsSetup.DatasetsInit = 0;
            _ = App.Connectors.DatasetsSetup.DatasetsInit;
        }
    }
}
