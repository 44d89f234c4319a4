using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Responsible for providing services to operate with Web Automation feature in spaces
    /// </summary>
    public interface IWebAutomationFeature
{
  /// <summary>
  /// Tenant id of the feature
  /// </summary>
  string TenantId { get; }

  /// <summary>
  /// Space name of the feature
  /// </summary>
  string SpaceName { get; }

  /// <summary>
  /// Service that operates with web tasks
  /// </summary>
  IWebTasksService WebTasks { get; }

  /// <summary>
  /// Service that manages and operates with tasks run executions
  /// </summary>
  IWebTaskExecutionsService WebTaskExecutions { get; }

  /// <summary>
  /// Web space Space link where the feature is active
  /// </summary>
  WebSpaceActiveLink WebSpaceActiveLink { get; }

  /// <summary>
  /// Space instance that feature operated on
  /// </summary>
  Microsoft.FSharp.Core.FSharpOption<IServerSpace> Space { get; }
}
}
