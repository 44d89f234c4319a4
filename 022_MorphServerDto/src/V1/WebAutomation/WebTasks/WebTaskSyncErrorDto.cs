/*
 * Abstract base for sync errors, where each subclass fixes ErrorType and passes its messages in.
 * Both properties are get-only and set once in the constructor. The constructor throws
 * ArgumentNullException for a null array but accepts an empty one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;
using System;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public abstract class WebTaskSyncErrorDto
{
    [JsonProperty("errorType")] 
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public WebTaskSyncErrorTypeDto ErrorType { get; }
    
    [JsonProperty("errorMessages")]
    public string[] ErrorMessages { get; }
    
    protected WebTaskSyncErrorDto(WebTaskSyncErrorTypeDto errorType, string[] errorMessages)
    {
        ErrorType = errorType;
        ErrorMessages = errorMessages ?? throw new ArgumentNullException(nameof(errorMessages));
    }
}
