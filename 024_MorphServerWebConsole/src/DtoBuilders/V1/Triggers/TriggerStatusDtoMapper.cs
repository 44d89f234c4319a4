/*
 * Builds status DTOs for the different trigger kinds from a trigger's metrics, turning
 * option-style metric values into nullable fields through AsNullable and AsNullableString. Each
 * method copies only the metrics its status shape exposes.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public static class TriggerStatusDtoMapper
{
    /// <summary>
    /// Takes an F# option and returns a PollerStatusDto. When the option holds a model, its error,
    /// last execution, last triggered and state flag are mapped; when it is None, an empty
    /// PollerStatusDto is returned instead of null.
    /// </summary>
    public static PollerStatusDto ToListenerStatusDto(Microsoft.FSharp.Core.FSharpOption<TriggerDataModel> triggerDataModel)
    {
        return triggerDataModel.OptionMap(x =>
        {
            var dto = new PollerStatusDto()
            {
                ErrorMessage = x.Metrics.LastErrorMessage.AsNullableString(),
                LastExecuted = x.Metrics.LastExecutionUtc.AsNullable(),
                LastTriggered = x.Metrics.LastTriggeredUtc.AsNullable(),
                HasState = x.Metrics.HasState,
            };

            return dto;
        }).DefaultValue(new PollerStatusDto());
    }

    public static ListenerStatusDto ToListenerStatusDto(TriggerDataModel triggerDataModel)
    {
        var dto = new ListenerStatusDto()
        {
            ErrorMessage = triggerDataModel.Metrics.LastErrorMessage.AsNullableString(),
            LastTriggered = triggerDataModel.Metrics.LastTriggeredUtc.AsNullable(),
        };

        return dto;
    }

    public static SchedulerStatusDto ToSchedulerStatusDto(this TriggerDataModel triggerDataModel)
    {
        var dto = new SchedulerStatusDto()
        {
            LastTriggered = triggerDataModel.Metrics.LastTriggeredUtc.AsNullable(),
            NextRunTime = null,
            NextRunTimeStr = triggerDataModel.Metrics.NextExecutionUtcStr.AsNullableString(),
        };

        return dto;
    }

    public static GatewayPushTriggerStatusDto ToGatewayPushTriggerStatusDto(this TriggerDataModel triggerDataModel)
    {
        var dto = new GatewayPushTriggerStatusDto()
        {
            ErrorMessage = triggerDataModel.Metrics.LastErrorMessage.AsNullableString(),
            LastTriggered = triggerDataModel.Metrics.LastTriggeredUtc.AsNullable(),
        };

        return dto;
    }
}
