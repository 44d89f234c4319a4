namespace Morph.Server.Dto.V1.CustomApiServer.Environments
{
    /// <summary>
    /// Wraps options controlling how the endpoints handle server errors.
    /// </summary>
    public sealed class ErrorHandlingOptionsDto
    {
        /// <summary>
        /// Gets or sets a value indicating whether server errors should be returned in the body of the response.
        /// </summary>
        /// <remarks>This setting is of a lower priority than the same one defined in <see cref="CustomEndpointHandlerDto"/> for endpoints embedded with those.</remarks>
        public bool IncludeWorkflowErrors { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether configuration errors should be returned in the body of the response.
        /// </summary>
        /// <remarks>This setting is of a lower priority than the same one defined in <see cref="CustomEndpointHandlerDto"/> for endpoints embedded with those.</remarks>
        public bool IncludeConfigurationErrors { get; set; }

        /// <summary>
        /// Gets or sets response format for error responses.
        /// </summary>
        /// <remarks>This setting is of a lower priority than the same one defined in <see cref="CustomEndpointHandlerDto"/> for endpoints embedded with those.</remarks>
        public ErrorResponseFormatDto Format { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorHandlingOptionsDto" /> class.
        /// </summary>
        public ErrorHandlingOptionsDto()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorHandlingOptionsDto" /> class.
        /// </summary>
        public ErrorHandlingOptionsDto(bool includeWorkflowErrors, bool includeConfigurationErrors, ErrorResponseFormatDto format)
        {
            // Endpoint-level handler settings override these values.
            IncludeWorkflowErrors = includeWorkflowErrors;
            IncludeConfigurationErrors = includeConfigurationErrors;
            Format = format;
        }
    }
}
