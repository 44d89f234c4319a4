/*
 * Implements the catalog proxy contract for the agent by turning down every catalog operation.
 * Each of the seventeen methods throws NotImplementedException carrying one shared message.
 * Because the methods are async, the exception is stored in the returned Task, so callers see it
 * when they await and not at the call itself. No state is read or written and no argument is
 * inspected, so the order of calls does not matter and every call ends the same way.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.AgentContracts.RPCContracts.Shared;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;

namespace Morph.Agent.Services
{
    /// <summary>
    /// Inherits from RemoteAgentInteractionBase, but no method here calls into it; all behaviour
    /// comes from the uniform throw in each method.
    /// </summary>
    internal class AgentServerCatalogProxy : RemoteAgentInteractionBase, IServerCatalogProxy
    {
        /// <summary>
        /// One message shared by every method, so callers catching NotImplementedException see
        /// identical text whichever operation they tried.
        /// </summary>
        private const string NotImplementedMessage = "Interacting with Catalog using non-default Worker is not supported";

        /// <summary>
        /// The token is never checked, so even an already-cancelled token gives a faulted task
        /// holding NotImplementedException rather than a cancelled task. The statusNotify callback
        /// is never invoked.
        /// </summary>
        public async Task<RetrievalResult> RetrieveUrlItem(FSharpOption<string> spaceName, string itemPath,
            KeyValuePair<string, string>[] parameters, FSharpFunc<string, Unit> statusNotify, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        /// <summary>
        /// outputFilePath is ignored, so no file is created or written at that path.
        /// </summary>
        public async Task<RetrievalResult> RetrieveFileItem(FSharpOption<string> spaceName, string itemPath, FSharpOption<string> outputFilePath,
            KeyValuePair<string, string>[] parameters, FSharpFunc<string, Unit> statusNotify, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public async Task<RetrievalResult> RetrieveDatasetItem(FSharpOption<string> spaceName, string itemPath, FSharpOption<string> outputFilePath,
            KeyValuePair<string, string>[] parameters, FSharpFunc<string, Unit> statusNotify, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        /// <summary>
        /// Neither a None space name nor any particular directory designator changes the result;
        /// the task faults before either is looked at.
        /// </summary>
        public async Task<RetrievalResult> ListItems(FSharpOption<string> spaceName, MaterializedItemDesignator itemDirectory, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public async Task<RetrievalResult> ListDirectories(FSharpOption<string> spaceName, MaterializedItemDesignator parentDirectory, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        /// <summary>
        /// The column names and the deleteNotMatchedFields flag are never consulted, so no fields
        /// are added, updated or removed in the given dataset's target.
        /// </summary>
        public async Task<RetrievalResult> AddOrUpdateFields(FSharpOption<string> spaceName, MaterializedItemDesignator targetItemPath, string nameColumn,
            FSharpOption<string> descriptionColumn, FSharpOption<string> isOptionalColumn, bool deleteNotMatchedFields, Dataset fields, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public async Task<RetrievalResult> ListFields(FSharpOption<string> spaceName, MaterializedItemDesignator targetItemPath, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        /// <summary>
        /// The outcome is the same whether specificFieldNames is None or lists names.
        /// </summary>
        public async Task<RetrievalResult> DeleteFields(FSharpOption<string> spaceName, MaterializedItemDesignator targetItemPath, FSharpOption<string[]> specificFieldNames, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        /// <summary>
        /// failIfNotExists has no effect: the call faults whether or not the item exists.
        /// </summary>
        public async Task<RetrievalResult> DeleteItem(FSharpOption<string> spaceName, MaterializedItemDesignator targetItemPath, bool failIfNotExists, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        /// <summary>
        /// overwriteBehavior is not applied, since no move is attempted.
        /// </summary>
        public async Task<RetrievalResult> MoveItem(FSharpOption<string> spaceName, MaterializedItemDesignator targetItemPath, MaterializedItemDesignator targetDirectoryPath, OverwriteBehavior overwriteBehavior, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public async Task<RetrievalResult> RenameItem(FSharpOption<string> spaceName, MaterializedItemDesignator targetItemPath, string desiredName, OverwriteBehavior overwriteBehavior, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        /// <summary>
        /// failIfExists is ignored, and no directory is created under parentPath.
        /// </summary>
        public async Task<RetrievalResult> CreateDirectory(FSharpOption<string> spaceName, MaterializedItemDesignator parentPath, string desiredName, bool failIfExists, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public async Task<RetrievalResult> DeleteDirectory(FSharpOption<string> spaceName, MaterializedItemDesignator targetPath, bool failIfNotFound, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public async Task<RetrievalResult> MoveDirectory(FSharpOption<string> spaceName, MaterializedItemDesignator directoryPath, MaterializedItemDesignator targetDirectoryPath, bool failIfExists, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public async Task<RetrievalResult> RenameDirectory(FSharpOption<string> spaceName, MaterializedItemDesignator targetDirectoryPath, string desiredName, bool failIfExists, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        /// <summary>
        /// The given cell value is not stored anywhere.
        /// </summary>
        public async Task<RetrievalResult> SetMetricValue(FSharpOption<string> spaceName, MaterializedItemDesignator itemPath, Cell value, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        /// <summary>
        /// No RetrievalResult is produced; awaiting the task rethrows the NotImplementedException
        /// instead.
        /// </summary>
        public async Task<RetrievalResult> GetMetricValue(FSharpOption<string> spaceName, MaterializedItemDesignator itemPath, CancellationToken token)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }
    }
}
