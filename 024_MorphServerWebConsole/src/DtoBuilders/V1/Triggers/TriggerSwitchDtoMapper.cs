/*
 * Converts the trigger on/off switch between its DTO enum and the domain TriggerSwitch in both
 * directions, and throws NotSupportedException for any value with no counterpart.
 */
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public static class TriggerSwitchDtoMapper
{
    public static FSLogic.Models.Triggers.TriggerSwitch ToModel(TriggerSwitchDto @switch)
    {
        // An integer cast to the enum with no named member reaches the discard arm and throws.
        return @switch switch
        {
            TriggerSwitchDto.Disabled => FSLogic.Models.Triggers.TriggerSwitch.Disabled,
            TriggerSwitchDto.Enabled => FSLogic.Models.Triggers.TriggerSwitch.Enabled,
            _ => throw new NotSupportedException("Trigger switch mode is not supported"),
        };
    }

    /// <summary>
    /// A request that names no switch mode is not supported either.
    /// </summary>
    public static FSLogic.Models.Triggers.TriggerSwitch ToModel(TriggerSwitchDto? @switch)
    {
        return @switch.HasValue
            ? ToModel(@switch.Value)
            : throw new NotSupportedException("Trigger switch mode is not supported");
    }

    public static TriggerSwitchDto ToDto(FSLogic.Models.Triggers.TriggerSwitch @switch)
    {
        // The domain switch is matched through its IsDisabled and IsEnabled properties, and a
        // value that satisfies neither throws.
        return @switch switch
        {
            var x when x.IsDisabled => TriggerSwitchDto.Disabled,
            var x when x.IsEnabled => TriggerSwitchDto.Enabled,
            _ => throw new NotSupportedException("Trigger switch mode is not supported"),
        };
    }
}
