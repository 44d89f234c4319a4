/*
 * Holds what BuildWebRequest produces for one request: the method, the absolute URI, the
 * HttpContent, the merged headers, a readable copy of the body, and the file stream that backs
 * file uploads. BuildHttpRequestMessage reads it to build the HttpRequestMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace Morph.DataDrivers.WebRequests
{
    public class WebRequestMessage : IDisposable
    {
        private HttpMethod _httpMethod = null;

        private Uri _relativeUri = null;

        private HttpContent _httpContent = null;

        private string _displayBody = string.Empty;

        private Stream _fileStream = null;

        /// <summary>
        /// This default dictionary is case-sensitive, but BuildWebRequest replaces it with the
        /// case-insensitive merged one.
        /// </summary>
        private Dictionary<string, string> _headers = new Dictionary<string, string>();

        private WebRequest _webRequest = null;

        public WebRequestMessage()
        {
        }

        public HttpMethod HttpMethod
        {
            get { return _httpMethod; }
            set { _httpMethod = value; }
        }

        public Uri RelativeUri
        {
            get { return _relativeUri; }
            set { _relativeUri = value; }
        }

        public HttpContent HttpContent
        {
            get { return _httpContent; }
            set { _httpContent = value; }
        }

        public string DisplayBody
        {
            get { return _displayBody; }
            set { _displayBody = value; }
        }

        public Stream FileStream
        {
            get { return _fileStream; }
            set { _fileStream = value; }
        }

        public Dictionary<string, string> Headers
        {
            get { return _headers; }
            set { _headers = value; }
        }

        public WebRequest WebRequest
        {
          get { return _webRequest; }
        }

        /// <summary>
        /// Stores the source request, which callers can read through the read-only WebRequest
        /// property.
        /// </summary>
        internal void SetWebRequest(WebRequest webRequest)
        {
          _webRequest = webRequest;
        }

        /// <summary>
        /// Closes only the file stream, not HttpContent. Clearing the field makes a second Dispose
        /// do nothing.
        /// </summary>
        public void Dispose()
        {
            if (FileStream != null)
            {
                FileStream.Dispose();
                FileStream = null;
            }
        }
    }
}
