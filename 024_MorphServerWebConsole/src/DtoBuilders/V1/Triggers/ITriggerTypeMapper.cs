using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

/// <summary>
/// Describes segments of <see cref="TriggerDataModel"/> which need to be filled when conversion to dto. 
/// </summary>
[Flags]
public enum TriggerSegmentDto
{
    /// <summary>
    /// None and Thumb share the value 0, so HasFlag(Thumb) is true for every value, including None;
    /// the thumb part is what is always filled.
    /// </summary>
    None = 0,
    Thumb = 0,
    Filter = 1 << 0,
    
    /// <summary>
    /// All covers every nonzero flag; when a new segment flag is added, OR it in here as well or
    /// All will leave it out.
    /// </summary>
    All = Filter,
}

/// <summary>
/// Defines functionality of provider of a specific implementation of <see cref="TriggerSourceConfiguration"/>.<br/> 
/// </summary>
public interface ITriggerTypeMapper
{
    /// <summary>
    /// Trigger type this mapper serves; each mapper is expected to handle exactly one type.
    /// </summary>
    TriggerTypeDto SupportedTriggerType { get; }

    /// <summary>
    /// Checks whether mapper can handle specific implementation of <see cref="CreateTriggerRequestBaseDto"/>.
    /// </summary>
    bool CanHandleRequestType(Type requestType);

    /// <summary>
    /// Checks whether mapper can handle specific implementation of <see cref="TriggerSourceConfiguration"/>.
    /// </summary>
    bool CanHandleConfigurationType(Type configurationType);

    /// <summary>
    /// Creates new instance of strongly typed specific configuration. 
    /// </summary>
    Task<TriggerSourceConfiguration> CreateConfiguration(Guid taskId, CreateTriggerRequestBaseDto dto, IServerSpace serverSpace);
    
    /// <summary>
    /// Creates specific instance of <see cref="TriggerBaseDto"/>.
    /// </summary>
    TriggerBaseDto ConvertToDto(TriggerSegmentDto segments, TriggerSourceConfiguration config, TriggerDataModel model);

    /// <summary>
    /// Applies json patch to strongly typed instance as opposed to <c>TaskTriggersController.PatchTrigger</c> 
    /// which deals with <see cref="TriggerDataModel"/> as a common one.
    /// </summary>
    Task<(TriggerSourceConfiguration config, CreateTriggerRequestBaseDto dto)> ApplyPatch(TriggerSourceConfiguration config, string jsonPatch, ModelStateDictionary modelState, IServerSpace serverSpace);
    
    /// <summary>
    /// Deserializes json string representation to dto.
    /// </summary>
    CreateTriggerRequestBaseDto Deserialize(string json);

    /// <summary>
    /// Validation of dto as aggregated <see cref="ModelStateDictionary"/> object as opposed to <see
    /// cref="Morph.Server.WebConsole.Filters.ModelValidationFilter"/> call methods individually.
    /// </summary>
    Task ValidateCreateAsync(CreateTriggerRequestBaseDto dto, ModelStateDictionary modelState, IServerSpace serverSpace, CancellationToken cancellationToken);
    
    /// <summary>
    /// Same as create validation, but with the stored configuration so rules can compare new values
    /// against existing ones.
    /// </summary>
    Task ValidateUpdateAsync(CreateTriggerRequestBaseDto dto, TriggerSourceConfiguration originalConfig, ModelStateDictionary modelState, IServerSpace serverSpace, CancellationToken cancellationToken);
    
    /// <summary>
    /// Notification source kind raised for triggers of this mapper's type.
    /// </summary>
    NotificationSourceType GetNotificationSourceType();
}
