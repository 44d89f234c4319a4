using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Models.ApiHttpResponseMappers
{
    /// <summary>
    /// The reserved columns of the record a workflow answers a custom API request with (the ones the
    /// succeeded result executor reads itself); every other text column of the record becomes a
    /// response header.
    /// </summary>
    public static class ApiHttpResponseActionColumNames
    {
        public const string ResponseHttpCode = "Response-HttpCode";
        public const string ResponseBody = "Response-Body";
        public const string ContentType = "Content-Type";
        public const string ResponseConfiguration = "Response-Configuration";
        public const string ErrorCode = "Error-Code";
        public const string ErrorMessage = "Error-Message";

        /// <summary>The columns of a response: its code, body, content type and body configuration.</summary>
        public static readonly ReadOnlyDictionary<string, bool> ExcludedResponseColumns =
            Excluded(ResponseHttpCode, ResponseBody, ContentType, ResponseConfiguration);

        /// <summary>The response columns and those of a custom error reply (its code and message).</summary>
        public static readonly ReadOnlyDictionary<string, bool> ExcludedResponseAndCustomErrorColumns =
            Excluded(ResponseHttpCode, ResponseBody, ContentType, ResponseConfiguration, ErrorCode, ErrorMessage);

        private static ReadOnlyDictionary<string, bool> Excluded(params string[] columns) =>
            new ReadOnlyDictionary<string, bool>(columns.ToDictionary(x => x, _ => true));
    }
}
