namespace Morph.Server.Dto.V1.WebAutomation.WebTasks
{
    /// <summary>
    /// Code identifying process phase where the external project was failed to be interpreted.
    /// </summary>
    public enum WebTaskSyncErrorTypeDto
    {
        /// <summary>
        /// Failed to validate parameters provided by an external project.
        /// </summary>
        GatewayParameterValidation,
        
        /// <summary>
        /// External project validity check failed for an unspecified reason.
        /// </summary>
        GatewayWebTaskValidation,
        
        /// <summary>
        /// External parameter provider is not responding.
        /// </summary>
        /// <remarks>
        /// Exception messages are too technical and vary depending on the underlying issue.
        /// Use GatewayErrorText property of the parent DTO instead. 
        /// </remarks>
        GatewayUnreachable
    }
}
