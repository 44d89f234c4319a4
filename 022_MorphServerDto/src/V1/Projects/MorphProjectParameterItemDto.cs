using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Projects
{
    /// <summary>
    /// A parameter of the task.
    /// </summary>
    public class MorphProjectParameterItemDto
    {
         /// <summary>
         /// The typed details supply the default value and type; they cannot be replaced after
         /// construction.
         /// </summary>
         private readonly ProjectTypedParameterDetailsDto _projectTypedParameterDetailsDto;

        /// <summary>
        /// Constructs a new instance of <see cref="MorphProjectParameterItemDto"/>. 
        /// </summary>
        /// <param name="name">Name of the parameter item.</param>
        /// <param name="taskTypedParameterDetailsDto">A project typed parameter details DTO.</param>
        public MorphProjectParameterItemDto(string name, ProjectTypedParameterDetailsDto taskTypedParameterDetailsDto)
        {
            // A null name becomes empty, and the display name starts as the name.
            Note = string.Empty;
            DisplayName = name ?? string.Empty;
            Name = name ?? string.Empty;
            // Null details are rejected, so DefaultValue and ParameterType never fail on a null
            // reference.
            _projectTypedParameterDetailsDto = taskTypedParameterDetailsDto ?? throw new ArgumentNullException(nameof(taskTypedParameterDetailsDto));
        }

        /// <summary>
        /// Gets the required parameter name of the <see cref="MorphProjectParameterItemDto"/> class.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; }
        
        /// <summary>
        /// Gets the parameter default value of the <see cref="MorphProjectParameterItemDto"/> class.
        /// </summary>
        [JsonProperty("defaultValue")]
        public string? DefaultValue => _projectTypedParameterDetailsDto.ValueString;

        /// <summary>
        /// Gets the required parameter note of the <see cref="MorphProjectParameterItemDto"/> class.
        /// </summary>
        [JsonProperty("note")]
        public string Note { get; set; }

        /// <summary>
        /// Gets the required parameter display name of the <see cref="MorphProjectParameterItemDto"/> class.
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets the required parameter type of the <see cref="MorphProjectParameterItemDto"/> class.
        /// </summary>
        [JsonProperty("parameterType")]
        public string ParameterType => _projectTypedParameterDetailsDto.Type;
        
        /// <summary>
        /// Null values are not written, but the constructor already rejects null details.
        /// </summary>
        [JsonProperty("details", NullValueHandling = NullValueHandling.Ignore)]
        public ProjectTypedParameterDetailsDto? Details => _projectTypedParameterDetailsDto;
    }
}
