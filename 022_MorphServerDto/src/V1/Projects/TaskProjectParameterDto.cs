using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Projects;

/// <summary>
/// A parameter of the task.
/// </summary>
public class TaskProjectParameterDto
{
    /// <summary>
    /// Same shape as the project parameter item, but sends the value as value.
    /// </summary>
    private readonly ProjectTypedParameterDetailsDto _projectTypedParameterDetailsDto;

    /// <summary>
    /// Constructs a new instance of <see cref="TaskProjectParameterDto"/>. 
    /// </summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="taskTypedParameterDetailsDto">A project typed parameter details DTO.</param>
    public TaskProjectParameterDto(string name, ProjectTypedParameterDetailsDto taskTypedParameterDetailsDto)
    {
        // A null name becomes empty; null details are rejected.
        Note = string.Empty;
        DisplayName = name ?? string.Empty;
        Name = name ?? string.Empty;
        _projectTypedParameterDetailsDto = taskTypedParameterDetailsDto ?? throw new ArgumentNullException(nameof(taskTypedParameterDetailsDto));
    }

    /// <summary>
    /// Gets the required parameter name of the <see cref="TaskProjectParameterDto"/> class.
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; }
    
    /// <summary>
    /// Gets the parameter value of the <see cref="TaskProjectParameterDto"/> class.
    /// </summary>
    [JsonProperty("value")]
    public string? Value => _projectTypedParameterDetailsDto.ValueString;

    /// <summary>
    /// Gets the required parameter note of the <see cref="TaskProjectParameterDto"/> class.
    /// </summary>
    [JsonProperty("note")]
    public string? Note { get; set; }

    /// <summary>
    /// Gets the required parameter display name of the <see cref="TaskProjectParameterDto"/> class.
    /// </summary>
    [JsonProperty("displayName")]
    public string? DisplayName { get; set; }

    /// <summary>
    /// Gets the required parameter type of the <see cref="TaskProjectParameterDto"/> class.
    /// </summary>
    [JsonProperty("parameterType")]
    public string ParameterType => _projectTypedParameterDetailsDto.Type;
    
    /// <summary>
    /// Unlike the project parameter item, details are always written.
    /// </summary>
    [JsonProperty("details")]
    public ProjectTypedParameterDetailsDto Details => _projectTypedParameterDetailsDto;
}
