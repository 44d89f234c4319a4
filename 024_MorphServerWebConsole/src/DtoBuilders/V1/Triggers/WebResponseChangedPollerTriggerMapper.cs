/*
 * Translates between the web console's request and response DTOs and the F# configuration model
 * for a poller trigger that watches an HTTP response for changes. A create request goes through
 * DeserializeCore and then CreateConfigurationCore, which builds a configuration with a fresh id
 * and document version. Stored configurations are turned back into response DTOs by
 * ConvertToDtoCore. Edits go through ApplyPatchCore, which applies a JSON Patch to an update DTO
 * and rebuilds the configuration. The private ToModel/ToDto pairs convert each enum and F# union
 * case in both directions, and each one throws NotSupportedException on a value it does not list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.Server.Dto.Common;
using Morph.Server.Dto.V1.Tasks.RunTimeLimit;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.WebConsole.Helper;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

/// <summary>
/// The base class is closed over the create DTO, the update DTO and the configuration type, and it
/// calls the Core overrides below with these typed values.
/// </summary>
public class WebResponseChangedPollerTriggerMapper
    : BaseTriggerTypeMapper<CreateWebResponseChangedPollerTriggerRequestDto, UpdateWebResponseChangedPollerTriggerRequestDto, WebResponseChangedPollerConfiguration>
{
    /// <summary>
    /// The supported request type is the create DTO, not the update DTO; the update DTO only ever
    /// exists inside ApplyPatchCore.
    /// </summary>
    public override Type SupportedRequestType => typeof(CreateWebResponseChangedPollerTriggerRequestDto);
    public override Type SupportedConfigurationType => typeof(WebResponseChangedPollerConfiguration);
    public override TriggerTypeDto SupportedTriggerType => TriggerTypeDto.WebResponseChangedPoller;

    /// <summary>
    /// Builds the F# union case NewPoller around the poller kind, so notifications from this
    /// trigger carry the WebResponseChangedPoller poller type.
    /// </summary>
    public override NotificationSourceType GetNotificationSourceType() =>
        NotificationSourceType.NewPoller(PollerType.WebResponseChangedPoller);

    /// <summary>
    /// Builds a brand-new configuration from a create request whose id is owned by the job
    /// identified by taskId.
    /// </summary>
    protected override Task<TriggerSourceConfiguration> CreateConfigurationCore(
        Guid taskId,
        CreateWebResponseChangedPollerTriggerRequestDto dto,
        IServerSpace serverSpace)
    {
        // Null or empty notes and body become None, and a null path becomes an empty string. A
        // blank or whitespace connector name becomes None. A null Filter throws
        // ArgumentNullException from ToModel, and so does a filter whose condition or condition
        // type is missing.
        return Task.FromResult<TriggerSourceConfiguration>(
            new WebResponseChangedPollerConfiguration(
                CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(taskId)),
                TriggerSwitchDtoMapper.ToModel(dto.Switch),
                dto.Notes.SomeIfNotNullOrEmptyString(),
                TaskTimeSpanDtoMapper.BuildTaskTimeSpan(dto.PollingInterval),
                ToConnectorName(dto.ConnectorName),
                ToModel(dto.UrlMode),
                ToModel(dto.RequestMethod),
                dto.RequestPath ?? string.Empty,
                dto.RequestBody.SomeIfNotNullOrEmptyString(),
                ToModel(dto.Filter),
                DocumentVersion.GenerateNew()));
    }

    /// <summary>
    /// Produces the outward DTO; the runtime TriggerDataModel only feeds Status, and every other
    /// field comes from the stored configuration.
    /// </summary>
    protected override TriggerBaseDto ConvertToDtoCore(
        TriggerSegmentDto segments,
        WebResponseChangedPollerConfiguration config,
        TriggerDataModel model)
    {
        // Filter is filled only when the caller asks for the Filter segment and is otherwise left
        // null; the other fields are always set. The model is wrapped in Some, because the status
        // mapper takes an F# option.
        return new WebResponseChangedPollerTriggerDto
        {
            Switch = TriggerSwitchDtoMapper.ToDto(config.Switch),
            Description = config.Description,
            Notes = config.Notes.AsNullableString(),
            TriggerId = config.Id.AsString(),
            Connector = TriggerConnectorDtoMapper.ToDto(config.ConnectorName),
            PollingInterval = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(config.PollingInterval),
            UrlMode = ToDto(config.UrlMode),
            RequestMethod = ToDto(config.RequestMethod),
            RequestPath = config.RequestPath,
            RequestBody = config.RequestBody.AsNullableString(),
            Filter = segments.HasFlag(TriggerSegmentDto.Filter) ? ToDto(config.Filter) : null,
            Status = TriggerStatusDtoMapper.ToListenerStatusDto(Microsoft.FSharp.Core.FSharpOption<TriggerDataModel>.Some(model))
        };
    }

    /// <summary>
    /// Returns the rebuilt configuration together with the patched update DTO. The caller therefore
    /// gets both the model and the request values the patch produced.
    /// </summary>
    protected override Task<(TriggerSourceConfiguration Configuration, CreateTriggerRequestBaseDto Dto)> ApplyPatchCore(
        WebResponseChangedPollerConfiguration config,
        string jsonPatch,
        ModelStateDictionary modelState,
        IServerSpace serverSpace)
    {
        // The update DTO is built from the current configuration first, so patch operations such
        // as replace or remove act on the stored values. Paths the patch does not touch keep their
        // current contents.
        var requestDto = ToUpdateDto(config);
        // The patch is typed against the update DTO, so its paths address that DTO's properties,
        // not the F# configuration.
        var patchDocument = JsonHelper.Deserialize<JsonPatchDocument<UpdateWebResponseChangedPollerTriggerRequestDto>>(jsonPatch);
        #pragma warning disable CS0618 // Type or member is obsolete
        patchDocument.ApplyTo(requestDto, modelState);
        #pragma warning restore CS0618 // Type or member is obsolete
        // The id is kept from the existing configuration so the trigger keeps its identity. The
        // document version is always regenerated, even when the patch changed nothing. The patched
        // values go through the same conversions as on create.
        return Task.FromResult<(TriggerSourceConfiguration, CreateTriggerRequestBaseDto)>
        ((
            new WebResponseChangedPollerConfiguration(
                config.Id,
                TriggerSwitchDtoMapper.ToModel(requestDto.Switch),
                requestDto.Notes.SomeIfNotNullOrEmptyString(),
                TaskTimeSpanDtoMapper.BuildTaskTimeSpan(requestDto.PollingInterval),
                ToConnectorName(requestDto.ConnectorName),
                ToModel(requestDto.UrlMode),
                ToModel(requestDto.RequestMethod),
                requestDto.RequestPath ?? string.Empty,
                requestDto.RequestBody.SomeIfNotNullOrEmptyString(),
                ToModel(requestDto.Filter),
                DocumentVersion.GenerateNew()),
            requestDto
        ));
    }

    /// <summary>
    /// Parses the raw create-request JSON into the typed DTO that CreateConfigurationCore receives.
    /// </summary>
    protected override CreateWebResponseChangedPollerTriggerRequestDto DeserializeCore(string json)
    {
        // When deserialization yields null, a default request is returned. Its filter object is
        // empty and its polling interval is 5 minutes; every other property is left at its
        // default.
        return JsonHelper.Deserialize<CreateWebResponseChangedPollerTriggerRequestDto>(json) ?? new CreateWebResponseChangedPollerTriggerRequestDto
        {
            Filter = new WebResponseChangedPollerFilterDto(),
            PollingInterval = new TaskTimeSpanDto { Value = 5, Measurement = TaskRunTimeLimitMeasurementDto.Minutes }
        };
    }

    /// <summary>
    /// A missing filter is an error, not an empty filter: null throws ArgumentNullException, and
    /// otherwise only the trigger condition is carried over.
    /// </summary>
    private static WebResponseChangedPollerFilter ToModel(WebResponseChangedPollerFilterDto filterDto)
    {
        if (filterDto is not null)
            return new WebResponseChangedPollerFilter(ToModel(filterDto.TriggerCondition));

        throw new ArgumentNullException(nameof(filterDto));
    }

    /// <summary>
    /// No null check is made here, so a configuration whose Filter is null would fail when Filter
    /// is dereferenced.
    /// </summary>
    private static WebResponseChangedPollerFilterDto ToDto(WebResponseChangedPollerFilter model)
        => new WebResponseChangedPollerFilterDto { TriggerCondition = ToDto(model.TriggerCondition) };

    /// <summary>
    /// Only a name with visible characters becomes Some. For example "  " and "" give None, while
    /// "main" gives Some of ConnectorName.FromString("main").
    /// </summary>
    private static Microsoft.FSharp.Core.FSharpOption<ConnectorName> ToConnectorName(string connectorName)
        => !string.IsNullOrWhiteSpace(connectorName) ? new(ConnectorName.FromString(connectorName)) : Microsoft.FSharp.Core.FSharpOption<ConnectorName>.None;

    /// <summary>
    /// Turns the DTO enum into the F# union case. An undefined numeric value cast into the enum
    /// lands in the default arm and throws.
    /// </summary>
    private static UrlMode ToModel(UrlModeDto dto) => dto switch
    {
        UrlModeDto.Connector => UrlMode.Connector,
        UrlModeDto.FullUrl => UrlMode.FullUrl,
        _ => throw new NotSupportedException($"Unsupported {nameof(UrlModeDto)}: {dto}.")
    };

    /// <summary>
    /// The union value is identified by its Is* case properties rather than by equality, so any
    /// instance of a case matches.
    /// </summary>
    private static UrlModeDto ToDto(UrlMode model) => model switch
    {
        { IsConnector: true } => UrlModeDto.Connector,
        { IsFullUrl: true } => UrlModeDto.FullUrl,
        _ => throw new NotSupportedException($"Unsupported {nameof(UrlMode)}: {model}.")
    };

    /// <summary>
    /// Both sides of this mapping and its reverse are matched with constant patterns, so
    /// WebRequestMethod is an enum, unlike the union-based types mapped elsewhere in this class.
    /// The nine HTTP verbs map one to one.
    /// </summary>
    private static WebRequestMethod ToModel(WebRequestMethodDto dto) => dto switch
    {
        WebRequestMethodDto.Get => WebRequestMethod.Get,
        WebRequestMethodDto.Post => WebRequestMethod.Post,
        WebRequestMethodDto.Put => WebRequestMethod.Put,
        WebRequestMethodDto.Delete => WebRequestMethod.Delete,
        WebRequestMethodDto.Head => WebRequestMethod.Head,
        WebRequestMethodDto.Options => WebRequestMethod.Options,
        WebRequestMethodDto.Connect => WebRequestMethod.Connect,
        WebRequestMethodDto.Trace => WebRequestMethod.Trace,
        WebRequestMethodDto.Patch => WebRequestMethod.Patch,
        _ => throw new NotSupportedException($"Unsupported {nameof(WebRequestMethodDto)}: {dto}.")
    };

    private static WebRequestMethodDto ToDto(WebRequestMethod model) => model switch
    {
        WebRequestMethod.Get => WebRequestMethodDto.Get,
        WebRequestMethod.Post => WebRequestMethodDto.Post,
        WebRequestMethod.Put => WebRequestMethodDto.Put,
        WebRequestMethod.Delete => WebRequestMethodDto.Delete,
        WebRequestMethod.Head => WebRequestMethodDto.Head,
        WebRequestMethod.Options => WebRequestMethodDto.Options,
        WebRequestMethod.Connect => WebRequestMethodDto.Connect,
        WebRequestMethod.Trace => WebRequestMethodDto.Trace,
        WebRequestMethod.Patch => WebRequestMethodDto.Patch,
        _ => throw new NotSupportedException($"Unsupported {nameof(WebRequestMethod)}: {model}.")
    };

    /// <summary>
    /// The DTO name ResponseStatus pairs with the model's ResponseStatus union, which the condition
    /// case RequestStatus wraps.
    /// </summary>
    private static ResponseStatus ToModel(ResponseStatusDto statusDto) => statusDto switch
    {
        ResponseStatusDto.AnyResponse => ResponseStatus.AnyResponse,
        ResponseStatusDto.NoResponse => ResponseStatus.NoResponse,
        _ => throw new NotSupportedException($"Unsupported {nameof(ResponseStatusDto)}: {statusDto}.")
    };

    /// <summary>
    /// Matches on the F# union's Tag number. This does the same job as the Is* property checks used
    /// by other mappers in this class.
    /// </summary>
    private static ResponseStatusDto ToDto(ResponseStatus model) => model.Tag switch
    {
        ResponseStatus.Tags.AnyResponse => ResponseStatusDto.AnyResponse,
        ResponseStatus.Tags.NoResponse => ResponseStatusDto.NoResponse,
        _ => throw new NotSupportedException($"Unsupported {nameof(ResponseStatus)}: {model}.")
    };

    private static BodyStatus ToModel(BodyStatusDto dto) => dto switch
    {
        BodyStatusDto.Empty => BodyStatus.Empty,
        BodyStatusDto.NotEmpty => BodyStatus.NotEmpty,
        _ => throw new NotSupportedException($"Unsupported {nameof(BodyStatusDto)}: {dto}.")
    };

    private static BodyStatusDto ToDto(BodyStatus model) => model switch
    {
        { IsEmpty: true } => BodyStatusDto.Empty,
        { IsNotEmpty: true } => BodyStatusDto.NotEmpty,
        _ => throw new NotSupportedException($"Unsupported {nameof(BodyStatus)}: {model}.")
    };

    private static TextPresence ToModel(TextPresenceConditionDto dto) => dto switch
    {
        TextPresenceConditionDto.Present => TextPresence.Present,
        TextPresenceConditionDto.NotPresent => TextPresence.NotPresent,
        _ => throw new NotSupportedException($"Unsupported {nameof(TextPresenceConditionDto)}: {dto}.")
    };

    private static TextPresenceConditionDto ToDto(TextPresence model) => model.Tag switch
    {
        TextPresence.Tags.Present => TextPresenceConditionDto.Present,
        TextPresence.Tags.NotPresent => TextPresenceConditionDto.NotPresent,
        _ => throw new NotSupportedException($"Unsupported {nameof(TextPresence)}: {model}.")
    };

    /// <summary>
    /// The parameter is nullable, so a missing change type falls to the default arm and throws
    /// NotSupportedException with an empty value in the message. Path-based conditions therefore
    /// need ChangeType to be present.
    /// </summary>
    private static ChangeType ToModel(ChangeTypeDto? dto) => dto switch
    {
        ChangeTypeDto.ToNone => ChangeType.ToNone,
        ChangeTypeDto.ToSome => ChangeType.ToSome,
        ChangeTypeDto.ToDifferent => ChangeType.ToDifferent,
        _ => throw new NotSupportedException($"Unsupported {nameof(ChangeTypeDto)}: {dto}.")
    };

    private static ChangeTypeDto ToDto(ChangeType model) => model.Tag switch
    {
        ChangeType.Tags.ToNone => ChangeTypeDto.ToNone,
        ChangeType.Tags.ToSome => ChangeTypeDto.ToSome,
        ChangeType.Tags.ToDifferent => ChangeTypeDto.ToDifferent,
        _ => throw new NotSupportedException($"Unsupported {nameof(ChangeType)}: {model}.")
    };

    /// <summary>
    /// Like ChangeType, a null value throws here. Header and path conditions must therefore carry
    /// an explicit MissingBehavior.
    /// </summary>
    private static MissingBehavior ToModel(MissingBehaviorDto? dto) => dto switch
    {
        MissingBehaviorDto.Ignore => MissingBehavior.Ignore,
        MissingBehaviorDto.Fail => MissingBehavior.Fail,
        _ => throw new NotSupportedException($"Unsupported {nameof(MissingBehaviorDto)}: {dto}.")
    };

    private static MissingBehaviorDto ToDto(MissingBehavior model) => model switch
    {
        { IsIgnore: true } => MissingBehaviorDto.Ignore,
        { IsFail: true } => MissingBehaviorDto.Fail,
        _ => throw new NotSupportedException($"Unsupported {nameof(MissingBehavior)}: {model}.")
    };

    /// <summary>
    /// Only the 2xx, 4xx and 5xx groups exist; there are no groups for 1xx or 3xx.
    /// </summary>
    private static WebResponseHttpCodeGroup ToModel(HttpCodeGroupDto dto) => dto switch
    {
        HttpCodeGroupDto.Group200 => WebResponseHttpCodeGroup.Group200,
        HttpCodeGroupDto.Group400 => WebResponseHttpCodeGroup.Group400,
        HttpCodeGroupDto.Group500 => WebResponseHttpCodeGroup.Group500,
        _ => throw new NotSupportedException($"Unsupported {nameof(HttpCodeGroupDto)}: {dto}.")
    };

    private static HttpCodeGroupDto ToDto(WebResponseHttpCodeGroup model) => model.Tag switch
    {
        WebResponseHttpCodeGroup.Tags.Group200 => HttpCodeGroupDto.Group200,
        WebResponseHttpCodeGroup.Tags.Group400 => HttpCodeGroupDto.Group400,
        WebResponseHttpCodeGroup.Tags.Group500 => HttpCodeGroupDto.Group500,
        _ => throw new NotSupportedException($"Unsupported {nameof(WebResponseHttpCodeGroup)}: {model}.")
    };

    private static TriggerAction ToModel(TriggerActionDto dto) => dto switch
    {
        TriggerActionDto.Fire => TriggerAction.Fire,
        TriggerActionDto.NotFire => TriggerAction.NotFire,
        TriggerActionDto.Ignore => TriggerAction.Ignore,
        _ => throw new NotSupportedException($"Unsupported {nameof(TriggerActionDto)}: {dto}.")
    };

    private static TriggerActionDto ToDto(TriggerAction model) => model switch
    {
        { IsFire: true } => TriggerActionDto.Fire,
        { IsNotFire: true } => TriggerActionDto.NotFire,
        { IsIgnore: true } => TriggerActionDto.Ignore,
        _ => throw new NotSupportedException($"Unsupported {nameof(TriggerAction)}: {model}.")
    };

    /// <summary>
    /// A null map becomes an empty F# map rather than an error. Each entry's key and value are
    /// converted separately, and any unsupported enum value aborts the whole conversion.
    /// </summary>
    private static FSharpMap<WebResponseHttpCodeGroup, TriggerAction> ToModel(IDictionary<HttpCodeGroupDto, TriggerActionDto> dto)
    {
        if (dto is not null)
            return MapModule.OfSeq(dto.Select(p => Tuple.Create(ToModel(p.Key), ToModel(p.Value))));

        return MapModule.Empty<WebResponseHttpCodeGroup, TriggerAction>();
    }

    /// <summary>
    /// A null model gives a null dictionary argument through the ?. operator. TriggerActionDto.Fire
    /// is passed as DefaultDictionary's second constructor argument.
    /// </summary>
    private static DefaultDictionary<HttpCodeGroupDto, TriggerActionDto> ToDto(FSharpMap<WebResponseHttpCodeGroup, TriggerAction> model)
    {
        return new(model?.ToDictionary(p => ToDto(p.Key), p => ToDto(p.Value)), TriggerActionDto.Fire);
    }

    /// <summary>
    /// Validates and converts the single filter condition. A null DTO or a null Type both raise
    /// ArgumentNullException, named for the DTO.
    /// </summary>
    private static WebResponseTriggerCondition ToModel(WebResponseTriggerConditionDto dto)
    {
        if (dto?.Type is null)
            throw new ArgumentNullException(nameof(dto));

        // Only the fields the chosen Type needs are read; the rest are ignored. Absent enum fields
        // go through GetValueOrDefault, which gives the enum's zero value: a missing status maps
        // to whatever member has value zero, or throws if none does. Null Path and Text become
        // empty strings, while HeaderName is passed through unchanged and may be null. BodyChanged
        // is a case with no fields, so it is used as a value.
        return dto.Type switch
        {
            TriggerConditionTypeDto.ResponseStatusChanged =>
                WebResponseTriggerCondition.NewRequestStatus(ToModel(dto.ResponseStatus.GetValueOrDefault())),
            TriggerConditionTypeDto.StatusCodeChanged =>
                WebResponseTriggerCondition.NewStatusCodeChanged(ToModel(dto.StatusCodeMap)),
            TriggerConditionTypeDto.HeaderChanged =>
                WebResponseTriggerCondition.NewHeaderChanged(dto.HeaderName, ToModel(dto.MissingBehavior)),
            TriggerConditionTypeDto.BodyChanged => WebResponseTriggerCondition.BodyChanged,
            TriggerConditionTypeDto.BodyStatusChanged =>
                WebResponseTriggerCondition.NewBodyStatusChanged(ToModel(dto.BodyStatus.GetValueOrDefault())),
            TriggerConditionTypeDto.JsonPathChanged =>
                WebResponseTriggerCondition.NewJsonPathChanged(dto.Path ?? string.Empty, ToModel(dto.ChangeType), ToModel(dto.MissingBehavior)),
            TriggerConditionTypeDto.XmlPathChanged =>
                WebResponseTriggerCondition.NewXmlPathChanged(dto.Path ?? string.Empty, ToModel(dto.ChangeType), ToModel(dto.MissingBehavior)),
            TriggerConditionTypeDto.TextPresence =>
                WebResponseTriggerCondition.NewTextPresence(dto.Text ?? string.Empty, ToModel(dto.TextPresence.GetValueOrDefault())),
            _ => throw new NotSupportedException($"Unsupported {nameof(TriggerConditionTypeDto)}: {dto}."),
        };
    }

    /// <summary>
    /// The ?. makes a null model yield a null Tag, which reaches the null arm and throws
    /// ArgumentNullException. Each other arm casts to its union subclass to read the case fields.
    /// StatusCodeChanged exposes its single unnamed field as Item. The model case RequestStatus
    /// comes back out as the DTO type ResponseStatusChanged, matching the inverse mapping above.
    /// </summary>
    private static WebResponseTriggerConditionDto ToDto(WebResponseTriggerCondition model) => model?.Tag switch
    {
        WebResponseTriggerCondition.Tags.RequestStatus =>
            new WebResponseTriggerConditionDto
            {
                Type = TriggerConditionTypeDto.ResponseStatusChanged,
                ResponseStatus = ToDto(((WebResponseTriggerCondition.RequestStatus)model).condition),
            },
        WebResponseTriggerCondition.Tags.StatusCodeChanged =>
            new WebResponseTriggerConditionDto
            {
                Type = TriggerConditionTypeDto.StatusCodeChanged,
                StatusCodeMap = ToDto(((WebResponseTriggerCondition.StatusCodeChanged)model).Item),
            },
        WebResponseTriggerCondition.Tags.HeaderChanged =>
            new WebResponseTriggerConditionDto
            {
                Type = TriggerConditionTypeDto.HeaderChanged,
                HeaderName = ((WebResponseTriggerCondition.HeaderChanged)model).headerName,
                MissingBehavior = ToDto(((WebResponseTriggerCondition.HeaderChanged)model).missingBehavior),
            },
        WebResponseTriggerCondition.Tags.BodyChanged =>
            new WebResponseTriggerConditionDto
            {
                Type = TriggerConditionTypeDto.BodyChanged,
            },
        WebResponseTriggerCondition.Tags.BodyStatusChanged =>
            new WebResponseTriggerConditionDto
            {
                Type = TriggerConditionTypeDto.BodyStatusChanged,
                BodyStatus = ToDto(((WebResponseTriggerCondition.BodyStatusChanged)model).condition),
            },
        WebResponseTriggerCondition.Tags.JsonPathChanged =>
            new WebResponseTriggerConditionDto
            {
                Type = TriggerConditionTypeDto.JsonPathChanged,
                Path = ((WebResponseTriggerCondition.JsonPathChanged)model).path,
                ChangeType = ToDto(((WebResponseTriggerCondition.JsonPathChanged)model).change),
                MissingBehavior = ToDto(((WebResponseTriggerCondition.JsonPathChanged)model).missingBehavior),
            },
        WebResponseTriggerCondition.Tags.XmlPathChanged =>
            new WebResponseTriggerConditionDto
            {
                Type = TriggerConditionTypeDto.XmlPathChanged,
                Path = ((WebResponseTriggerCondition.XmlPathChanged)model).path,
                ChangeType = ToDto(((WebResponseTriggerCondition.XmlPathChanged)model).change),
                MissingBehavior = ToDto(((WebResponseTriggerCondition.XmlPathChanged)model).missingBehavior),
            },
        WebResponseTriggerCondition.Tags.TextPresence =>
            new WebResponseTriggerConditionDto
            {
                Type = TriggerConditionTypeDto.TextPresence,
                Text = ((WebResponseTriggerCondition.TextPresence)model).text,
                TextPresence = ToDto(((WebResponseTriggerCondition.TextPresence)model).condition),
            },
        null => throw new ArgumentNullException(nameof(model)),
        _ => throw new NotSupportedException($"Unsupported {nameof(WebResponseTriggerCondition)}: {model}.")
    };

    /// <summary>
    /// Builds the editable form of a configuration as the starting point for a patch. Unlike
    /// ConvertToDtoCore, it always includes the filter and has no status or trigger id.
    /// </summary>
    private static UpdateWebResponseChangedPollerTriggerRequestDto ToUpdateDto(WebResponseChangedPollerConfiguration configuration)
    {
        // The ! only silences nullable analysis and does not guard against null. A None connector
        // name maps through OptionMap to null, and the notes and body options also become null
        // when absent.
        return new UpdateWebResponseChangedPollerTriggerRequestDto
        {
            PollingInterval = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(configuration!.PollingInterval),
            UrlMode = ToDto(configuration.UrlMode),
            RequestMethod = ToDto(configuration.RequestMethod),
            RequestPath = configuration.RequestPath,
            RequestBody = configuration.RequestBody.AsNullableString(),
            Filter = ToDto(configuration.Filter),
            Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
            ConnectorName = configuration.ConnectorName.OptionMap(x => x.AsString()).AsNullableString(),
            Notes = configuration.Notes.AsNullableString(),
        };
    }
}
