using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.Sdk.Dto;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;
using Newtonsoft.Json.Linq;

namespace Morph.Server.Sdk.Client
{
    /// <summary>The task calls of a space: its task list, one task's mode, a task run and its result (the server command's calls).</summary>
    public partial class MorphServerApiClient
    {
        public Task<SpaceTasksList> SpaceTaskListTasksAsync(ApiSession apiSession, string spaceName, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.GetAsync<JObject>(UrlHelper.JoinUrl("space", spaceName, "tasks"), null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, dto => new SpaceTasksList
                {
                    Items = (dto?.GetValue("Values", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>().Select(ToSpaceTasksListItem).ToArray()
                });
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        public Task<SpaceTask> GetTaskAsync(ApiSession apiSession, string spaceName, Guid taskId, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.GetAsync<JObject>(UrlHelper.JoinUrl("space", spaceName, "tasks", taskId.ToString("D")), null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, dto => new SpaceTask { Id = Value<Guid>(dto, "Id"), Name = Value<string>(dto, "Name"), Enabled = Value<bool>(dto, "Enabled") });
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        /// <summary>A task already in the mode asked for is answered with 409 (MorphApiConflictException).</summary>
        public Task TaskChangeModeAsync(ApiSession apiSession, string spaceName, Guid taskId, TaskChangeModeRequest request, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            var body = new JObject { ["TaskEnabled"] = request?.TaskEnabled };
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.PostAsync<JObject, JObject>(UrlHelper.JoinUrl("space", spaceName, "tasks", taskId.ToString("D"), "changeMode"), body, null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, x => x);
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        public Task<ComputationDetailedItem> StartTaskAsync(ApiSession apiSession, string spaceName, StartTaskRequest request, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            var body = new JObject
            {
                ["TaskId"] = request.TaskId,
                ["TaskParameters"] = new JArray((request.TaskParameters ?? Enumerable.Empty<ParameterNameValue>()).Select(p => new JObject { ["Name"] = p.Name, ["Value"] = p.Value }))
            };
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.PostAsync<JObject, JObject>(UrlHelper.JoinUrl("space", spaceName, "computations", "start", "task"), body, null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, ToComputationDetailedItem);
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        public Task<ComputationDetailedItem> GetComputationDetailsAsync(ApiSession apiSession, string spaceName, string computationId, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.GetAsync<JObject>(UrlHelper.JoinUrl("space", spaceName, "computations", computationId), null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, ToComputationDetailedItem);
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        public Task<WorkflowResultDetails> GetWorkflowResultDetailsAsync(ApiSession apiSession, string spaceName, string resultObtainingToken, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.GetAsync<JObject>(UrlHelper.JoinUrl("space", spaceName, "workflows-result", resultObtainingToken, "details"), null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, dto =>
                {
                    var code = Value<string>(dto, "Result") ?? string.Empty;
                    return new WorkflowResultDetails
                    {
                        Result = code == "Success" ? WorkflowResultCode.Success
                            : code == "Failure" ? WorkflowResultCode.Errors
                            : code.StartsWith("Canceled", StringComparison.Ordinal) ? WorkflowResultCode.Cancelled
                            : WorkflowResultCode.Failed,
                        Errors = (dto?.GetValue("Errors", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>()
                            .Select(x => new WorkflowResultError { Description = Value<string>(x, "Description"), Location = Value<string>(x, "Location") }).ToList()
                    };
                });
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        public Task AcknowledgeWorkflowResultAsync(ApiSession apiSession, string spaceName, string resultObtainingToken, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.PostAsync<NoContentRequest, NoContentResult>(UrlHelper.JoinUrl("space", spaceName, "workflows-result", resultObtainingToken, "ack"), null, null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, x => x);
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        public Task CancelComputationAsync(ApiSession apiSession, string spaceName, string computationId, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.DeleteAsync<NoContentResult>(UrlHelper.JoinUrl("space", spaceName, "computations", computationId), null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, x => x);
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        private static SpaceTasksListItem ToSpaceTasksListItem(JObject dto)
        {
            var link = dto.GetValue("DocumentationLink", StringComparison.OrdinalIgnoreCase) as JObject;
            return new SpaceTasksListItemWithConfiguration
            {
                Id = Value<Guid>(dto, "Id"),
                Name = Value<string>(dto, "Name"),
                Description = Value<string>(dto, "Description"),
                Note = Value<string>(dto, "Note"),
                DocumentationLink = new SpaceTaskLink { Url = Value<string>(link, "Url"), Label = Value<string>(link, "Label") },
                Enabled = Value<bool>(dto, "Enabled"),
                IsDraft = Value<bool>(dto, "IsDraft"),
                PublishedId = Value<Guid?>(dto, "PublishedId"),
                PublishedName = Value<string>(dto, "PublishedName"),
                PublishedBy = Value<Guid?>(dto, "PublishedBy"),
                PublishedAt = Value<DateTime?>(dto, "PublishedAt"),
                IsScheduled = Value<bool>(dto, "IsScheduled"),
                IsSubscribed = Value<bool>(dto, "IsSubscribed"),
                Cleanup = Value<SpaceTaskCleanup>(dto, "Cleanup"),
                MemoryLimited = Value<SpaceTaskMemoryLimit>(dto, "MemoryLimited"),
                AllowedDatasetNames = Value<string[]>(dto, "AllowedDatasetNames") ?? Array.Empty<string>(),
                Tags = Value<SpaceTaskTag[]>(dto, "Tags") ?? Array.Empty<SpaceTaskTag>(),
                Security = dto.GetValue("Security", StringComparison.OrdinalIgnoreCase),
                Directive = Value<string>(dto, "Directive"),
                UserDescription = Value<string>(dto, "UserDescription"),
                PublishedVersion = Value<string>(dto, "PublishedVersion"),
                Inputs = Value<JToken[]>(dto, "Inputs") ?? Array.Empty<JToken>(),
                Outputs = Value<SpaceTaskOutputs>(dto, "Outputs") ?? new SpaceTaskOutputs()
            };
        }

        /// <summary>The server names its states in lower camel case; a finished state carries the token its result is read by.</summary>
        private static ComputationDetailedItem ToComputationDetailedItem(JObject dto)
        {
            var state = dto?.GetValue("State", StringComparison.OrdinalIgnoreCase) as JObject;
            var type = Value<string>(state, "Type");
            var data = state?.GetValue("Data", StringComparison.OrdinalIgnoreCase) as JObject;
            var project = dto?.GetValue("ProjectDetails", StringComparison.OrdinalIgnoreCase) as JObject;
            return new ComputationDetailedItem
            {
                ComputationId = Value<string>(dto, "ComputationId"),
                State = type switch
                {
                    "starting" or "quarantining" or "transferringUploads" or "running" or "stopping" or "retrying" => new ComputationState.Running(),
                    "finished" => new ComputationState.Finished { ResultObtainingToken = Value<string>(data, "ResultObtainingToken") },
                    _ => new ComputationState.Ended { Type = type }
                },
                ProjectDetails = new ComputationProjectDetails { ProjectName = Value<string>(project, "ProjectName"), ProjectPath = Value<string>(project, "ProjectPath") }
            };
        }
    }
}
