using System;
using System.Net.Http.Headers;

namespace Morph.Server.Sdk.Model.InternalModels
{
    /// <summary>
    /// The outcome of one request: the body read as <typeparamref name="T"/>, or the error the request ended with.
    /// A failed request is returned rather than thrown; the caller decides.
    /// </summary>
    public class ApiResult<T>
    {
        public T Data { get; set; }

        public Exception Error { get; set; }

        /// <summary>The headers of the answer (response and content headers together), when there was one.</summary>
        public ResponseHeaders ResponseHeaders { get; set; }

        public bool IsSucceed => Error == null;

        public static ApiResult<T> Fail(Exception exception, ResponseHeaders responseHeaders)
        {
            return new ApiResult<T>
            {
                Data = default(T),
                Error = exception ?? throw new ArgumentNullException(nameof(exception)),
                ResponseHeaders = responseHeaders
            };
        }

        public static ApiResult<T> Ok(T data, ResponseHeaders responseHeaders)
        {
            return new ApiResult<T>
            {
                Data = data,
                Error = null,
                ResponseHeaders = responseHeaders
            };
        }

        /// <summary>Throws the error of a failed request.</summary>
        public void ThrowIfFailed()
        {
            if (!IsSucceed && Error != null)
            {
                throw Error;
            }
        }
    }

    /// <summary>The headers of a server answer that the client reads.</summary>
    public class ResponseHeaders
    {
        public DateTimeOffset? LastModified { get; set; }

        public EntityTagHeaderValue ETag { get; set; }

        public ContentDispositionHeaderValue ContentDisposition { get; set; }

        public long? ContentLength { get; set; }

        public static ResponseHeaders From(System.Net.Http.HttpResponseMessage response)
        {
            if (response == null)
            {
                return null;
            }
            return new ResponseHeaders
            {
                LastModified = response.Content?.Headers.LastModified,
                ETag = response.Headers.ETag,
                ContentDisposition = response.Content?.Headers.ContentDisposition,
                ContentLength = response.Content?.Headers.ContentLength
            };
        }
    }
}
