/*
 * Holds the outcome of one API call: either data or an exception, together with the HTTP status
 * code and optional response headers. The Ok and Fail factories write the private fields directly,
 * and since no property has a setter, a result does not change after it is built. Success is
 * decided only by whether Error is null, so IsSucceed, ApiResultState and EnsureSucceed always
 * agree.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using Microsoft.FSharp.Core;

namespace Morph.DataDrivers.RestApi
{
    /// <summary>Результат выполнения запроса к apt service</summary>
    public class ApiResult<T>
    {
        private T _data;
        private Exception _error;
        private HttpStatusCode _httpStatusCode;
        /// <summary>
        /// Starts as None so that a result built with the plain constructor never exposes null
        /// headers.
        /// </summary>
        private FSharpOption<HttpResponseHeaders> _httpResponseHeaders = FSharpOption<HttpResponseHeaders>.None;

        /// <summary>
        /// A result created here has a null Error, so it reports success with default Data and a
        /// status code of 0.
        /// </summary>
        public ApiResult()
        {
        }

        /// <summary>Получить данные, полученные с сервера</summary>
        public T Data
        {
            get { return _data; }
        }

        /// <summary>Ошибка, полученная при выполнении запроса</summary>
        public Exception Error
        {
            get { return _error; }
        }

        /// <summary>Признак успешного вызова метода API</summary>
        public bool IsSucceed
        {
            // An Ok result whose data is null still counts as success; only a stored exception
            // makes it fail.
            get { return Error == null; }
        }

        /// <summary>Полученное состояние результата выполнения запроса</summary>
        public ApiResultState ApiResultState
        {
            get
            {
                if (Error != null)
                {
                    return ApiResultState.Error;
                }
                return ApiResultState.Ok;
            }
        }

        /// <summary>Http статус код</summary>
        public HttpStatusCode HttpStatusCode
        {
            get { return _httpStatusCode; }
        }

        /// <summary>Http заголовки</summary>
        public FSharpOption<HttpResponseHeaders> HttpResponseHeaders
        {
            get { return _httpResponseHeaders; }
        }

        /// <summary>Проверить результат и в случае ошибки выбросить исключение</summary>
        public void EnsureSucceed()
        {
            if (Error != null)
            {
                // Rethrows the stored exception object itself, so callers can catch the specific
                // type chosen when the result was built.
                throw Error;
            }
        }

        /// <summary>Создать экземпляр ошибки</summary>
        /// <param name="exception">System.Exception</param>
        public static ApiResult<T> Fail(Exception exception, HttpStatusCode httpStatusCode, FSharpOption<HttpResponseHeaders> httpResponseHeaders)
        {
            var result = new ApiResult<T>();
            // On failure Data is default(T), so callers must check IsSucceed rather than test
            // Data, which for value types gives no sign of failure.
            result._data = default(T);
            result._error = exception;
            result._httpResponseHeaders = httpResponseHeaders;
            result._httpStatusCode = httpStatusCode;
            return result;
        }

        /// <summary>Создать экземпляр с результатом</summary>
        /// <param name="data">T</param>
        public static ApiResult<T> Ok(T data, HttpStatusCode httpStatusCode, FSharpOption<HttpResponseHeaders> httpResponseHeaders)
        {
            var result = new ApiResult<T>();
            result._data = data;
            // This null Error is what makes IsSucceed true and ApiResultState Ok.
            result._error = null;
            result._httpResponseHeaders = httpResponseHeaders;
            result._httpStatusCode = httpStatusCode;
            return result;
        }
    }
}
