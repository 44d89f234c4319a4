using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Service that creates web tasks collection
    /// </summary>
    public interface IWebTasksCollectionFactory
{
  /// <summary>
  /// Creates a new web tasks collection
  /// </summary>
  Task<WebTasksCollection> CreateWebTasksCollection(WebSpaceActiveLink webSpaceActiveLink, CancellationToken cancellationToken);
}
}
