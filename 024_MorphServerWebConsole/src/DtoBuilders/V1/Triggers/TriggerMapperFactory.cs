/*
 * Central dispatch for trigger requests and configurations. TriggerMapperFactory holds every
 * registered ITriggerTypeMapper and finds the one responsible for a given request type,
 * configuration type or trigger type. TriggerDtoMapper uses it to create configurations from
 * create requests and to render stored triggers as DTOs. TriggerUpdateRequestDtoMapper reads a
 * JSON Patch body and hands it to the mapper for the existing configuration.
 * TriggerRequestDeserializer reads a create body and lets the mapper for the named trigger type
 * deserialize it.
 */
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public class TriggerMapperFactory
{
    private readonly IEnumerable<ITriggerTypeMapper> _mappers;

    public TriggerMapperFactory(IEnumerable<ITriggerTypeMapper> mappers)
    {
        _mappers = mappers;
    }

    /// <summary>
    /// Searches linearly in registration order and returns the first mapper that accepts the type.
    /// A miss throws NotSupportedException naming the type, so callers never get null.
    /// </summary>
    public ITriggerTypeMapper GetMapperForRequestType(Type requestType)
    {
        foreach (var mapper in _mappers)
        {
            if (mapper.CanHandleRequestType(requestType))
            {
                return mapper;
            }
        }

        throw new NotSupportedException($"No mapper registered for request type {requestType.Name}");
    }

    public ITriggerTypeMapper GetMapperForConfigurationType(Type configurationType)
    {
        foreach (var mapper in _mappers)
        {
            if (mapper.CanHandleConfigurationType(configurationType))
            {
                return mapper;
            }
        }

        throw new NotSupportedException($"No mapper registered for configuration type {configurationType.Name}");
    }

    /// <summary>
    /// The enum is compared directly, so if two mappers report the same trigger type, the second is
    /// never reached; for example, TriggerTypeDto.Scheduler resolves to SchedulerTriggerMapper
    /// unless an earlier mapper also reports Scheduler.
    /// </summary>
    public ITriggerTypeMapper GetMapperForTriggerType(TriggerTypeDto triggerType)
    {
        foreach (var mapper in _mappers)
        {
            if (mapper.SupportedTriggerType == triggerType)
            {
                return mapper;
            }
        }

        throw new NotSupportedException($"No mapper registered for trigger type {triggerType}");
    }
}

public class TriggerDtoMapper : ITriggerDtoMapper
{
    private readonly TriggerMapperFactory _mapperFactory;

    public TriggerDtoMapper(TriggerMapperFactory mapperFactory)
    {
        _mapperFactory = mapperFactory;
    }

    public async Task<FSLogic.Models.Triggers.TriggerSourceConfiguration> CreateTriggerConfiguration(Guid taskId, CreateTriggerRequestBaseDto dto, FSLogic.Models.IServerSpace serverSpace)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        // The runtime type of dto is used, not its declared base type, so the concrete request
        // class decides which mapper builds the configuration.
        var mapper = _mapperFactory.GetMapperForRequestType(dto.GetType());
        return await mapper.CreateConfiguration(taskId, dto, serverSpace);
    }

    public TriggerBaseDto ToDto(TriggerSegmentDto segments, FSLogic.Models.Triggers.TriggerDataModel model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        // The concrete configuration class selects the mapper, and that same configuration is
        // passed both on its own and inside model.
        var mapper = _mapperFactory.GetMapperForConfigurationType(model.Configuration.GetType());
        return mapper.ConvertToDto(segments, model.Configuration, model);
    }
}

public class TriggerUpdateRequestDtoMapper
{
    private readonly TriggerMapperFactory _mapperFactory;
    public TriggerUpdateRequestDtoMapper(TriggerMapperFactory mapperFactory)
    {
        _mapperFactory = mapperFactory;
    }

    public async Task<(FSLogic.Models.Triggers.TriggerSourceConfiguration config, CreateTriggerRequestBaseDto dto)> ApplyPatchTo(
        FSLogic.Models.Triggers.TriggerSourceConfiguration config,
        System.IO.Stream streamBody,
        Microsoft.AspNetCore.Mvc.ModelBinding.ModelStateDictionary modelState,
        FSLogic.Models.IServerSpace serverSpace)
    {
        // The whole body is read as text before dispatch. Disposing the StreamReader also disposes
        // the request stream, so the body cannot be read a second time.
        var body = await ReadStreamBodyAsync(streamBody);

        var mapper = _mapperFactory.GetMapperForConfigurationType(config.GetType());

        var result = await mapper.ApplyPatch(
            config,
            body,
            modelState,
            serverSpace);

        return result;
    }

    private static async Task<string> ReadStreamBodyAsync(System.IO.Stream streamBody)
    {
        using (var sr = new System.IO.StreamReader(streamBody))
        {
            return await sr.ReadToEndAsync();
        }
    }
}

public class TriggerRequestDeserializer
{
    private readonly TriggerMapperFactory _mapperFactory;
    public TriggerRequestDeserializer(TriggerMapperFactory mapperFactory)
    {
        _mapperFactory = mapperFactory;
    }

    public async Task<CreateTriggerRequestBaseDto> GetDtoAsync(TriggerTypeDto triggerType, System.IO.Stream streamBody)
    {
        // The body is consumed before the mapper lookup, so an unregistered trigger type throws
        // NotSupportedException only after the stream has been read and closed.
        var body = await ReadStreamBodyAsync(streamBody);

        // The trigger type comes from the caller, not the body, and it decides which request DTO
        // the body is deserialized into.
        var mapper = _mapperFactory.GetMapperForTriggerType(triggerType);

        var result = mapper.Deserialize(body);

        return result;
    }

    private static async Task<string> ReadStreamBodyAsync(System.IO.Stream streamBody)
    {
        using (var sr = new System.IO.StreamReader(streamBody))
        {
            return await sr.ReadToEndAsync();
        }
    }
}
