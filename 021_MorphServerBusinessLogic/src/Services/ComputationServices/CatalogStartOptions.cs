using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    /// <summary>
    /// What a catalog computation is started with: the item itself (StartItem) or one of its commands
    /// (RunCommand), with the parameters the caller alters, an optional query, the computation it replaces,
    /// the input dataset ticket, the causality and the upload context.
    /// </summary>
    public abstract class CatalogStartOptions
    {
        private CatalogStartOptions(List<JobParameter> alteredParameters, FSharpOption<CatalogQuery> query,
            FSharpOption<string> replaceableComputationId, FSharpOption<string> inputDatasetTicket,
            CausalityId causalityId, UploadContextId uploadContextId)
        {
            AlteredParameters = alteredParameters ?? new List<JobParameter>();
            Query = query ?? FSharpOption<CatalogQuery>.None;
            ReplaceableComputationId = replaceableComputationId ?? FSharpOption<string>.None;
            InputDatasetTicket = inputDatasetTicket ?? FSharpOption<string>.None;
            CausalityId = causalityId ?? CausalityId.None;
            UploadContextId = uploadContextId ?? UploadContextId.NotSet;
        }

        public List<JobParameter> AlteredParameters { get; }

        public FSharpOption<CatalogQuery> Query { get; }

        public FSharpOption<string> ReplaceableComputationId { get; }

        public FSharpOption<string> InputDatasetTicket { get; }

        public CausalityId CausalityId { get; }

        public UploadContextId UploadContextId { get; }

        /// <summary>
        /// Computes a catalog item.
        /// </summary>
        public sealed class StartItem : CatalogStartOptions
        {
            public StartItem(CatalogEntity catalogEntity, List<JobParameter> alteredParameters,
                FSharpOption<CatalogQuery> query, FSharpOption<string> replaceableComputationId,
                FSharpOption<string> inputDatasetTicket, CausalityId causalityId, UploadContextId uploadContextId)
                : base(alteredParameters, query, replaceableComputationId, inputDatasetTicket, causalityId, uploadContextId)
            {
                CatalogEntity = catalogEntity;
            }

            public CatalogEntity CatalogEntity { get; }
        }

        /// <summary>
        /// Runs a command of a catalog item (the entity that holds it).
        /// </summary>
        public sealed class RunCommand : CatalogStartOptions
        {
            public RunCommand(List<JobParameter> alteredParameters, FSharpOption<CatalogQuery> query,
                FSharpOption<string> replaceableComputationId, FSharpOption<string> inputDatasetTicket,
                CatalogEntity catalogEntity, CatalogItemCommandEntity command,
                CausalityId causalityId, UploadContextId uploadContextId)
                : base(alteredParameters, query, replaceableComputationId, inputDatasetTicket, causalityId, uploadContextId)
            {
                CatalogEntity = catalogEntity;
                Command = command;
            }

            public CatalogEntity CatalogEntity { get; }

            public CatalogItemCommandEntity Command { get; }
        }
    }
}
