/*
 * Adapts one trigger kind's strongly typed mapping and validation to the non-generic
 * ITriggerTypeMapper contract. Each public method casts its base-typed arguments to the generic
 * types and forwards them to a protected Core method that the subclass supplies. The casts rely on
 * the mapper having been matched first through CanHandleRequestType or CanHandleConfigurationType,
 * because an argument of another trigger kind throws InvalidCastException. The validation hooks do
 * nothing by default, so a subclass overrides them only when it has checks to add.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointPush;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using System.Threading;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

/// <summary>
/// TUpdateRequestDto is also constrained to CreateTriggerRequestBaseDto, so update requests pass
/// through the same base-typed parameter as create requests.
/// </summary>
public abstract class BaseTriggerTypeMapper<TCreateRequestDto, TUpdateRequestDto, TConfiguration> : ITriggerTypeMapper
    where TCreateRequestDto : CreateTriggerRequestBaseDto
    where TUpdateRequestDto : CreateTriggerRequestBaseDto
    where TConfiguration : TriggerSourceConfiguration
{
    public abstract Type SupportedRequestType { get; }
    public abstract Type SupportedConfigurationType { get; }
    public abstract TriggerTypeDto SupportedTriggerType { get; }
    public abstract NotificationSourceType GetNotificationSourceType();

    protected abstract Task<TriggerSourceConfiguration> CreateConfigurationCore(Guid taskId, TCreateRequestDto dto, IServerSpace serverSpace);
    protected abstract TriggerBaseDto ConvertToDtoCore(TriggerSegmentDto segments, TConfiguration config, TriggerDataModel model);
    /// <summary>
    /// Returns the rebuilt configuration together with the request DTO it was built from.
    /// </summary>
    protected abstract Task<(TriggerSourceConfiguration Configuration, CreateTriggerRequestBaseDto Dto)> ApplyPatchCore(
        TConfiguration config, string jsonPatch, ModelStateDictionary modelState, IServerSpace serverSpace);
    protected abstract TCreateRequestDto DeserializeCore(string json);

    public bool CanHandleRequestType(Type requestType)
    {
        // IsAssignableFrom also accepts derived types, so a request type that subclasses
        // SupportedRequestType is handled too.
        return this.SupportedRequestType.IsAssignableFrom(requestType);
    }

    public bool CanHandleConfigurationType(Type configurationType)
    {
        return this.SupportedConfigurationType.IsAssignableFrom(configurationType);
    }

    public async Task<TriggerSourceConfiguration> CreateConfiguration(Guid taskId, CreateTriggerRequestBaseDto dto, IServerSpace serverSpace)
    {
        // A null dto passes the cast as null and reaches the subclass. A dto of a different
        // trigger type throws InvalidCastException here.
        return await CreateConfigurationCore(taskId, (TCreateRequestDto)dto, serverSpace);
    }

    public async Task<(TriggerSourceConfiguration config, CreateTriggerRequestBaseDto dto)> ApplyPatch(
        TriggerSourceConfiguration config, string jsonPatch, ModelStateDictionary modelState, IServerSpace serverSpace)
    {
        // The configuration is cast to TConfiguration before patching, so the subclass receives
        // its own configuration type.
        return await ApplyPatchCore((TConfiguration)config, jsonPatch, modelState, serverSpace);
    }

    public CreateTriggerRequestBaseDto Deserialize(string json)
    {
        // No cast is needed because TCreateRequestDto is itself a CreateTriggerRequestBaseDto.
        return DeserializeCore(json);
    }

    public TriggerBaseDto ConvertToDto(TriggerSegmentDto segments, TriggerSourceConfiguration config, TriggerDataModel model)
    {
        return ConvertToDtoCore(segments, (TConfiguration)config, model);
    }

    public Task ValidateCreateAsync(CreateTriggerRequestBaseDto dto, ModelStateDictionary modelState, IServerSpace serverSpace, CancellationToken cancellationToken)
    {
        return ValidateCreateCoreAsync((TCreateRequestDto)dto, modelState, serverSpace, cancellationToken);
    }

    public Task ValidateUpdateAsync(CreateTriggerRequestBaseDto dto, TriggerSourceConfiguration originalConfig, ModelStateDictionary modelState, IServerSpace serverSpace, CancellationToken cancellationToken)
    {
        // Both the request and the stored configuration are cast, so either one being of another
        // trigger kind throws InvalidCastException.
        return ValidateUpdateCoreAsync((TUpdateRequestDto)dto, (TConfiguration)originalConfig, modelState, serverSpace, cancellationToken);
    }

    /// <summary>
    /// The default completes immediately and adds no ModelState errors, so validation passes unless
    /// a subclass overrides it.
    /// </summary>
    protected virtual Task ValidateCreateCoreAsync(
        TCreateRequestDto dto,
        ModelStateDictionary modelState,
        IServerSpace serverSpace,
        CancellationToken cancellationToken)
        => Task.CompletedTask;

    protected virtual Task ValidateUpdateCoreAsync(
        TUpdateRequestDto dto,
        TConfiguration originalConfig,
        ModelStateDictionary modelState,
        IServerSpace serverSpace,
        CancellationToken cancellationToken)
        => Task.CompletedTask;
}
