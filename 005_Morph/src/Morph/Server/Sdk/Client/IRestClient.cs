using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.Server.Sdk.Client
{
    /// <summary>
    /// Sends the requests of a server client. Urls are relative to the server's api root; a failed request
    /// comes back as a failed <see cref="ApiResult{T}"/>, it is not thrown.
    /// </summary>
    public interface IRestClient : IDisposable
    {
        HttpClient HttpClient { get; }

        Task<ApiResult<TResult>> GetAsync<TResult>(string url, NameValueCollection query, HeadersCollection headers, CancellationToken cancellationToken);

        Task<ApiResult<TResult>> PostAsync<TModel, TResult>(string url, TModel model, NameValueCollection query, HeadersCollection headers, CancellationToken cancellationToken);

        Task<ApiResult<TResult>> PutAsync<TModel, TResult>(string url, TModel model, NameValueCollection query, HeadersCollection headers, CancellationToken cancellationToken);

        Task<ApiResult<TResult>> DeleteAsync<TResult>(string url, NameValueCollection query, HeadersCollection headers, CancellationToken cancellationToken);

        Task<ApiResult<TResult>> HeadAsync<TResult>(string url, NameValueCollection query, HeadersCollection headers, CancellationToken cancellationToken);

        /// <summary>Opens a file the server sends; the caller owns (and disposes) the stream of the result.</summary>
        Task<ApiResult<FetchFileStreamData>> RetrieveFileGetAsync(string url, NameValueCollection query, HeadersCollection headers, Action<FileTransferProgressEventArgs> onReceiveProgress, CancellationToken cancellationToken);

        /// <summary>Sends a file as a multipart form (one part named "files").</summary>
        Task<ApiResult<TResult>> PostFileStreamAsync<TResult>(string url, SendFileStreamData sendFileStreamData, NameValueCollection query, HeadersCollection headers, Action<FileTransferProgressEventArgs> onSendProgress, CancellationToken cancellationToken);

        /// <summary>Sends a file as PostFileStreamAsync does, with the method given (PUT replaces a file of that name).</summary>
        Task<ApiResult<TResult>> SendFileStreamAsync<TResult>(HttpMethod httpMethod, string url, SendFileStreamData sendFileStreamData, NameValueCollection query, HeadersCollection headers, Action<FileTransferProgressEventArgs> onSendProgress, CancellationToken cancellationToken);

        /// <summary>Sends a file whose body a callback writes while the request goes out.</summary>
        Task<ApiResult<TResult>> PushStreamAsync<TResult>(HttpMethod httpMethod, string url, PushFileStreamData pushFileStreamData, NameValueCollection query, HeadersCollection headers, CancellationToken cancellationToken);

        /// <summary>Pushes a file as PushStreamAsync does, with one more form field (a model sent as JSON) before it.</summary>
        Task<ApiResult<TResult>> PushStreamAsync<TResult>(HttpMethod httpMethod, string url, PushFileStreamData pushFileStreamData, NameValueCollection query, HeadersCollection headers, FormValueData formValue, CancellationToken cancellationToken);
    }
}
