// Stand-in for the gateway clients of the maker's webhook client library (Morph.WebHook.Client): the clients of its
// cloud webhook gateway, a server elsewhere that cannot be had here. Each client is made as the server's client
// factory makes it (connection, credentials, HTTP client); every call that would reach the gateway fails with
// WebHookGatewayNotConfiguredException. The signed message base and the workspace client of the library stand in
// 018_MorphWebHookClient.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.WebTask;
using Morph.WebHook.Client.Encryption;

namespace Morph.WebHook.Client
{
    /// <summary>A call that would reach the webhook gateway, which this installation has none of.</summary>
    public sealed class WebHookGatewayNotConfiguredException : InvalidOperationException
    {
        public WebHookGatewayNotConfiguredException() : base("No webhook gateway configured: the gateway clients are not available here")
        {
        }
    }

    /// <summary>The gateway's webhook endpoints.</summary>
    public interface IWebHookClient
    {
    }

    /// <summary>The messages the gateway keeps for the webhook endpoints of the client.</summary>
    public interface IMessageClient
    {
        Task<HasMessagesResponse> HasMessagesAsync(string webHookId, CancellationToken cancellationToken);

        /// <summary>The webhook endpoints of the client with their counts of messages not processed yet.</summary>
        Task<ListResponseDto<WebHookResponseDto>> GetWebHooksAsync(CancellationToken cancellationToken);

        Task<MessagesResponse> GetMessagesAsync(string webHookId, string webHookSecretKey, int limit, bool peekOnly, CancellationToken cancellationToken);

        Task<MarkResponse> MarkMessagesAsync(string webHookId, string webHookSecretKey, MarkMessageRequest request, CancellationToken cancellationToken);
    }

    /// <summary>The payload of a gateway message, opened with the key pair its public key hash names.</summary>
    public static class SerializationExtensions
    {
        public static T DecryptPayload<T>(this IMessageClient client, MessageDto message) => throw new WebHookGatewayNotConfiguredException();
    }

    /// <summary>The gateway's web spaces.</summary>
    public interface IWebSpaceClient
    {
        Task<WebSpaceDto> Create(WebSpaceDto webSpace, CancellationToken cancellationToken);

        Task<WebSpaceDto> Update(string webSpaceId, WebSpaceDto webSpace, CancellationToken cancellationToken);

        /// <summary>The public URL a web space of the slug would have.</summary>
        Task<string> PreviewPublicUrl(string slug, CancellationToken cancellationToken);

        Task<WebSpaceDto> GetById(string webSpaceId, CancellationToken cancellationToken);

        Task<WebSpaceDto> UploadLogo(string webSpaceId, Stream logo, CancellationToken cancellationToken);

        Task<WebSpaceDto> RemoveLogo(string webSpaceId, CancellationToken cancellationToken);
    }

    /// <summary>The web tasks of a tenant on the gateway.</summary>
    public interface IWebTaskClient
    {
        /// <summary>The web tasks of a web space.</summary>
        Task<WebTaskDto[]> GetAll(string webSpaceId, CancellationToken cancellationToken);
    }

    /// <summary>The web users of a tenant's web spaces on the gateway.</summary>
    public interface IWebSpaceUserClient
    {
    }

    /// <summary>
    /// The executions of web tasks on the gateway: an execution, its parameters form (sent encrypted with the
    /// execution's payload key) and the files a web user uploaded with it.
    /// </summary>
    public interface IWebTaskExecutionClient
    {
        Task<WebTaskExecutionDto> GetById(string webSpaceId, string webTaskId, string executionId, CancellationToken cancellationToken);

        ParametersFormDto DecryptForm(string webSpaceId, string webTaskId, string executionId, string publicKeyHash, byte[] encryptedParameters,
            byte[] payloadEncryptionKey);

        Task ValidationFailed(string webSpaceId, string webTaskId, string executionId, string publicKeyHash, byte[] payloadEncryptionKey,
            ParametersFormDto form, CancellationToken cancellationToken);

        Task<DecryptedStreamResponse> DownloadAndDecryptFile(string webSpaceId, string webTaskId, string executionId, string publicKeyHash,
            byte[] payloadEncryptionKey, UploadedFile file, CancellationToken cancellationToken);
        Task<WebTaskExecutionDto> Start(string webSpaceId, string webTaskId, string executionId, CancellationToken cancellationToken);

        Task<string> Complete(string webSpaceId, string webTaskId, string executionId, WebTaskResultDto result, CancellationToken cancellationToken);

        Task<string> Fail(string webSpaceId, string webTaskId, string executionId, WebTaskFailureDto failure, CancellationToken cancellationToken);

        Task<string> SetStatusText(string webSpaceId, string webTaskId, string executionId, string statusText, CancellationToken cancellationToken);

        Task<string> Cancel(string webSpaceId, string webTaskId, string executionId, CancellationToken cancellationToken);

        Task<WebTaskExecutionDto[]> GetAll(string webSpaceId, CancellationToken cancellationToken);

        Task<WebTaskExecutionDto[]> GetAllActive(string webSpaceId, CancellationToken cancellationToken);

        /// <summary>Fails the executions of the web space still in progress.</summary>
        Task<WebTaskExecutionsFailResponse> FailAllInProgress(string webSpaceId, CancellationToken cancellationToken);
    }

    /// <summary>The gateway's record of the client (tenant) itself.</summary>
    public interface IClientClient
    {
    }

    /// <summary>The base of the stand-in clients: made with what the server's factory hands in, reaching nothing.</summary>
    public abstract class GatewayClientStandIn
    {
        protected GatewayClientStandIn(ConnectionConfiguration connectionConfiguration, ClientCredentials credentials, HttpClient httpClient)
        {
            ConnectionConfiguration = connectionConfiguration;
            Credentials = credentials;
            HttpClient = httpClient;
        }

        public ConnectionConfiguration ConnectionConfiguration { get; }

        public ClientCredentials Credentials { get; }

        public HttpClient HttpClient { get; }

        protected static T NotConfigured<T>() => throw new WebHookGatewayNotConfiguredException();
    }

    public sealed class WebHookClient : GatewayClientStandIn, IWebHookClient
    {
        public WebHookClient(ConnectionConfiguration connectionConfiguration, ClientCredentials credentials, HttpClient httpClient)
            : base(connectionConfiguration, credentials, httpClient)
        {
        }
    }

    public sealed class MessageClient : GatewayClientStandIn, IMessageClient
    {
        public MessageClient(ConnectionConfiguration connectionConfiguration, ClientCredentials credentials, HttpClient httpClient)
            : base(connectionConfiguration, credentials, httpClient)
        {
        }

        public Task<HasMessagesResponse> HasMessagesAsync(string webHookId, CancellationToken cancellationToken) => NotConfigured<Task<HasMessagesResponse>>();

        public Task<ListResponseDto<WebHookResponseDto>> GetWebHooksAsync(CancellationToken cancellationToken) =>
            NotConfigured<Task<ListResponseDto<WebHookResponseDto>>>();

        public Task<MessagesResponse> GetMessagesAsync(string webHookId, string webHookSecretKey, int limit, bool peekOnly, CancellationToken cancellationToken) =>
            NotConfigured<Task<MessagesResponse>>();

        public Task<MarkResponse> MarkMessagesAsync(string webHookId, string webHookSecretKey, MarkMessageRequest request, CancellationToken cancellationToken) =>
            NotConfigured<Task<MarkResponse>>();
    }

    public sealed class WebSpaceClient : GatewayClientStandIn, IWebSpaceClient
    {
        public WebSpaceClient(ConnectionConfiguration connectionConfiguration, ClientCredentials credentials, HttpClient httpClient)
            : base(connectionConfiguration, credentials, httpClient)
        {
        }

        public Task<WebSpaceDto> Create(WebSpaceDto webSpace, CancellationToken cancellationToken) => NotConfigured<Task<WebSpaceDto>>();

        public Task<WebSpaceDto> Update(string webSpaceId, WebSpaceDto webSpace, CancellationToken cancellationToken) => NotConfigured<Task<WebSpaceDto>>();

        public Task<string> PreviewPublicUrl(string slug, CancellationToken cancellationToken) => NotConfigured<Task<string>>();

        public Task<WebSpaceDto> GetById(string webSpaceId, CancellationToken cancellationToken) => NotConfigured<Task<WebSpaceDto>>();

        public Task<WebSpaceDto> UploadLogo(string webSpaceId, Stream logo, CancellationToken cancellationToken) => NotConfigured<Task<WebSpaceDto>>();

        public Task<WebSpaceDto> RemoveLogo(string webSpaceId, CancellationToken cancellationToken) => NotConfigured<Task<WebSpaceDto>>();
    }

    public sealed class WebTaskClient : GatewayClientStandIn, IWebTaskClient
    {
        public WebTaskClient(ConnectionConfiguration connectionConfiguration, ClientCredentials credentials, HttpClient httpClient)
            : base(connectionConfiguration, credentials, httpClient)
        {
        }

        public Task<WebTaskDto[]> GetAll(string webSpaceId, CancellationToken cancellationToken) => NotConfigured<Task<WebTaskDto[]>>();
    }

    public sealed class WebSpaceUserClient : GatewayClientStandIn, IWebSpaceUserClient
    {
        public WebSpaceUserClient(ConnectionConfiguration connectionConfiguration, ClientCredentials credentials, HttpClient httpClient)
            : base(connectionConfiguration, credentials, httpClient)
        {
        }
    }

    public sealed class WebTaskExecutionClient : GatewayClientStandIn, IWebTaskExecutionClient
    {
        public WebTaskExecutionClient(ConnectionConfiguration connectionConfiguration, ClientCredentials credentials, HttpClient httpClient)
            : base(connectionConfiguration, credentials, httpClient)
        {
        }

        public Task<WebTaskExecutionDto> GetById(string webSpaceId, string webTaskId, string executionId, CancellationToken cancellationToken) =>
            NotConfigured<Task<WebTaskExecutionDto>>();

        public ParametersFormDto DecryptForm(string webSpaceId, string webTaskId, string executionId, string publicKeyHash, byte[] encryptedParameters,
            byte[] payloadEncryptionKey) => NotConfigured<ParametersFormDto>();

        public Task ValidationFailed(string webSpaceId, string webTaskId, string executionId, string publicKeyHash, byte[] payloadEncryptionKey,
            ParametersFormDto form, CancellationToken cancellationToken) => NotConfigured<Task>();

        public Task<DecryptedStreamResponse> DownloadAndDecryptFile(string webSpaceId, string webTaskId, string executionId, string publicKeyHash,
            byte[] payloadEncryptionKey, UploadedFile file, CancellationToken cancellationToken) => NotConfigured<Task<DecryptedStreamResponse>>();

        public Task<WebTaskExecutionDto> Start(string webSpaceId, string webTaskId, string executionId, CancellationToken cancellationToken) =>
            NotConfigured<Task<WebTaskExecutionDto>>();

        public Task<string> Complete(string webSpaceId, string webTaskId, string executionId, WebTaskResultDto result, CancellationToken cancellationToken) =>
            NotConfigured<Task<string>>();

        public Task<string> Fail(string webSpaceId, string webTaskId, string executionId, WebTaskFailureDto failure, CancellationToken cancellationToken) =>
            NotConfigured<Task<string>>();

        public Task<string> SetStatusText(string webSpaceId, string webTaskId, string executionId, string statusText, CancellationToken cancellationToken) =>
            NotConfigured<Task<string>>();

        public Task<string> Cancel(string webSpaceId, string webTaskId, string executionId, CancellationToken cancellationToken) => NotConfigured<Task<string>>();

        public Task<WebTaskExecutionDto[]> GetAll(string webSpaceId, CancellationToken cancellationToken) => NotConfigured<Task<WebTaskExecutionDto[]>>();

        public Task<WebTaskExecutionDto[]> GetAllActive(string webSpaceId, CancellationToken cancellationToken) => NotConfigured<Task<WebTaskExecutionDto[]>>();

        public Task<WebTaskExecutionsFailResponse> FailAllInProgress(string webSpaceId, CancellationToken cancellationToken) =>
            NotConfigured<Task<WebTaskExecutionsFailResponse>>();
    }

    public sealed class ClientClient : GatewayClientStandIn, IClientClient
    {
        public ClientClient(ConnectionConfiguration connectionConfiguration, ClientCredentials credentials, HttpClient httpClient)
            : base(connectionConfiguration, credentials, httpClient)
        {
        }
    }
}

namespace Morph.WebHook.Client.Encryption
{
    /// <summary>A file of the gateway as it is read: the decrypted stream over the downloaded one (disposed with it).</summary>
    public sealed class DecryptedStreamResponse : IDisposable
    {
        public DecryptedStreamResponse(Stream outputStream)
        {
            OutputStream = outputStream;
        }

        public Stream OutputStream { get; }

        public void Dispose() => OutputStream.Dispose();
    }
}
