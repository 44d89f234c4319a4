using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Factory service that creates web task executions collection
    /// </summary>
    public interface IWebTaskExecutionsCollectionFactory
{
  /// <summary>
  /// Creates a new web task executions collection
  /// </summary>
  Task<WebTaskExecutionsCollection> CreateCollection(WebTasksCollection webTasksCollection, CancellationToken cancellationToken);
}
}
