using System;
using System.IO;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Whether an endpoint name leaves its file path within the length limit: Ok | EmptyLengthExceeded
    /// of int | TotalLengthExceeded of int (each with the longest name the location still allows).
    /// </summary>
    [Serializable]
    public abstract class ApiEndpointFileValidationResult
    {
        public static class Tags
        {
            public const int Ok = 0;
            public const int EmptyLengthExceeded = 1;
            public const int TotalLengthExceeded = 2;
        }

        private ApiEndpointFileValidationResult()
        {
        }

        public abstract int Tag { get; }

        public static ApiEndpointFileValidationResult Ok { get; } = new OkCase();

        public static ApiEndpointFileValidationResult NewEmptyLengthExceeded(int maxAllowedEndpointNameLength) => new EmptyLengthExceeded(maxAllowedEndpointNameLength);

        public static ApiEndpointFileValidationResult NewTotalLengthExceeded(int maxAllowedEndpointNameLength) => new TotalLengthExceeded(maxAllowedEndpointNameLength);

        public bool IsOk => this.Tag == Tags.Ok;

        public bool IsEmptyLengthExceeded => this.Tag == Tags.EmptyLengthExceeded;

        public bool IsTotalLengthExceeded => this.Tag == Tags.TotalLengthExceeded;

        [Serializable]
        private sealed class OkCase : ApiEndpointFileValidationResult
        {
            public override int Tag => Tags.Ok;
        }

        /// <summary>No name was given and even the longest default name does not fit.</summary>
        [Serializable]
        public sealed class EmptyLengthExceeded : ApiEndpointFileValidationResult
        {
            internal EmptyLengthExceeded(int maxAllowedEndpointNameLength) => this.maxAllowedEndpointNameLength = maxAllowedEndpointNameLength;

            public readonly int maxAllowedEndpointNameLength;

            public override int Tag => Tags.EmptyLengthExceeded;
        }

        /// <summary>The given name is longer than the location allows.</summary>
        [Serializable]
        public sealed class TotalLengthExceeded : ApiEndpointFileValidationResult
        {
            internal TotalLengthExceeded(int maxAllowedEndpointNameLength) => this.maxAllowedEndpointNameLength = maxAllowedEndpointNameLength;

            public readonly int maxAllowedEndpointNameLength;

            public override int Tag => Tags.TotalLengthExceeded;
        }
    }

    /// <summary>
    /// The names of custom API endpoints as their files and duplicate checks see them.
    /// </summary>
    public static class ApiServerEndpointHelper
    {
        /// <summary>The name without outer white space; no name reads as empty.</summary>
        public static string TrimName(this string endpointName) => (endpointName ?? string.Empty).Trim();

        /// <summary>The form two names are compared in: trimmed, whatever their case.</summary>
        public static string NormalizeName(string endpointName) => TrimName(endpointName).ToLowerInvariant();
    }

    /// <summary>
    /// Where the configuration file of a custom API endpoint lies (its name and ".endpoint" in the
    /// endpoints folder, as the configurations reader and writer name it), the temporary file it is
    /// written to first, and whether a name fits the path length limit there.
    /// </summary>
    public static class ApiEndpointFileHelper
    {
        internal static string defaultEndpointName;
        internal static int initState;

        static ApiEndpointFileHelper()
        {
            _ = App.Connectors.EndpointFileHelperInit.InitFlag;
        }

        public static string DefaultEndpointName => defaultEndpointName;

        public static string GetEndpointFilePath(string endpointsLocationPath, string endpointName) =>
            Path.Combine(endpointsLocationPath, endpointName + ".endpoint");

        internal static string getTmpEndpointFilePath(string endpointsLocationPath, string endpointName) =>
            Path.Combine(endpointsLocationPath, endpointName + ".endpoint.tmp");

        public static string GetTmpEndpointFilePath(string endpointsLocationPath, string endpointName) =>
            getTmpEndpointFilePath(endpointsLocationPath, endpointName);

        public static ApiEndpointFileValidationResult ValidateEndpointName(string endpointsLocationPath, string endpointName) =>
            EndpointValidationHelper.validateEndpointName(App.Connectors.EndpointFileHelperInit.ApiEndpointTmpPathProvider.Instance,
                DefaultEndpointName, endpointsLocationPath, endpointName);
    }

    /// <summary>
    /// The same for OData endpoints, whose files end in ".odata-endpoint".
    /// </summary>
    public static class ODataEndpointFileHelper
    {
        internal static string defaultEndpointName;
        internal static int initState;

        static ODataEndpointFileHelper()
        {
            _ = App.Connectors.EndpointFileHelperInit.InitFlag;
        }

        public static string DefaultEndpointName => defaultEndpointName;

        public static string GetEndpointFilePath(string endpointsLocationPath, string endpointName) =>
            Path.Combine(endpointsLocationPath, endpointName + ".odata-endpoint");

        internal static string getTmpEndpointFilePath(string endpointsLocationPath, string endpointName) =>
            Path.Combine(endpointsLocationPath, endpointName + ".odata-endpoint.tmp");

        public static string GetTmpEndpointFilePath(string endpointsLocationPath, string endpointName) =>
            getTmpEndpointFilePath(endpointsLocationPath, endpointName);

        public static ApiEndpointFileValidationResult ValidateEndpointName(string endpointsLocationPath, string endpointName) =>
            EndpointValidationHelper.validateEndpointName(App.Connectors.EndpointFileHelperInit.ODataEndpointTmpPathProvider.Instance,
                DefaultEndpointName, endpointsLocationPath, endpointName);
    }
}
