/*
 * Holds the settings of a poll strategy that watches one HTTP response header. It keeps the header
 * name, how to treat a missing header, and a lookup that reads the header's value from the
 * response.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models;
using TriggerFilters = Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using System.Xml.XPath;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class WebResponseChangedHeadersStrategy : WebResponseChangedStrategy
    {
        internal TriggerFilters.MissingBehavior missingBehavior;

        internal string headerName;

        /// <summary>
        /// Looks in the response headers first and only then in the content headers, so a name
        /// found in both returns the response-header value. Multiple values are joined with commas,
        /// for example "a" and "b" become "a,b". Returning null is F#'s None.
        /// </summary>
        internal FSharpOption<string> getHeaderValue(HttpResponseMessage response)
        {
            IEnumerable<string> headerValue = null;
            if (response.Headers.TryGetValues(headerName, out headerValue))
            {
                return FSharpOption<string>.Some(string.Join(",", headerValue));
            }

            IEnumerable<string> contentHeaderValue = null;
            if (response.Content.Headers.TryGetValues(headerName, out contentHeaderValue))
            {
                return FSharpOption<string>.Some(string.Join(",", contentHeaderValue));
            }

            return null;
        }
    }
}
