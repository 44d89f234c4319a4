using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.Qlik.RestApi.Dto;
using Morph.DataDrivers.RestApi;
using Morph.DataDrivers.RestApi.Exceptions;
using Newtonsoft.Json;

namespace Morph.DataDrivers.Qlik.RestApi
{
    using App = Morph.DataDrivers.Qlik.RestApi.Dto.App;

    /// <summary>
    /// The Qlik Sense Repository Service (QRS) client, as Qlik documents its REST API: every call goes to
    /// {endpoint}qrs/... with the session's cookies (the hub sign-in of QlikAuthorizationBroker) and a cross-site
    /// request key, sent both as the xrfkey query value and as the X-Qlik-Xrfkey header. A call the server refuses
    /// as unauthorized signs in again through <see cref="OnQlikSessionExpiredCallback"/> and is sent once more.
    /// </summary>
    public sealed class QlikApiClient : IQlikApiClient
    {
        private const string XrfKey = "0123456789abcdef";

        private readonly QlikSenseConnectionOptions options;
        private QlikApiSession session;
        private HttpClient httpClient;

        public QlikApiClient(QlikSenseConnectionOptions qlikSenseConnectionOptions, QlikApiSession qlikApiSession)
        {
            options = qlikSenseConnectionOptions ?? throw new ArgumentNullException(nameof(qlikSenseConnectionOptions));
            session = qlikApiSession ?? throw new ArgumentNullException(nameof(qlikApiSession));
            httpClient = CreateHttpClient(session);
        }

        /// <summary>Signs in again when the server no longer takes the session; null: the refusal stands.</summary>
        public Func<CancellationToken, Task<QlikApiSession>> OnQlikSessionExpiredCallback { get; set; }

        public Task<List<QlikTaskDto>> GetTasksAsync(CancellationToken cancellationToken) =>
            GetAsync<List<QlikTaskDto>>("qrs/task/full", null, cancellationToken);

        public Task<List<QlikTaskDto>> GetTasksStartingWithNameAsync(string name, CancellationToken cancellationToken) =>
            GetAsync<List<QlikTaskDto>>("qrs/task/full", "filter=" + Uri.EscapeDataString("name sw '" + (name ?? string.Empty).Replace("'", "''") + "'"), cancellationToken);

        public async Task<QlikTaskDto> GetTaskByIdOrNullAsync(Guid taskId, CancellationToken cancellationToken)
        {
            var tasks = await GetAsync<List<QlikTaskDto>>("qrs/task/full", "filter=" + Uri.EscapeDataString("id eq " + taskId.ToString("D")), cancellationToken);
            return tasks?.FirstOrDefault();
        }

        public Task PingAsync(CancellationToken cancellationToken) =>
            SendAsync(HttpMethod.Get, "qrs/about", null, cancellationToken);

        public Task<TaskSession> StartTaskSynchronouslyAsync(Guid taskId, CancellationToken cancellationToken) =>
            SendAsync<TaskSession>(HttpMethod.Post, "qrs/task/" + taskId.ToString("D") + "/start/synchronous", null, cancellationToken);

        public async Task<ApiResult<TaskExecutionSessionInfo>> GetTaskExecutionSessionInfoAsync(TaskSession taskSession, CancellationToken cancellationToken)
        {
            if (taskSession == null) throw new ArgumentNullException(nameof(taskSession));
            using var response = await SendWithSignInAsync(HttpMethod.Get, "qrs/executionsession/" + taskSession.Value.ToString("D"), null, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            return response.IsSuccessStatusCode
                ? ApiResult<TaskExecutionSessionInfo>.Ok(JsonConvert.DeserializeObject<TaskExecutionSessionInfo>(body), response.StatusCode, FSharpOption<System.Net.Http.Headers.HttpResponseHeaders>.Some(response.Headers))
                : ApiResult<TaskExecutionSessionInfo>.Fail(Failure(response.StatusCode, body), response.StatusCode, FSharpOption<System.Net.Http.Headers.HttpResponseHeaders>.Some(response.Headers));
        }

        /// <summary>The result of the run the session started (filter ExecutionID eq ...); null while the server has none.</summary>
        public async Task<TaskExecutionResult?> GetTaskExecutionResultOrNullAsync(TaskSession taskSession, CancellationToken cancellationToken)
        {
            if (taskSession == null) throw new ArgumentNullException(nameof(taskSession));
            var results = await GetAsync<List<TaskExecutionResult>>("qrs/executionresult/full", "filter=" + Uri.EscapeDataString("ExecutionID eq " + taskSession.Value.ToString("D")), cancellationToken);
            return results?.FirstOrDefault();
        }

        public async Task<string?> StopTaskAsync(Guid taskId, CancellationToken cancellationToken)
        {
            using var response = await SendWithSignInAsync(HttpMethod.Post, "qrs/task/" + taskId.ToString("D") + "/stop", null, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            if (!response.IsSuccessStatusCode) throw Failure(response.StatusCode, body);
            return string.IsNullOrEmpty(body) ? null : body;
        }

        public Task<TaskLogReference> GetTaskResultScriptFileReferenceAsync(Guid taskId, Guid scriprtLogId, CancellationToken cancellationToken) =>
            GetAsync<TaskLogReference>("qrs/reloadtask/" + taskId.ToString("D") + "/scriptlog", "fileReferenceId=" + scriprtLogId.ToString("D"), cancellationToken);

        public async Task<System.IO.Stream> GetLogFileContentAsync(TaskLogReference logReference, CancellationToken cancellationToken)
        {
            if (logReference == null) throw new ArgumentNullException(nameof(logReference));
            var response = await SendWithSignInAsync(HttpMethod.Get, "qrs/download/reloadtask/" + logReference.Value.ToString("D") + "/scriptlog.txt", null, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                using (response) throw Failure(response.StatusCode, await response.Content.ReadAsStringAsync(cancellationToken));
            }
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        public Task<List<Dto.Stream>> GetStreams(CancellationToken cancellationToken) =>
            GetAsync<List<Dto.Stream>>("qrs/stream", null, cancellationToken);

        public async Task<AppFull?> GetAppFullOrDefaultAsync(Guid appId, CancellationToken cancellationToken)
        {
            var apps = await GetAsync<List<AppFull>>("qrs/app/full", "filter=" + Uri.EscapeDataString("id eq " + appId.ToString("D")), cancellationToken);
            return apps?.FirstOrDefault();
        }

        public Task ReloadApp(Guid appId, CancellationToken cancellationToken) =>
            SendAsync(HttpMethod.Post, "qrs/app/" + appId.ToString("D") + "/reload", null, cancellationToken);

        public Task<List<AppFull>> GetAppsFullAsync(CancellationToken cancellationToken) =>
            GetAsync<List<AppFull>>("qrs/app/full", null, cancellationToken);

        public Task<List<App>> GetAppsShortAsync(CancellationToken cancellationToken) =>
            GetAsync<List<App>>("qrs/app", null, cancellationToken);

        public Task<List<App>> FilterAppShortAsync(Guid? streamId, CancellationToken cancellationToken) =>
            GetAsync<List<App>>("qrs/app", "filter=" + Uri.EscapeDataString(streamId.HasValue ? "stream.id eq " + streamId.Value.ToString("D") : "stream eq null"), cancellationToken);

        public void Dispose()
        {
            httpClient?.Dispose();
            httpClient = null;
        }

        private Task<T> GetAsync<T>(string path, string query, CancellationToken cancellationToken) =>
            SendAsync<T>(HttpMethod.Get, path, query, cancellationToken);

        private async Task<T> SendAsync<T>(HttpMethod method, string path, string query, CancellationToken cancellationToken)
        {
            using var response = await SendWithSignInAsync(method, path, query, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            if (!response.IsSuccessStatusCode) throw Failure(response.StatusCode, body);
            return JsonConvert.DeserializeObject<T>(body);
        }

        private async Task SendAsync(HttpMethod method, string path, string query, CancellationToken cancellationToken)
        {
            using var response = await SendWithSignInAsync(method, path, query, cancellationToken);
            if (!response.IsSuccessStatusCode) throw Failure(response.StatusCode, await response.Content.ReadAsStringAsync(cancellationToken));
        }

        private async Task<HttpResponseMessage> SendWithSignInAsync(HttpMethod method, string path, string query, CancellationToken cancellationToken)
        {
            if (httpClient == null) throw new ObjectDisposedException(nameof(QlikApiClient));
            var response = await httpClient.SendAsync(Request(method, path, query), cancellationToken);
            if ((response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden) && OnQlikSessionExpiredCallback != null)
            {
                response.Dispose();
                session = await OnQlikSessionExpiredCallback(cancellationToken);
                httpClient.Dispose();
                httpClient = CreateHttpClient(session);
                response = await httpClient.SendAsync(Request(method, path, query), cancellationToken);
            }
            return response;
        }

        private static HttpRequestMessage Request(HttpMethod method, string path, string query)
        {
            var request = new HttpRequestMessage(method, path + "?xrfkey=" + XrfKey + (string.IsNullOrEmpty(query) ? string.Empty : "&" + query));
            request.Headers.Add("X-Qlik-Xrfkey", XrfKey);
            if (method == HttpMethod.Post)
            {
                request.Content = new StringContent(string.Empty, System.Text.Encoding.UTF8, "application/json");
            }
            return request;
        }

        private static Exception Failure(HttpStatusCode statusCode, string body) =>
            statusCode == HttpStatusCode.Unauthorized || statusCode == HttpStatusCode.Forbidden
                ? new UnauthorizedApiException("The Qlik Sense server refused the request (" + (int)statusCode + "): " + body)
                : new ApiClientException("The Qlik Sense server answered " + (int)statusCode + " " + statusCode + ": " + body);

        private HttpClient CreateHttpClient(QlikApiSession apiSession)
        {
            var handler = new HttpClientHandler { CookieContainer = apiSession.GetCookies() ?? new CookieContainer(), UseCookies = true };
            var client = new HttpClient(new RetryHandler(handler, options.RetriesCount), true) { BaseAddress = options.ServerEndpoint, Timeout = options.Timeout };
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            return client;
        }
    }
}
