/*
 * Holds the settings for starting a run session of a catalog item; a start-profile builder fills
 * them in, and they are read when the session starts. Optional values are FSharpOption properties
 * defaulting to None. Pluggable behaviour defaults to inert objects: no result validation, no item
 * tracking, output to DevNull and the local project file start strategy. Every property is
 * settable, so a builder can override any default.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Engine.RunSession;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Model.CompressedData;
using Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators;
using Morph.Server.BusinessLogic.Services.ComputationServices.RunSessionStartStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.TrackingData;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    public class CatalogStartProfile
    {
        public EventSourceType EventSourceType { get; set; }

        public RunSessionExpectedResult ExpectedResult { get; set; }

        /// <summary>
        /// TargetEntity and the three enum properties have no initializer, so they keep null or the
        /// enum's zero value unless the builder sets them.
        /// </summary>
        public CatalogEntity TargetEntity { get; set; }

        public RunSessionSourceType RunSessionSourceType { get; set; }

        public FSharpOption<ProjectDetails> ProjectDetails { get; set; } = FSharpOption<ProjectDetails>.None;

        public FSharpOption<CompressedString> QueryCompressed { get; set; } = FSharpOption<CompressedString>.None;

        public StartupModule StartupModule { get; set; } = StartupModule.Default();

        public AssignedParameter[] Parameters { get; set; } = Array.Empty<AssignedParameter>();

        public IResultValidator Validator { get; set; } = new NoResultValidator();

        public IRunSessionStartStrategy RunSessionStartStrategy { get; set; } = LocalProjectFileRunSessionStartStrategy.Instance;

        public FSharpOption<IComputationFinishedStrategy> ComputationFinishStrategy { get; set; } = FSharpOption<IComputationFinishedStrategy>.None;

        public FSharpOption<string> ReplaceableComputationId { get; set; } = FSharpOption<string>.None;

        public IDataTracker ItemTracker { get; set; } = NoItemTrack.Instance;

        public FSharpOption<string> IconName { get; set; } = FSharpOption<string>.None;

        public RunSessionResultOutput RunSessionResultOutput { get; set; } = RunSessionResultOutput.DevNull;

        public FSharpOption<string> InputDatasetTicket { get; set; } = FSharpOption<string>.None;

        public UploadContextId UploadContextId { get; set; } = UploadContextId.NotSet;

        public CausalityId CausalityId { get; set; } = CausalityId.None;
    }
}
