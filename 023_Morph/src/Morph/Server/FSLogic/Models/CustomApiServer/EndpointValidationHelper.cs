namespace Morph.Server.FSLogic.Models.CustomApiServer {
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::Microsoft.FSharp.Core;
    
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    internal static class EndpointValidationHelper {
        /// <summary>
        /// Checks whether an endpoint name still fits within the Windows MAX_PATH limit (260 characters).
        /// The limit is measured against the path of a temporary endpoint file in the given location;
        /// an empty name is checked against the default name with the largest numeric suffix.
        /// No format or character validation takes place here.
        /// </summary>
        /// <param name="getTmpFilePath">Builds the temporary file path from a location and a name.</param>
        /// <param name="defaultName">Name used for endpoints created without a name.</param>
        /// <param name="endpointsFilesLocationPath">Folder that holds the endpoint files.</param>
        /// <param name="endpointName">Proposed endpoint name.</param>
        /// <returns>The validation result.</returns>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {
                1,
                1,
                1,
                1})]
        internal static ApiEndpointFileValidationResult validateEndpointName(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> getTmpFilePath, string defaultName, string endpointsFilesLocationPath, string endpointName) {
            // The probe path uses the one-character id "1" as the name part.
            string lastTmpFileIdToValidate = "1";
            // Length of the temporary file path for this location; what remains of 260 is the room
            // left for the name.
            string tmpFilePath = Microsoft.FSharp.Core.FSharpFunc<string, string>.InvokeFast<string>(getTmpFilePath, endpointsFilesLocationPath, lastTmpFileIdToValidate);
            // The name is trimmed before its length is measured.
            string zeroedEndpointName = ApiServerEndpointHelper.TrimName(endpointName);
            // Calculate how many characters there are left to use out of MAX_PATH limit
            int possibleNameLength = 260 - tmpFilePath.Length;
            // A location already longer than 260 leaves no room, and is reported as 0 rather than
            // a negative count.
            if (possibleNameLength < 0) {
                possibleNameLength = 0;
            }
            // An empty name is replaced by the default name with a numeric suffix;
            //      the longest such name is checked here
            string minAllowedMaxFileName = defaultName + " (999)";
            // For example, with defaultName "Endpoint" the longest default is "Endpoint (999)", 14
            // characters, so 13 or fewer characters left gives EmptyLengthExceeded.
            if (string.IsNullOrEmpty(zeroedEndpointName) && possibleNameLength < minAllowedMaxFileName.Length) {
                return ApiEndpointFileValidationResult.NewEmptyLengthExceeded(possibleNameLength);
            }
            else if (possibleNameLength < zeroedEndpointName.Length) {
                return ApiEndpointFileValidationResult.NewTotalLengthExceeded(possibleNameLength);
            }
            else {
                return ApiEndpointFileValidationResult.Ok;
            }
        }
    }
}
