/*
 * HTTP method for a web request; each Description is the method's verb in upper case, and the
 * values 0 to 10 run in order from GET to COPY.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum WebRequestMethod
    {
        [Description("GET")]
        Get = 0,
        [Description("HEAD")]
        Head = 1,
        [Description("POST")]
        Post = 2,
        [Description("PUT")]
        Put = 3,
        [Description("DELETE")]
        Delete = 4,
        [Description("CONNECT")]
        Connect = 5,
        [Description("OPTIONS")]
        Options = 6,
        [Description("TRACE")]
        Trace = 7,
        [Description("PATCH")]
        Patch = 8,
        /// <summary>
        /// MERGE and COPY are not among the methods that the core HTTP standard defines.
        /// </summary>
        [Description("MERGE")]
        Merge = 9,
        [Description("COPY")]
        Copy = 10,
    }
}
