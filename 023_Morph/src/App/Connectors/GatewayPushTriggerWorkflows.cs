/*
 * Wraps calls to the remote webhook gateway API as Ply computations built from FSharpFunc objects:
 * browsing folders and partitions, starting authorization, and reading, creating, updating,
 * deauthorizing, enabling, disabling and restarting push triggers. Each operation is layered. A
 * *Workflow object opens an IInteractionLogger with StartLogging and runs a *Wrapper under
 * TplPrimitives.tryFinally, with a *Disposer holding that same logger. The wrapper calls a static
 * method, which usually builds a fresh IWebHookClient from the owning client's apiClientFactory
 * and runs a *Body under TplPrimitives.tryWith with a *ErrorHandler that logs and rethrows a
 * translated exception. The Handle* methods and MapFoundTrigger turn response DTOs into domain
 * models, log success and return already-completed Ply values, while *AwaitState objects carry a
 * pending TaskAwaiter plus only the context needed after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.Exceptions;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.Triggers.GatewayPush;
using Morph.Server.FSLogic.WebHooks.Executors;
using Morph.WebHook.ApiModels;
using Morph.WebHook.Client;
using Ply;
using WebHookApi = Morph.WebHook.ApiModels.WebHook;

namespace App.Connectors
{
    internal static partial class GatewayPushTriggerWorkflows
    {
        /// <summary>
        /// Builds a new API client for this one call, so no client is shared between operations.
        /// The body receives the path, the optional partition and the config. Any exception it
        /// raises goes to BrowseFoldersErrorHandler. The logger passed in is the one the workflow
        /// opened, so the body and the handler report into the same scope.
        /// </summary>
        internal static Ply<FoldersListResponse> BrowseFolders(GatewayPushTriggerBrowsingClient browsingClient, string path, FSharpOption<string> partition, CancellationToken ct, GatewayPushConfiguration config, IInteractionLogger logging)
        {
            // BuildWebHookApiClient returns the client in Item1 and a tenant id in Item2. Browsing
            // needs only the client, so the tenant id is dropped.
            Tuple<IWebHookClient, string> clientAndTenant = browsingClient.apiClientFactory.BuildWebHookApiClient();
            IWebHookClient client = clientAndTenant.Item1;
            // tryWith runs the body and hands any exception it throws to the handler.
            // BrowseFoldersErrorHandler throws on every path, so no fallback value is ever
            // produced here.
            return TplPrimitives.tryWith<FoldersListResponse>(
                new BrowseFoldersBody(path, partition, ct, config, logging, client),
                new BrowseFoldersErrorHandler(browsingClient, ct, logging));
        }

        /// <summary>
        /// Same shape as BrowseFolders, but without a path or partition. Only the token,
        /// configuration, logger and a freshly built client reach the body, and failures go through
        /// PartitionsErrorHandler.
        /// </summary>
        internal static Ply<PartitionsListResponse> ListPartitions(GatewayPushTriggerBrowsingClient browsingClient, CancellationToken ct, GatewayPushConfiguration config, IInteractionLogger logging)
        {
            Tuple<IWebHookClient, string> clientAndTenant = browsingClient.apiClientFactory.BuildWebHookApiClient();
            IWebHookClient client = clientAndTenant.Item1;
            return TplPrimitives.tryWith<PartitionsListResponse>(
                new PartitionsBody(ct, config, logging, client),
                new PartitionsErrorHandler(browsingClient, ct, logging));
        }

        /// <summary>
        /// Copies Url and ExpiresAtUtc from the API response into the domain response and logs the
        /// expiry time. It returns an already-completed Ply, so this step adds no further waiting.
        /// </summary>
        internal static Ply<AuthorizationInitializationResponse> HandleAuthorizationUrl(IInteractionLogger logging, WebHookApi.AuthorizationUrlResponse resultDto)
        {
            AuthorizationInitializationResponse result = new AuthorizationInitializationResponse(resultDto.Url, resultDto.ExpiresAtUtc);
            logging.Success($"Authorization URL retrieved, expires at: {result.expiresAtUtc}");
            return new Ply<AuthorizationInitializationResponse>(result);
        }

        /// <summary>
        /// Unlike the browsing methods, the body also receives the authorization client, the server
        /// job and initParams. Its error handler lets GatewayPushAuthorizationException pass
        /// through with its own type and translates everything else.
        /// </summary>
        internal static Ply<AuthorizationInitializationResponse> InitializeAuthorization(GatewayPushTriggerAuthorizationClient authorizationClient, ServerJob serverJob, GatewayPushAuthorizationInitParams initParams, CancellationToken ct, GatewayPushConfiguration config, IInteractionLogger logging)
        {
            Tuple<IWebHookClient, string> clientAndTenant = authorizationClient.apiClientFactory.BuildWebHookApiClient();
            IWebHookClient client = clientAndTenant.Item1;
            return TplPrimitives.tryWith<AuthorizationInitializationResponse>(
                new AuthorizationBody(authorizationClient, serverJob, initParams, ct, config, logging, client),
                new AuthorizationErrorHandler(authorizationClient, ct, logging));
        }

        /// <summary>
        /// Runs TriggersByIdsBody with the whole reference array. The shortcut for an empty array
        /// is in TriggersByIdsWorkflow, so calling this method directly with an empty array still
        /// builds a client and runs the body.
        /// </summary>
        internal static Ply<GatewayPushTrigger[]> GetTriggersByIds(GatewayPushTriggerManagementClient managementClient, GatewayReference[] gatewayReferences, CancellationToken ct, IInteractionLogger logging)
        {
            Tuple<IWebHookClient, string> clientAndTenant = managementClient.apiClientFactory.BuildWebHookApiClient();
            IWebHookClient client = clientAndTenant.Item1;
            return TplPrimitives.tryWith<GatewayPushTrigger[]>(
                new TriggersByIdsBody(managementClient, gatewayReferences, ct, logging, client),
                new TriggersByIdsErrorHandler(managementClient, ct, logging));
        }

        /// <summary>
        /// Turns a list response into an option. Zero entries gives None; otherwise only Data[0] is
        /// mapped and any further entries are ignored. For example, a response with two items
        /// yields Some holding the first item's model.
        /// </summary>
        internal static Ply<FSharpOption<GatewayPushTrigger>> MapFoundTrigger(GatewayPushTriggerManagementClient managementClient, IInteractionLogger logging, ListResponseDto<WebHookResponseDto> responseDto)
        {
            // A missing webhook is not treated as an error. It is logged through Success and
            // returned as None, and the caller decides what that means.
            if (responseDto.Data.Count == 0)
            {
                logging.Success("Webhook not found");
                return new Ply<FSharpOption<GatewayPushTrigger>>(FSharpOption<GatewayPushTrigger>.None);
            }
            FSharpOption<GatewayPushTrigger> trigger = FSharpOption<GatewayPushTrigger>.Some(managementClient.MapToModel(responseDto.Data[0]));
            logging.Success("Retrieved trigger successfully");
            return new Ply<FSharpOption<GatewayPushTrigger>>(trigger);
        }

        /// <summary>
        /// Returns an option, the same type MapFoundTrigger produces, so a lookup that finds
        /// nothing can complete with None instead of throwing. Like the other operations, it builds
        /// its own client and routes failures through a translating handler.
        /// </summary>
        internal static Ply<FSharpOption<GatewayPushTrigger>> GetSingleTrigger(GatewayPushTriggerManagementClient managementClient, GatewayReference reference, CancellationToken ct, IInteractionLogger logging)
        {
            Tuple<IWebHookClient, string> clientAndTenant = managementClient.apiClientFactory.BuildWebHookApiClient();
            IWebHookClient client = clientAndTenant.Item1;
            return TplPrimitives.tryWith<FSharpOption<GatewayPushTrigger>>(
                new SingleTriggerBody(managementClient, reference, ct, logging, client),
                new SingleTriggerErrorHandler(managementClient, ct, logging));
        }

        /// <summary>
        /// The secret is generated in CreateTrigger, not read from the response DTO, so it is
        /// handed back here next to the mapped trigger. The tenant id comes from the client factory
        /// tuple.
        /// </summary>
        internal static Ply<CreateGatewayPushTriggerResult> HandleTriggerCreated(GatewayPushTriggerManagementClient managementClient, IInteractionLogger logging, string tenantId, string secret, WebHookResponseDto resultDto)
        {
            GatewayPushTrigger trigger = managementClient.MapToModel(resultDto);
            CreateGatewayPushTriggerResult result = new CreateGatewayPushTriggerResult(trigger, secret, tenantId);
            logging.Success($"Trigger created successfully: {trigger.webhookId}");
            return new Ply<CreateGatewayPushTriggerResult>(result);
        }

        /// <summary>
        /// Everything except the API call is prepared before tryWith starts: the tenant id, a fresh
        /// secret, the display name and the request DTO. Only CreateTriggerBody is guarded. An
        /// exception from handler lookup, secret generation or DTO setup therefore escapes without
        /// passing through CreateTriggerErrorHandler or logging.Fail.
        /// </summary>
        internal static Ply<CreateGatewayPushTriggerResult> CreateTrigger(GatewayPushTriggerManagementClient managementClient, CreateGatewayPushTriggerRequest request, CancellationToken ct, IInteractionLogger logging)
        {
            Tuple<IWebHookClient, string> clientAndTenant = managementClient.apiClientFactory.BuildWebHookApiClient();
            // Unlike every other operation here, creation keeps Item2 as well, so the tenant id
            // can be threaded through to CreateGatewayPushTriggerResult.
            string tenantId = clientAndTenant.Item2;
            IWebHookClient client = clientAndTenant.Item1;
            // The same secret value goes into the outgoing DTO and is passed to the body, so the
            // body can return it to the caller once the API answers.
            string secret = managementClient.cryptoSecretGenerator.GenerateNewSecret(32);
            // The Guid "N" format is 32 hex digits without hyphens. Substring(20, 3) takes the
            // characters at positions 20 to 22, giving a short random suffix such as "c4e". Names
            // made for the same job usually differ because of it.
            string correlator = Guid.NewGuid().ToString("N").Substring(20, 3);
            string jobId = request.jobId.ToString("N");
            // The handler is chosen from the trigger folder data. It supplies both the webhook
            // type sent to the API and the display-name prefix.
            IGatewayPushTypeHandler handler = managementClient.registry.FindByData(request.triggerFolder);
            WebHookType webhookType = handler.WebhookType;
            // Worked example: with DisplayName "Folder", a formatted job id J and correlator
            // "c4e", the name reads "Folder trigger (J-c4e)".
            string name = $"{handler.DisplayName} trigger ({jobId}-{correlator})";
            logging.Message($"Creating webhook with name: {name}, type: {webhookType} for taskId {request.jobId}");
            // Created triggers always get EndpointAuth None. An absent task name becomes a null
            // string through OptionExt.AsNullableString.
            WebHookRequestDto dto = new WebHookRequestDto
            {
                Name = name,
                Secret = secret,
                WebHookType = webhookType,
                EndpointAuth = EndpointAuthDto.None(),
                TaskName = OptionExt.AsNullableString(request.taskName)
            };
            return TplPrimitives.tryWith<CreateGatewayPushTriggerResult>(
                new CreateTriggerBody(managementClient, ct, logging, tenantId, client, secret, dto),
                new CreateTriggerErrorHandler(managementClient, ct, logging));
        }

        /// <summary>
        /// The tenant id comes from the incoming reference rather than a client factory tuple,
        /// because the update path receives its client from the caller.
        /// </summary>
        internal static Ply<UpdateGatewayPushTriggerResult> HandleTriggerUpdated(GatewayPushTriggerManagementClient managementClient, IInteractionLogger logging, GatewayReference reference, WebHookResponseDto resultDto)
        {
            GatewayPushTrigger trigger = managementClient.MapToModel(resultDto);
            logging.Success("Trigger configured successfully");
            return new Ply<UpdateGatewayPushTriggerResult>(new UpdateGatewayPushTriggerResult(trigger, reference.tenantId));
        }

        /// <summary>
        /// Unlike the other operations, this method builds no client. The caller supplies the
        /// client, the reference and the webhook DTO it has already fetched, and this method only
        /// wraps UpdateTriggerBody in tryWith with the translating handler.
        /// </summary>
        internal static Ply<UpdateGatewayPushTriggerResult> UpdateTrigger(GatewayPushTriggerManagementClient managementClient, UpdateGatewayPushTriggerRequest request, CancellationToken ct, IInteractionLogger logging, IWebHookClient client, GatewayReference reference, WebHookResponseDto webhookDto)
        {
            return TplPrimitives.tryWith<UpdateGatewayPushTriggerResult>(
                new UpdateTriggerBody(managementClient, request, ct, logging, client, reference, webhookDto),
                new UpdateTriggerErrorHandler(managementClient, ct, logging));
        }

        /// <summary>
        /// Maps the response back to a model, so the caller sees the webhook state as the API
        /// reports it after deauthorization, not a locally altered copy.
        /// </summary>
        internal static Ply<GatewayPushTrigger> HandleDeauthorized(GatewayPushTriggerManagementClient managementClient, IInteractionLogger logging, WebHookResponseDto resultDto)
        {
            GatewayPushTrigger webhook = managementClient.MapToModel(resultDto);
            logging.Success("Webhook deauthorized successfully");
            return new Ply<GatewayPushTrigger>(webhook);
        }

        /// <summary>
        /// Builds a fresh client, and DeauthorizeErrorHandler logs and translates any failure from
        /// the body. HandleDeauthorized turns a webhook response DTO into the returned model.
        /// </summary>
        internal static Ply<GatewayPushTrigger> DeauthorizeTrigger(GatewayPushTriggerManagementClient managementClient, GatewayReference reference, CancellationToken ct, IInteractionLogger logging)
        {
            Tuple<IWebHookClient, string> clientAndTenant = managementClient.apiClientFactory.BuildWebHookApiClient();
            IWebHookClient client = clientAndTenant.Item1;
            return TplPrimitives.tryWith<GatewayPushTrigger>(
                new DeauthorizeBody(managementClient, reference, ct, logging, client),
                new DeauthorizeErrorHandler(managementClient, ct, logging));
        }

        /// <summary>
        /// Same mapping as HandleDeauthorized; only the success message differs.
        /// </summary>
        internal static Ply<GatewayPushTrigger> HandleEnabled(GatewayPushTriggerManagementClient managementClient, IInteractionLogger logging, WebHookResponseDto resultDto)
        {
            GatewayPushTrigger webhook = managementClient.MapToModel(resultDto);
            logging.Success("Webhook enabled successfully");
            return new Ply<GatewayPushTrigger>(webhook);
        }

        /// <summary>
        /// Same single-reference pattern as DeauthorizeTrigger, with EnableBody doing the API work.
        /// </summary>
        internal static Ply<GatewayPushTrigger> EnableTrigger(GatewayPushTriggerManagementClient managementClient, GatewayReference reference, CancellationToken ct, IInteractionLogger logging)
        {
            Tuple<IWebHookClient, string> clientAndTenant = managementClient.apiClientFactory.BuildWebHookApiClient();
            IWebHookClient client = clientAndTenant.Item1;
            return TplPrimitives.tryWith<GatewayPushTrigger>(
                new EnableBody(managementClient, reference, ct, logging, client),
                new EnableErrorHandler(managementClient, ct, logging));
        }

        /// <summary>
        /// Returns the model built from the API's response to the disable request.
        /// </summary>
        internal static Ply<GatewayPushTrigger> HandleDisabled(GatewayPushTriggerManagementClient managementClient, IInteractionLogger logging, WebHookResponseDto resultDto)
        {
            GatewayPushTrigger webhook = managementClient.MapToModel(resultDto);
            logging.Success("Webhook disabled successfully");
            return new Ply<GatewayPushTrigger>(webhook);
        }

        /// <summary>
        /// Same single-reference pattern, with DisableBody and DisableErrorHandler.
        /// </summary>
        internal static Ply<GatewayPushTrigger> DisableTrigger(GatewayPushTriggerManagementClient managementClient, GatewayReference reference, CancellationToken ct, IInteractionLogger logging)
        {
            Tuple<IWebHookClient, string> clientAndTenant = managementClient.apiClientFactory.BuildWebHookApiClient();
            IWebHookClient client = clientAndTenant.Item1;
            return TplPrimitives.tryWith<GatewayPushTrigger>(
                new DisableBody(managementClient, reference, ct, logging, client),
                new DisableErrorHandler(managementClient, ct, logging));
        }

        /// <summary>
        /// The log message says only "Webhook restarted"; the returned model reflects the state in
        /// the response DTO.
        /// </summary>
        internal static Ply<GatewayPushTrigger> HandleRestarted(GatewayPushTriggerManagementClient managementClient, IInteractionLogger logging, WebHookResponseDto resultDto)
        {
            GatewayPushTrigger webhook = managementClient.MapToModel(resultDto);
            logging.Success("Webhook restarted");
            return new Ply<GatewayPushTrigger>(webhook);
        }

        /// <summary>
        /// Same single-reference pattern as the enable and disable operations, with RestartBody
        /// doing the API work.
        /// </summary>
        internal static Ply<GatewayPushTrigger> RestartTrigger(GatewayPushTriggerManagementClient managementClient, GatewayReference reference, CancellationToken ct, IInteractionLogger logging)
        {
            Tuple<IWebHookClient, string> clientAndTenant = managementClient.apiClientFactory.BuildWebHookApiClient();
            IWebHookClient client = clientAndTenant.Item1;
            return TplPrimitives.tryWith<GatewayPushTrigger>(
                new RestartBody(managementClient, reference, ct, logging, client),
                new RestartErrorHandler(managementClient, ct, logging));
        }

        internal sealed partial class BrowseFoldersAwaitState : FSharpFunc<Unit, Ply<FoldersListResponse>>
        {
            /// <summary>
            /// Keeps the path and logger beside the folder-list awaiter. The client, token and
            /// config are not kept, so nothing after this await can issue another API call through
            /// this object.
            /// </summary>
            public string path;
            public IInteractionLogger logging;
            /// <summary>
            /// Awaiter for the folder listing. TaskAwaiter.GetResult blocks until the task ends and
            /// rethrows its exception, so its result is read once it reports completion.
            /// </summary>
            public TaskAwaiter<ListResponseDto<WebHookApi.WebHookFolderDto>> folderListAwaiter;

            internal BrowseFoldersAwaitState(string path, IInteractionLogger logging, TaskAwaiter<ListResponseDto<WebHookApi.WebHookFolderDto>> folderListAwaiter)
            {
                this.path = path;
                this.logging = logging;
                this.folderListAwaiter = folderListAwaiter;
            }
        }

        internal sealed partial class BrowseFoldersBody : FSharpFunc<Unit, Ply<FoldersListResponse>>
        {
            /// <summary>
            /// Captures every input needed to issue the folder-list request. A partition of None is
            /// carried as is rather than being replaced by a default.
            /// </summary>
            public string path;
            public FSharpOption<string> partition;
            public CancellationToken ct;
            public GatewayPushConfiguration config;
            public IInteractionLogger logging;
            /// <summary>
            /// The client built by BrowseFolders for this call only.
            /// </summary>
            public IWebHookClient client;

            internal BrowseFoldersBody(string path, FSharpOption<string> partition, CancellationToken ct, GatewayPushConfiguration config, IInteractionLogger logging, IWebHookClient client)
            {
                this.path = path;
                this.partition = partition;
                this.ct = ct;
                this.config = config;
                this.logging = logging;
                this.client = client;
            }
        }

        internal sealed partial class BrowseFoldersErrorHandler : FSharpFunc<Exception, Ply<FoldersListResponse>>
        {
            /// <summary>
            /// The browsing client is held only to reach TranslateApiSyncError. The token is passed
            /// along to that translation.
            /// </summary>
            public GatewayPushTriggerBrowsingClient browsingClient;
            public CancellationToken ct;
            public IInteractionLogger logging;

            /// <summary>
            /// Never returns a value: it logs the raw exception, then throws the translated one.
            /// Every failure of the body therefore reaches the caller as whatever
            /// TranslateApiSyncError produces.
            /// </summary>
            public override Ply<FoldersListResponse> Invoke(Exception ex)
            {
                logging.Fail(ex);
                throw browsingClient.TranslateApiSyncError(ex, ct);
            }
        }

        internal sealed partial class BrowseFoldersWrapper : FSharpFunc<Unit, Ply<FoldersListResponse>>
        {
            public GatewayPushTriggerBrowsingClient browsingClient;
            public GatewayPushConfiguration config;
            public FSharpOption<string> partition;
            public string path;
            public CancellationToken ct;
            /// <summary>
            /// The logger opened by BrowseFoldersWorkflow. The same instance sits in
            /// BrowseFoldersDisposer, so the work and its cleanup share one logging scope.
            /// </summary>
            public IInteractionLogger disposable;

            /// <summary>
            /// Runs inside tryFinally and delegates to BrowseFolders, which adds the tryWith error
            /// translation. The order is therefore: translate errors first, then run the finally
            /// step.
            /// </summary>
            public override Ply<FoldersListResponse> Invoke(Unit unit)
            {
                return BrowseFolders(browsingClient, path, partition, ct, config, disposable);
            }
        }

        internal sealed partial class BrowseFoldersDisposer : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Holds the same logger the wrapper uses, so the cleanup step acts on the scope that
            /// BrowseFoldersWorkflow opened.
            /// </summary>
            public IInteractionLogger disposable;

            internal BrowseFoldersDisposer(IInteractionLogger disposable)
            {
                this.disposable = disposable;
            }
        }

        internal sealed partial class BrowseFoldersWorkflow : FSharpFunc<Unit, Ply<FoldersListResponse>>
        {
            public GatewayPushTriggerBrowsingClient browsingClient;
            public GatewayPushConfiguration config;
            public FSharpOption<string> partition;
            public string path;
            public CancellationToken ct;

            public override Ply<FoldersListResponse> Invoke(Unit unit)
            {
                // StartLogging runs before tryFinally is entered, so if it throws there is no
                // logger and no cleanup runs. Everything after it is covered by the finally step.
                IInteractionLogger logging = browsingClient.StartLogging($"GatewayAPI: browse folder for webhook {config.gatewayReference.webhookId}");
                return TplPrimitives.tryFinally<FoldersListResponse>(
                    new BrowseFoldersWrapper(browsingClient, config, partition, path, ct, logging),
                    new BrowseFoldersDisposer(logging));
            }
        }

        /// <summary>
        /// Converts one validation error DTO into the sync validation error model. A single shared
        /// instance is exposed through Instance.
        /// </summary>
        internal sealed class FoldersValidationErrorMapper : FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase>
        {
            internal static readonly FoldersValidationErrorMapper Instance = new FoldersValidationErrorMapper();

            internal FoldersValidationErrorMapper()
            {
            }

            public override GatewaySyncValidationErrorBase Invoke(ValidationErrorDto dto)
            {
                // Only null is rejected; an empty Field string passes through. The thrown
                // ArgumentException names "dto" as the parameter.
                if (dto.Field == null)
                {
                    throw new ArgumentException("mapValidationError: Field is empty string", "dto");
                }
                // ErrorsMessages is copied into a new array, so later changes to the DTO's
                // collection do not reach the created error.
                return new GatewaySyncValidationError(dto.Field, dto.ErrorsMessages.ToArray());
            }
        }

        internal sealed partial class PartitionsAwaitState : FSharpFunc<Unit, Ply<PartitionsListResponse>>
        {
            /// <summary>
            /// Only the logger survives beside the partition-list awaiter. Client, token and config
            /// are not kept past this await.
            /// </summary>
            public IInteractionLogger logging;
            public TaskAwaiter<ListResponseDto<WebHookApi.WebHookPartitionDto>> partitionListAwaiter;

            internal PartitionsAwaitState(IInteractionLogger logging, TaskAwaiter<ListResponseDto<WebHookApi.WebHookPartitionDto>> partitionListAwaiter)
            {
                this.logging = logging;
                this.partitionListAwaiter = partitionListAwaiter;
            }
        }

        internal sealed partial class PartitionsBody : FSharpFunc<Unit, Ply<PartitionsListResponse>>
        {
            /// <summary>
            /// The inputs for the partition-list request: no path or partition, just the token,
            /// configuration, logger and client.
            /// </summary>
            public CancellationToken ct;
            public GatewayPushConfiguration config;
            public IInteractionLogger logging;
            public IWebHookClient client;

            internal PartitionsBody(CancellationToken ct, GatewayPushConfiguration config, IInteractionLogger logging, IWebHookClient client)
            {
                this.ct = ct;
                this.config = config;
                this.logging = logging;
                this.client = client;
            }
        }

        internal sealed partial class PartitionsErrorHandler : FSharpFunc<Exception, Ply<PartitionsListResponse>>
        {
            /// <summary>
            /// Same role as the folder handler: the browsing client supplies TranslateApiSyncError.
            /// </summary>
            public GatewayPushTriggerBrowsingClient browsingClient;
            public CancellationToken ct;
            public IInteractionLogger logging;

            /// <summary>
            /// Logs the raw exception, then always throws the translated one, so ListPartitions
            /// never completes with a fallback list.
            /// </summary>
            public override Ply<PartitionsListResponse> Invoke(Exception ex)
            {
                logging.Fail(ex);
                throw browsingClient.TranslateApiSyncError(ex, ct);
            }
        }

        internal sealed partial class PartitionsWrapper : FSharpFunc<Unit, Ply<PartitionsListResponse>>
        {
            public GatewayPushTriggerBrowsingClient browsingClient;
            public GatewayPushConfiguration config;
            public CancellationToken ct;
            /// <summary>
            /// The logger opened by PartitionsWorkflow, shared with PartitionsDisposer.
            /// </summary>
            public IInteractionLogger disposable;

            public override Ply<PartitionsListResponse> Invoke(Unit unit)
            {
                // Delegates to ListPartitions, so error translation runs inside the tryFinally
                // cleanup.
                return ListPartitions(browsingClient, ct, config, disposable);
            }
        }

        internal sealed partial class PartitionsDisposer : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Same logger instance the wrapper and ListPartitions write to.
            /// </summary>
            public IInteractionLogger disposable;

            internal PartitionsDisposer(IInteractionLogger disposable)
            {
                this.disposable = disposable;
            }
        }

        internal sealed partial class PartitionsWorkflow : FSharpFunc<Unit, Ply<PartitionsListResponse>>
        {
            public GatewayPushTriggerBrowsingClient browsingClient;
            public GatewayPushConfiguration config;
            public CancellationToken ct;

            public override Ply<PartitionsListResponse> Invoke(Unit unit)
            {
                // The log title includes config.gatewayReference.webhookId, so config must carry a
                // gateway reference before this runs.
                IInteractionLogger logging = browsingClient.StartLogging($"GatewayAPI: list partitions for webhook {config.gatewayReference.webhookId}");
                return TplPrimitives.tryFinally<PartitionsListResponse>(
                    new PartitionsWrapper(browsingClient, config, ct, logging),
                    new PartitionsDisposer(logging));
            }
        }

        /// <summary>
        /// Same rules as FoldersValidationErrorMapper: a null Field throws; otherwise the field
        /// name and a copied array of messages form the error.
        /// </summary>
        internal sealed class PartitionsValidationErrorMapper : FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase>
        {
            internal static readonly PartitionsValidationErrorMapper Instance = new PartitionsValidationErrorMapper();

            internal PartitionsValidationErrorMapper()
            {
            }

            public override GatewaySyncValidationErrorBase Invoke(ValidationErrorDto dto)
            {
                // Empty strings are not caught here, only null.
                if (dto.Field == null)
                {
                    throw new ArgumentException("mapValidationError: Field is empty string", "dto");
                }
                return new GatewaySyncValidationError(dto.Field, dto.ErrorsMessages.ToArray());
            }
        }

        internal sealed partial class AuthorizationUrlAwaitState : FSharpFunc<Unit, Ply<AuthorizationInitializationResponse>>
        {
            /// <summary>
            /// Keeps only the logger beside the awaiter, which is exactly what
            /// HandleAuthorizationUrl needs together with the response DTO.
            /// </summary>
            public IInteractionLogger logging;
            public TaskAwaiter<WebHookApi.AuthorizationUrlResponse> authorizationUrlAwaiter;

            internal AuthorizationUrlAwaitState(IInteractionLogger logging, TaskAwaiter<WebHookApi.AuthorizationUrlResponse> authorizationUrlAwaiter)
            {
                this.logging = logging;
                this.authorizationUrlAwaiter = authorizationUrlAwaiter;
            }
        }

        internal sealed partial class AuthorizationResponseAwaitState : FSharpFunc<Unit, Ply<AuthorizationInitializationResponse>>
        {
            /// <summary>
            /// Holds an awaiter for a webhook response together with the client, config and token,
            /// so further API calls can still be made once that response arrives.
            /// </summary>
            public CancellationToken ct;
            public GatewayPushConfiguration config;
            public IInteractionLogger logging;
            public IWebHookClient client;
            public TaskAwaiter<WebHookResponseDto> responseAwaiter;

            internal AuthorizationResponseAwaitState(CancellationToken ct, GatewayPushConfiguration config, IInteractionLogger logging, IWebHookClient client, TaskAwaiter<WebHookResponseDto> responseAwaiter)
            {
                this.ct = ct;
                this.config = config;
                this.logging = logging;
                this.client = client;
                this.responseAwaiter = responseAwaiter;
            }
        }

        internal sealed partial class AuthorizationInitAwaitState : FSharpFunc<Unit, Ply<AuthorizationInitializationResponse>>
        {
            /// <summary>
            /// Uses the non-generic TaskAwaiter, so the awaited step yields no value. The server
            /// job, client, config and token are kept for the work that follows it.
            /// </summary>
            public ServerJob serverJob;
            public CancellationToken ct;
            public GatewayPushConfiguration config;
            public IInteractionLogger logging;
            public IWebHookClient client;
            public TaskAwaiter initAwaiter;

            internal AuthorizationInitAwaitState(ServerJob serverJob, CancellationToken ct, GatewayPushConfiguration config, IInteractionLogger logging, IWebHookClient client, TaskAwaiter initAwaiter)
            {
                this.serverJob = serverJob;
                this.ct = ct;
                this.config = config;
                this.logging = logging;
                this.client = client;
                this.initAwaiter = initAwaiter;
            }
        }

        internal sealed partial class AuthorizationErrorHandler : FSharpFunc<Exception, Ply<AuthorizationInitializationResponse>>
        {
            /// <summary>
            /// The authorization client supplies TranslateApiSyncError, like the browsing client
            /// does in the browsing handlers.
            /// </summary>
            public GatewayPushTriggerAuthorizationClient authorizationClient;
            public CancellationToken ct;
            public IInteractionLogger logging;

            public override Ply<AuthorizationInitializationResponse> Invoke(Exception ex)
            {
                // A GatewayPushAuthorizationException is rethrown unchanged and without
                // logging.Fail, so it reaches the caller with its own type. Every other exception
                // is logged and translated, as in the other handlers.
                if (ex is GatewayPushAuthorizationException authorizationException)
                {
                    throw authorizationException;
                }
                logging.Fail(ex);
                throw authorizationClient.TranslateApiSyncError(ex, ct);
            }
        }

        internal sealed partial class AuthorizationWrapper : FSharpFunc<Unit, Ply<AuthorizationInitializationResponse>>
        {
            public GatewayPushTriggerAuthorizationClient authorizationClient;
            public GatewayPushConfiguration config;
            public GatewayPushAuthorizationInitParams initParams;
            public ServerJob serverJob;
            public CancellationToken ct;
            /// <summary>
            /// The logger opened by AuthorizationWorkflow and shared with AuthorizationDisposer.
            /// </summary>
            public IInteractionLogger disposable;

            public override Ply<AuthorizationInitializationResponse> Invoke(Unit unit)
            {
                // Delegates to InitializeAuthorization, which adds the tryWith handling inside the
                // cleanup scope.
                return InitializeAuthorization(authorizationClient, serverJob, initParams, ct, config, disposable);
            }
        }

        internal sealed partial class AuthorizationDisposer : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Same logger instance the authorization wrapper uses.
            /// </summary>
            public IInteractionLogger disposable;

            internal AuthorizationDisposer(IInteractionLogger disposable)
            {
                this.disposable = disposable;
            }
        }

        internal sealed partial class AuthorizationWorkflow : FSharpFunc<Unit, Ply<AuthorizationInitializationResponse>>
        {
            public GatewayPushTriggerAuthorizationClient authorizationClient;
            public GatewayPushConfiguration config;
            public GatewayPushAuthorizationInitParams initParams;
            public ServerJob serverJob;
            public CancellationToken ct;

            public override Ply<AuthorizationInitializationResponse> Invoke(Unit unit)
            {
                // The log title reads the webhook id from config.gatewayReference. StartLogging is
                // called before tryFinally, so a failure here skips cleanup.
                IInteractionLogger logging = authorizationClient.StartLogging($"GatewayAPI: initialize authorization for webhook {config.gatewayReference.webhookId}");
                return TplPrimitives.tryFinally<AuthorizationInitializationResponse>(
                    new AuthorizationWrapper(authorizationClient, config, initParams, serverJob, ct, logging),
                    new AuthorizationDisposer(logging));
            }
        }

        /// <summary>
        /// Third copy of the validation mapping rules: a null Field throws ArgumentException, and
        /// messages are copied to an array.
        /// </summary>
        internal sealed class AuthorizationValidationErrorMapper : FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase>
        {
            internal static readonly AuthorizationValidationErrorMapper Instance = new AuthorizationValidationErrorMapper();

            internal AuthorizationValidationErrorMapper()
            {
            }

            public override GatewaySyncValidationErrorBase Invoke(ValidationErrorDto dto)
            {
                if (dto.Field == null)
                {
                    throw new ArgumentException("mapValidationError: Field is empty string", "dto");
                }
                return new GatewaySyncValidationError(dto.Field, dto.ErrorsMessages.ToArray());
            }
        }

        internal sealed partial class TriggersByIdsErrorHandler : FSharpFunc<Exception, Ply<GatewayPushTrigger[]>>
        {
            /// <summary>
            /// Translation goes through the management client, as in all the trigger-management
            /// handlers below.
            /// </summary>
            public GatewayPushTriggerManagementClient managementClient;
            public CancellationToken ct;
            public IInteractionLogger logging;

            /// <summary>
            /// Logs, then always throws the translated exception, so a failed batch lookup never
            /// returns a partial array.
            /// </summary>
            public override Ply<GatewayPushTrigger[]> Invoke(Exception ex)
            {
                logging.Fail(ex);
                throw managementClient.TranslateApiSyncError(ex, ct);
            }
        }

        internal sealed partial class TriggersByIdsWrapper : FSharpFunc<Unit, Ply<GatewayPushTrigger[]>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public GatewayReference[] gatewayReferences;
            public CancellationToken ct;
            /// <summary>
            /// The logger opened by TriggersByIdsWorkflow, shared with its disposer.
            /// </summary>
            public IInteractionLogger disposable;

            public override Ply<GatewayPushTrigger[]> Invoke(Unit unit)
            {
                // Delegates to GetTriggersByIds inside the tryFinally scope.
                return GetTriggersByIds(managementClient, gatewayReferences, ct, disposable);
            }
        }

        internal sealed partial class TriggersByIdsDisposer : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Holds the logger for the tryFinally cleanup step.
            /// </summary>
            public IInteractionLogger disposable;

            internal TriggersByIdsDisposer(IInteractionLogger disposable)
            {
                this.disposable = disposable;
            }
        }

        internal sealed partial class TriggersByIdsWorkflow : FSharpFunc<Unit, Ply<GatewayPushTrigger[]>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public GatewayReference[] gatewayReferences;
            public CancellationToken ct;

            public override Ply<GatewayPushTrigger[]> Invoke(Unit unit)
            {
                // An empty array returns an empty result at once, with no StartLogging, client or
                // API call. A null array does not take this path: its count is reported as 0 and
                // the wrapper still runs with null.
                if (gatewayReferences != null && gatewayReferences.Length == 0)
                {
                    return new Ply<GatewayPushTrigger[]>(Array.Empty<GatewayPushTrigger>());
                }
                // Only the count goes into the log title; for example, three references give
                // "count: 3".
                int count = gatewayReferences == null ? 0 : gatewayReferences.Length;
                IInteractionLogger logging = managementClient.StartLogging($"GatewayAPI: get triggers by IDs - count: {count}");
                return TplPrimitives.tryFinally<GatewayPushTrigger[]>(
                    new TriggersByIdsWrapper(managementClient, gatewayReferences, ct, logging),
                    new TriggersByIdsDisposer(logging));
            }
        }

        /// <summary>
        /// A one-element sequence whose only item is reference.webhookId. stepIndex drives it: 0
        /// means not started, 1 means the id has been produced, and 2 means finished.
        /// </summary>
        internal sealed class TriggerIdSequence : GeneratedSequenceBase<string>
        {
            public GatewayReference reference;
            public int stepIndex;
            public string current;

            public TriggerIdSequence(GatewayReference reference, int stepIndex, string current)
            {
                this.reference = reference;
                this.stepIndex = stepIndex;
                this.current = current;
            }

            /// <summary>
            /// Returns 1 when an item was produced and 0 at the end, and never assigns next. Trace:
            /// the first call moves from 0 to 1 and sets current to the id; the second call moves
            /// to 2, clears current and returns 0. A third call also lands in state 2 and returns
            /// 0.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<string> next)
            {
                if (stepIndex == 0)
                {
                    stepIndex = 1;
                    current = reference.webhookId;
                    return 1;
                }
                stepIndex = 2;
                current = null;
                return 0;
            }

            /// <summary>
            /// Closing jumps straight to the finished state, so no id is produced after Close even
            /// if enumeration had not started.
            /// </summary>
            public override void Close()
            {
                stepIndex = 2;
            }

            /// <summary>
            /// Reports that no close work is needed, since the sequence holds nothing but the
            /// reference and its two state fields.
            /// </summary>
            public override bool CheckClose => false;

            /// <summary>
            /// Returns null before the first step and after the end; it returns the webhook id only
            /// while stepIndex is 1.
            /// </summary>
            public override string LastGenerated => current;

            /// <summary>
            /// Each enumeration gets a new instance starting at state 0, so enumerating twice
            /// yields the id twice and never shares progress with another enumerator.
            /// </summary>
            public override IEnumerator<string> GetFreshEnumerator()
            {
                return new TriggerIdSequence(reference, 0, null);
            }
        }

        internal sealed partial class SingleTriggerErrorHandler : FSharpFunc<Exception, Ply<FSharpOption<GatewayPushTrigger>>>
        {
            /// <summary>
            /// Same translate-and-throw role for the single-trigger lookup.
            /// </summary>
            public GatewayPushTriggerManagementClient managementClient;
            public CancellationToken ct;
            public IInteractionLogger logging;

            /// <summary>
            /// A not-found result never reaches this handler through MapFoundTrigger, which returns
            /// None. Only thrown exceptions are logged and translated here.
            /// </summary>
            public override Ply<FSharpOption<GatewayPushTrigger>> Invoke(Exception ex)
            {
                logging.Fail(ex);
                throw managementClient.TranslateApiSyncError(ex, ct);
            }
        }

        internal sealed partial class SingleTriggerWrapper : FSharpFunc<Unit, Ply<FSharpOption<GatewayPushTrigger>>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public GatewayReference reference;
            public CancellationToken ct;
            /// <summary>
            /// The logger opened by SingleTriggerWorkflow, shared with SingleTriggerDisposer.
            /// </summary>
            public IInteractionLogger disposable;

            public override Ply<FSharpOption<GatewayPushTrigger>> Invoke(Unit unit)
            {
                // Delegates to GetSingleTrigger inside the tryFinally scope.
                return GetSingleTrigger(managementClient, reference, ct, disposable);
            }
        }

        internal sealed partial class SingleTriggerDisposer : FSharpFunc<Unit, Unit>
        {
            public IInteractionLogger disposable;

            internal SingleTriggerDisposer(IInteractionLogger disposable)
            {
                // Holds the logger for the cleanup step.
                this.disposable = disposable;
            }
        }

        internal sealed partial class SingleTriggerWorkflow : FSharpFunc<Unit, Ply<FSharpOption<GatewayPushTrigger>>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public GatewayReference reference;
            public CancellationToken ct;

            public override Ply<FSharpOption<GatewayPushTrigger>> Invoke(Unit unit)
            {
                // Names the webhook id in the log title before any API call, so the log shows
                // which trigger was requested even if the lookup fails.
                IInteractionLogger logging = managementClient.StartLogging($"GatewayAPI: get single trigger {reference.webhookId}");
                return TplPrimitives.tryFinally<FSharpOption<GatewayPushTrigger>>(
                    new SingleTriggerWrapper(managementClient, reference, ct, logging),
                    new SingleTriggerDisposer(logging));
            }
        }

        internal sealed partial class CreateTriggerErrorHandler : FSharpFunc<Exception, Ply<CreateGatewayPushTriggerResult>>
        {
            /// <summary>
            /// Only exceptions thrown inside CreateTriggerBody reach this handler; failures during
            /// DTO preparation in CreateTrigger do not.
            /// </summary>
            public GatewayPushTriggerManagementClient managementClient;
            public CancellationToken ct;
            public IInteractionLogger logging;

            public override Ply<CreateGatewayPushTriggerResult> Invoke(Exception ex)
            {
                logging.Fail(ex);
                throw managementClient.TranslateApiSyncError(ex, ct);
            }
        }

        internal sealed partial class CreateTriggerWrapper : FSharpFunc<Unit, Ply<CreateGatewayPushTriggerResult>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public CreateGatewayPushTriggerRequest request;
            public CancellationToken ct;
            /// <summary>
            /// The logger opened by CreateTriggerWorkflow and shared with CreateTriggerDisposer.
            /// </summary>
            public IInteractionLogger disposable;

            public override Ply<CreateGatewayPushTriggerResult> Invoke(Unit unit)
            {
                // Delegates to CreateTrigger, so secret generation and naming happen inside the
                // tryFinally scope but outside tryWith.
                return CreateTrigger(managementClient, request, ct, disposable);
            }
        }

        internal sealed partial class CreateTriggerDisposer : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Holds the logger for the cleanup after creation.
            /// </summary>
            public IInteractionLogger disposable;

            internal CreateTriggerDisposer(IInteractionLogger disposable)
            {
                this.disposable = disposable;
            }
        }

        internal sealed partial class CreateTriggerWorkflow : FSharpFunc<Unit, Ply<CreateGatewayPushTriggerResult>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public CreateGatewayPushTriggerRequest request;
            public CancellationToken ct;

            public override Ply<CreateGatewayPushTriggerResult> Invoke(Unit unit)
            {
                // The log title uses request.jobId as is; the webhook name built in CreateTrigger
                // uses the "N" format of the same value.
                IInteractionLogger logging = managementClient.StartLogging($"GatewayAPI: create trigger for job {request.jobId}");
                return TplPrimitives.tryFinally<CreateGatewayPushTriggerResult>(
                    new CreateTriggerWrapper(managementClient, request, ct, logging),
                    new CreateTriggerDisposer(logging));
            }
        }

        internal sealed partial class UpdateTriggerErrorHandler : FSharpFunc<Exception, Ply<UpdateGatewayPushTriggerResult>>
        {
            /// <summary>
            /// Translates failures raised while configuring an existing trigger.
            /// </summary>
            public GatewayPushTriggerManagementClient managementClient;
            public CancellationToken ct;
            public IInteractionLogger logging;

            public override Ply<UpdateGatewayPushTriggerResult> Invoke(Exception ex)
            {
                logging.Fail(ex);
                throw managementClient.TranslateApiSyncError(ex, ct);
            }
        }

        internal sealed partial class UpdateTriggerWrapper : FSharpFunc<Unit, Ply<UpdateGatewayPushTriggerResult>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public UpdateGatewayPushTriggerRequest request;
            public CancellationToken ct;
            /// <summary>
            /// The logger opened by UpdateTriggerWorkflow, shared with UpdateTriggerDisposer.
            /// </summary>
            public IInteractionLogger disposable;

            public override Ply<UpdateGatewayPushTriggerResult> Invoke(Unit unit)
            {
                // Delegates to ConfigureTrigger rather than UpdateTrigger. UpdateTrigger needs a
                // client, reference and webhook DTO that this wrapper does not hold.
                return ConfigureTrigger(managementClient, request, ct, disposable);
            }
        }

        internal sealed partial class UpdateTriggerDisposer : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Holds the logger for the cleanup step of the update workflow.
            /// </summary>
            public IInteractionLogger disposable;

            internal UpdateTriggerDisposer(IInteractionLogger disposable)
            {
                this.disposable = disposable;
            }
        }

        internal sealed partial class UpdateTriggerWorkflow : FSharpFunc<Unit, Ply<UpdateGatewayPushTriggerResult>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public UpdateGatewayPushTriggerRequest request;
            public CancellationToken ct;

            public override Ply<UpdateGatewayPushTriggerResult> Invoke(Unit unit)
            {
                // The log title reads request.gatewayReference.webhookId, so the request must
                // carry its gateway reference.
                IInteractionLogger logging = managementClient.StartLogging($"GatewayAPI: configure trigger {request.gatewayReference.webhookId}");
                return TplPrimitives.tryFinally<UpdateGatewayPushTriggerResult>(
                    new UpdateTriggerWrapper(managementClient, request, ct, logging),
                    new UpdateTriggerDisposer(logging));
            }
        }

        internal sealed partial class DeauthorizeErrorHandler : FSharpFunc<Exception, Ply<GatewayPushTrigger>>
        {
            /// <summary>
            /// Same translate-and-throw handler as the other trigger operations, used for
            /// deauthorization.
            /// </summary>
            public GatewayPushTriggerManagementClient managementClient;
            public CancellationToken ct;
            public IInteractionLogger logging;

            public override Ply<GatewayPushTrigger> Invoke(Exception ex)
            {
                logging.Fail(ex);
                throw managementClient.TranslateApiSyncError(ex, ct);
            }
        }

        internal sealed partial class DeauthorizeWrapper : FSharpFunc<Unit, Ply<GatewayPushTrigger>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public GatewayReference reference;
            public CancellationToken ct;
            /// <summary>
            /// The logger opened by DeauthorizeWorkflow, shared with DeauthorizeDisposer.
            /// </summary>
            public IInteractionLogger disposable;

            public override Ply<GatewayPushTrigger> Invoke(Unit unit)
            {
                // Delegates to DeauthorizeTrigger inside the tryFinally scope.
                return DeauthorizeTrigger(managementClient, reference, ct, disposable);
            }
        }

        internal sealed partial class DeauthorizeDisposer : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Holds the logger for cleanup after deauthorization.
            /// </summary>
            public IInteractionLogger disposable;

            internal DeauthorizeDisposer(IInteractionLogger disposable)
            {
                this.disposable = disposable;
            }
        }

        internal sealed partial class DeauthorizeWorkflow : FSharpFunc<Unit, Ply<GatewayPushTrigger>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public GatewayReference reference;
            public CancellationToken ct;

            public override Ply<GatewayPushTrigger> Invoke(Unit unit)
            {
                // Opens a logging scope named after the webhook id before running the guarded
                // work.
                IInteractionLogger logging = managementClient.StartLogging($"GatewayAPI: deauthorize webhook {reference.webhookId}");
                return TplPrimitives.tryFinally<GatewayPushTrigger>(
                    new DeauthorizeWrapper(managementClient, reference, ct, logging),
                    new DeauthorizeDisposer(logging));
            }
        }

        internal sealed partial class EnableErrorHandler : FSharpFunc<Exception, Ply<GatewayPushTrigger>>
        {
            /// <summary>
            /// Same translate-and-throw handler, used for enabling.
            /// </summary>
            public GatewayPushTriggerManagementClient managementClient;
            public CancellationToken ct;
            public IInteractionLogger logging;

            public override Ply<GatewayPushTrigger> Invoke(Exception ex)
            {
                logging.Fail(ex);
                throw managementClient.TranslateApiSyncError(ex, ct);
            }
        }

        internal sealed partial class EnableWrapper : FSharpFunc<Unit, Ply<GatewayPushTrigger>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public GatewayReference reference;
            public CancellationToken ct;
            /// <summary>
            /// The logger opened by EnableWorkflow, shared with EnableDisposer.
            /// </summary>
            public IInteractionLogger disposable;

            public override Ply<GatewayPushTrigger> Invoke(Unit unit)
            {
                // Delegates to EnableTrigger inside the tryFinally scope.
                return EnableTrigger(managementClient, reference, ct, disposable);
            }
        }

        internal sealed partial class EnableDisposer : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Holds the logger for cleanup after enabling.
            /// </summary>
            public IInteractionLogger disposable;

            internal EnableDisposer(IInteractionLogger disposable)
            {
                this.disposable = disposable;
            }
        }

        internal sealed partial class EnableWorkflow : FSharpFunc<Unit, Ply<GatewayPushTrigger>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public GatewayReference reference;
            public CancellationToken ct;

            public override Ply<GatewayPushTrigger> Invoke(Unit unit)
            {
                // The log scope names the webhook being enabled; the finally step runs whether
                // enabling succeeds or throws.
                IInteractionLogger logging = managementClient.StartLogging($"GatewayAPI: enable webhook {reference.webhookId}");
                return TplPrimitives.tryFinally<GatewayPushTrigger>(
                    new EnableWrapper(managementClient, reference, ct, logging),
                    new EnableDisposer(logging));
            }
        }

        internal sealed partial class DisableErrorHandler : FSharpFunc<Exception, Ply<GatewayPushTrigger>>
        {
            /// <summary>
            /// Same translate-and-throw handler, used for disabling.
            /// </summary>
            public GatewayPushTriggerManagementClient managementClient;
            public CancellationToken ct;
            public IInteractionLogger logging;

            public override Ply<GatewayPushTrigger> Invoke(Exception ex)
            {
                logging.Fail(ex);
                throw managementClient.TranslateApiSyncError(ex, ct);
            }
        }

        internal sealed partial class DisableWrapper : FSharpFunc<Unit, Ply<GatewayPushTrigger>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public GatewayReference reference;
            public CancellationToken ct;
            /// <summary>
            /// The logger opened by DisableWorkflow, shared with DisableDisposer.
            /// </summary>
            public IInteractionLogger disposable;

            public override Ply<GatewayPushTrigger> Invoke(Unit unit)
            {
                // Delegates to DisableTrigger inside the tryFinally scope.
                return DisableTrigger(managementClient, reference, ct, disposable);
            }
        }

        internal sealed partial class DisableDisposer : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Holds the logger for cleanup after disabling.
            /// </summary>
            public IInteractionLogger disposable;

            internal DisableDisposer(IInteractionLogger disposable)
            {
                this.disposable = disposable;
            }
        }

        internal sealed partial class DisableWorkflow : FSharpFunc<Unit, Ply<GatewayPushTrigger>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public GatewayReference reference;
            public CancellationToken ct;

            public override Ply<GatewayPushTrigger> Invoke(Unit unit)
            {
                // Opens a logging scope named after the webhook id; cleanup runs whether the
                // disable call succeeds or throws.
                IInteractionLogger logging = managementClient.StartLogging($"GatewayAPI: disable webhook {reference.webhookId}");
                return TplPrimitives.tryFinally<GatewayPushTrigger>(
                    new DisableWrapper(managementClient, reference, ct, logging),
                    new DisableDisposer(logging));
            }
        }

        internal sealed partial class RestartErrorHandler : FSharpFunc<Exception, Ply<GatewayPushTrigger>>
        {
            /// <summary>
            /// Same translate-and-throw handler, used for restarting.
            /// </summary>
            public GatewayPushTriggerManagementClient managementClient;
            public CancellationToken ct;
            public IInteractionLogger logging;

            public override Ply<GatewayPushTrigger> Invoke(Exception ex)
            {
                logging.Fail(ex);
                throw managementClient.TranslateApiSyncError(ex, ct);
            }
        }

        internal sealed partial class RestartWrapper : FSharpFunc<Unit, Ply<GatewayPushTrigger>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public GatewayReference reference;
            public CancellationToken ct;
            /// <summary>
            /// The logger opened by RestartWorkflow, shared with RestartDisposer.
            /// </summary>
            public IInteractionLogger disposable;

            public override Ply<GatewayPushTrigger> Invoke(Unit unit)
            {
                // Delegates to RestartTrigger inside the tryFinally scope.
                return RestartTrigger(managementClient, reference, ct, disposable);
            }
        }

        internal sealed partial class RestartDisposer : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Holds the logger for cleanup after a restart.
            /// </summary>
            public IInteractionLogger disposable;

            internal RestartDisposer(IInteractionLogger disposable)
            {
                this.disposable = disposable;
            }
        }

        internal sealed partial class RestartWorkflow : FSharpFunc<Unit, Ply<GatewayPushTrigger>>
        {
            public GatewayPushTriggerManagementClient managementClient;
            public GatewayReference reference;
            public CancellationToken ct;

            public override Ply<GatewayPushTrigger> Invoke(Unit unit)
            {
                // Opens a logging scope named after the webhook id. The tryFinally step runs
                // whether the restart succeeds or its translated exception propagates.
                IInteractionLogger logging = managementClient.StartLogging($"GatewayAPI: restart webhook {reference.webhookId}");
                return TplPrimitives.tryFinally<GatewayPushTrigger>(
                    new RestartWrapper(managementClient, reference, ct, logging),
                    new RestartDisposer(logging));
            }
        }
    }
}
