using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.WebHook.Client;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Factory service that creates API clients
    /// </summary>
    public interface IWebHookApiClientFactory
{
  /// <summary>
  /// Build API client
  /// </summary>
  Tuple<IWebHookClient, string> BuildWebHookApiClient();

  /// <summary>
  /// Build API client that operates with messages
  /// </summary>
  Tuple<IMessageClient, string> BuildMessagesApiClient();

  /// <summary>
  /// Build API client that operates with web spaces
  /// </summary>
  Tuple<IWebSpaceClient, string> BuildWebSpacesApiClient();

  /// <summary>
  /// Build API client that operates with web tasks
  /// </summary>
  IWebTaskClient BuildWebTasksApiClient(string tenantId);

  /// <summary>
  /// Build API client that operates with web users
  /// </summary>
  IWebSpaceUserClient BuildWebUsersClient(string tenantId);

  /// <summary>
  /// Build API client that operates with executions
  /// </summary>
  Tuple<IWebTaskExecutionClient, string> BuildWebTaskExecutionClient();

  /// <summary>
  /// Build API client that operates with clients
  /// </summary>
  Tuple<IClientClient, string, ConnectionConfiguration> BuildTenantApiClient();
}
}
