/*
 * Translates the worker auto-recycle setting between a DTO with an enabled flag plus optional
 * hours and a model that holds only optional hours.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1;

using System;

using Morph.Server.Dto.V1.Admin.RunAsAccounts;
using Morph.Server.FSLogic.Models.ServerSettings;

using Microsoft.FSharp.Core;

using static Morph.FSContracts.OptionExt;

public static class WorkerTroubleShootingDtoBuilder
{
    public static WorkerTroubleshootingConfiguration ToModel(TroubleshootingDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        // Disabled and missing hours both become None. For example, enabled false with 24 hours
        // stores None, so ToDto later reports disabled with a null interval. Otherwise the int
        // converts implicitly to Some.
        FSharpOption<int> autoRecycleHours =
            !dto.IsAutoRecycleEnabled || dto.AutoRecycleIntervalHours == null
                ? FSharpOption<int>.None
                : dto.AutoRecycleIntervalHours.Value;

        return new WorkerTroubleshootingConfiguration(autoRecycleHours);
    }

    public static TroubleshootingDto ToDto(WorkerTroubleshootingConfiguration configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        // Lifts int to int? so that both Match branches return the same nullable type.
        static int? convert(int x)
        {
            return x;
        }

        return new TroubleshootingDto
        {
            IsAutoRecycleEnabled = configuration.AutoRecycleIntervalHours.IsSome(),
            AutoRecycleIntervalHours = configuration.AutoRecycleIntervalHours.Match(
                convert,
                () => null)
        };
    }
}
