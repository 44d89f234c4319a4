/*
 * Holds a mutable description of one HTTP request that a driver executes. By default a new
 * instance has an empty path, empty URL-parameter and header collections, no body, and a response
 * mode of Ignore. The setters store whatever they are given, including null, without checks.
 */
#nullable disable
using System;
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;

namespace Morph.DataDrivers.WebRequests
{
    public class WebRequest
    {
        private WebRequestMethod httpMethod;
        private string path = string.Empty;

        /// <summary>
        /// Each instance gets its own collections, so requests built from the defaults never share
        /// parameters or headers.
        /// </summary>
        private UrlParametersDictionary urlParameters = new UrlParametersDictionary();
        /// <summary>
        /// Header names ignore case, so setting "accept" after "Accept" overwrites the same entry.
        /// </summary>
        private Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private WebRequestBody webRequestBody = new WebRequestBody.Nothing();

        private WebResponseModeSet webResponseMode = new WebResponseModeSet.Ignore();

        public WebRequest()
        {
        }

        public WebRequestMethod HttpMethod
        {
            get => httpMethod;
            set => httpMethod = value;
        }

        public string Path
        {
            get => path;
            set => path = value;
        }

        public UrlParametersDictionary UrlParameters
        {
            get => urlParameters;
            set => urlParameters = value;
        }

        public Dictionary<string, string> Headers
        {
            get => headers;
            set => headers = value;
        }

        public WebRequestBody WebRequestBody
        {
            get => webRequestBody;
            set => webRequestBody = value;
        }

        public WebResponseModeSet ResponseMode
        {
            get => webResponseMode;
            set => webResponseMode = value;
        }
    }
}
