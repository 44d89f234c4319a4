/*
 * Creates, updates, deletes and lists the web tasks of a web space by calling the web-hook API,
 * returning F# Result values instead of throwing. Every operation follows the same path: build the
 * request from the command, open an interaction logger, get a new API client from
 * webHookApiClientFactory, call the endpoint with the space's owner name and space name, and wrap
 * the response in GatewayWebTask. Exceptions become Error values through TranslateApiSyncError.
 * The exception is caller cancellation, which escapes from the returned task.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;


using Morph.WebHook.Client;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.Exceptions;

using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Interfaces;

using App.Connectors;


namespace Morph.Server.FSLogic.WebHooks.Executors
{
  [Serializable]
  public sealed class WebTaskSyncClient : SyncClientBase, IWebTaskSyncClient
  {
    /// <summary>
    /// Must be assigned before any operation runs; each call asks it for a new client rather than
    /// reusing one.
    /// </summary>
    internal IWebHookApiClientFactory webHookApiClientFactory;


    public async Task<FSharpResult<GatewayWebTask, GatewayWebSyncError>> CreateWebTaskAsync(CreateGatewayWebTask command, CancellationToken cancellationToken)
    {
      // taskName and schedule are unwrapped from the command. webSpaceFile is set only when the
      // command carries one, because a null F# option means None.
      var request = new WebTaskApiCreateSchemaRequest()
        { taskName = command.taskName.Value,
          schedule = command.schedule.Expression};

      if (!(command.webSpaceFile is null))
      {
        request.webSpaceFile = command.webSpaceFile.Value;
      }

      // The logger is disposed when the method leaves, on both the Ok return and the translated
      // Error return.
      using (IInteractionLogger logger = this.StartLogging("CreateWebTaskAsync"))
      {
        try
        {

          var webSpaceFqn = command.webSpaceName;

          logger.Information($"Submiting web request for creating web task");
          logger.Debug($"WebSpaceFqn: {webSpaceFqn}");
          logger.Debug($"Web connector task name to be created: {request.taskName}");

          var client = webHookApiClientFactory.Create();

          // The web space is addressed by two plain strings, the owner name and the space name,
          // both taken from the fully qualified name.
          var response = await client.CreateWebTaskSchemaAsync(webSpaceFqn.OwnerName.Value, webSpaceFqn.Name.Value, request, cancellationToken);

          logger.Information("Web request success.");
          logger.Debug($"Successful result: {response}");

          // The API response is wrapped in GatewayWebTask as the Ok value.
          return FSharpResult<GatewayWebTask, GatewayWebSyncError>.NewOk(new GatewayWebTask(response));
        }
        catch (Exception ex)
        {
          // TranslateApiSyncError rethrows when cancellationToken is cancelled, so that exception
          // leaves this catch and ends the task instead of producing an Error.
          return FSharpResult<GatewayWebTask, GatewayWebSyncError>.NewError(this.TranslateApiSyncError(ex, cancellationToken));
        }
      }
    }

    public async Task<FSharpResult<GatewayWebTask, GatewayWebSyncError>> UpdateWebTaskAsync(UpdateGatewayWebTask command, CancellationToken cancellationToken)
    {

      // Updating sends the same request type as creating and fills it the same way; only the
      // endpoint differs.
      var request = new WebTaskApiCreateSchemaRequest()
      { taskName = command.taskName.Value,
        schedule = command.schedule.Expression
      };

      if (!(command.webSpaceFile is null))
      {
        request.webSpaceFile = command.webSpaceFile.Value;
      }

        using (IInteractionLogger logger = this.StartLogging("UpdateWebTaskAsync"))
      {

        try
        {
          var webSpaceFqn = command.webSpaceName;

          logger.Information($"Submiting web request for updating web task");
          logger.Debug($"WebSpaceFqn: {webSpaceFqn}");
          logger.Debug($"Web connector task name to be updated: {request.taskName}");

          var client = webHookApiClientFactory.Create();

          var response = await client.UpdateWebTaskSchemaAsync(webSpaceFqn.OwnerName.Value, webSpaceFqn.Name.Value, request, cancellationToken);

          logger.Information("Web request success.");
          logger.Debug($"Successful result: {response}");

          return FSharpResult<GatewayWebTask, GatewayWebSyncError>.NewOk(new GatewayWebTask(response));
        }
        catch (Exception ex)
        {
          return FSharpResult<GatewayWebTask, GatewayWebSyncError>.NewError(this.TranslateApiSyncError(ex, cancellationToken));
        }
      }
    }


    public async Task<FSharpResult<GatewayWebTask, GatewayWebSyncError>> DeleteWebTaskAsync(DeleteGatewayWebTask command, CancellationToken cancellationToken)
    {

      // Deletion needs only the task name. The response is still wrapped as a GatewayWebTask in
      // the Ok value.
      var request = new WebTaskApiDeleteSchemaRequest() { taskName = command.taskName.Value };

      using (IInteractionLogger logger = this.StartLogging("DeleteWebTaskAsync"))
      {
        try
        {
          var webSpaceFqn = command.webSpaceName;

          logger.Information($"Submiting web request for deleteing web task");
          logger.Debug($"WebSpaceFqn: {webSpaceFqn}");
          logger.Debug($"Web connector task name to be deleted: {request.taskName}");

          var client = webHookApiClientFactory.Create();

          var response = await client.DeleteWebTaskSchemaAsync(webSpaceFqn.OwnerName.Value, webSpaceFqn.Name.Value, request, cancellationToken);

          logger.Information("Web request success.");
          logger.Debug($"Successful result: {response}");

          return FSharpResult<GatewayWebTask, GatewayWebSyncError>.NewOk(new GatewayWebTask(response));

        }
        catch (Exception ex)
        {
          return FSharpResult<GatewayWebTask, GatewayWebSyncError>.NewError(this.TranslateApiSyncError(ex, cancellationToken));
        }
      }
    }

    public async Task<FSharpResult<GatewayWebTask[], GatewayWebSyncError>> GetAllInWebSpaceAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken)
    {

      using (IInteractionLogger logger = this.StartLogging("GetAllInWebSpaceAsync"))
      {

        try
        {
          logger.Information($"Submiting web request for getting web tasks");
          logger.Debug($"WebSpaceFqn: {gatewayWebSpaceFqn}");

          var client = webHookApiClientFactory.Create();

          var response = await client.GetWebTasksSchemaAsync(gatewayWebSpaceFqn.OwnerName.Value, gatewayWebSpaceFqn.Name.Value, cancellationToken);

          logger.Information("Web request success.");
          logger.Debug($"Successful result: {response}");

          // Each returned entry becomes one GatewayWebTask in response order. An empty response
          // gives an empty Ok array.
          var tasks = response.Select(r => new GatewayWebTask(r)).ToArray();

          return FSharpResult<GatewayWebTask[], GatewayWebSyncError>.NewOk(tasks);
        }
        catch (Exception ex)
        {
          return FSharpResult<GatewayWebTask[], GatewayWebSyncError>.NewError(this.TranslateApiSyncError(ex, cancellationToken));
        }
      }
    }

    /// <summary>
    /// Passes this class's validation mappers and null for the parameter mapper, so the base class
    /// falls back to its default parameter mapper.
    /// </summary>
    public GatewayWebSyncError TranslateApiSyncError(Exception ex
    , CancellationToken cancellationToken)
      => this.TranslateApiSyncError2(ex, WebTaskSyncClientClosures.ValidationErrorMappers.Instance, null, cancellationToken);

  }

}
