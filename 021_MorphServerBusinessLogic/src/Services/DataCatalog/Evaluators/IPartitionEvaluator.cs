/*
 * Declares resolution of a partition name for a named connector in a space, given the expected
 * connector type.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators
{
    public interface IPartitionEvaluator
    {
        /// <summary>
        /// The resolved name is returned as a string.
        /// </summary>
        Task<string> GetPartitionNameAsync(
            IServerSpace space,
            string connectorName, 
            string partitionName,
            string expectedConnectorType,
            CancellationToken token);
    }
}
