/*
 * Converts worker memory limits between the admin DTO, which has separate soft and hard limit
 * fields, and the model's list of limit rules. A hard limit becomes a rule that fails running
 * computations, and a soft limit becomes one that rejects new computations. The DTO-to-model
 * overload adds a rule only when its gigabyte value is set, and the reverse overload reads the
 * first rule of each kind.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1;

using System;
using System.Collections.Generic;
using System.Linq;

using Morph.Server.Dto.V1.Admin.RunAsAccounts;
using Morph.Server.FSLogic.Models.ServerSettings;

using Microsoft.FSharp.Core;

using static Morph.FSContracts.OptionExt;

public static class WorkerMemoryLimitDtoDtoBuilder
{
    public static WorkerMemoryLimitConfiguration ToModel(MemoryLimitDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        var rules = new List<WorkerMemoryLimitRule>();

        // The Enabled flag is kept even when false, so a disabled limit that has a value still
        // produces a rule. The value is cast to ulong before it becomes a gigabyte size.
        if (dto.HardLimitGb != null)
        {
            rules.Add
            (
                new FailRunningComputationsRule
                (
                    dto.HardLimitEnabled,
                    MemorySize.NewGigaBytes((ulong)dto.HardLimitGb.Value)
                )
            );
        }

        if (dto.SoftLimitGb != null)
        {
            rules.Add
            (
                new RejectNewComputationsRule
                (
                    dto.SoftLimitEnabled,
                    MemorySize.NewGigaBytes((ulong)dto.SoftLimitGb!.Value)
                )
            );
        }

        return new WorkerMemoryLimitConfiguration(rules.ToArray());
    }

    public static MemoryLimitDto ToModel(WorkerMemoryLimitConfiguration model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        // A missing rule gives Enabled false and a null size. If several rules of one kind exist,
        // only the first is read.
        var softLimitRule = model.Rules.OfType<RejectNewComputationsRule>().FirstOrDefault();
        var hardLimitRule = model.Rules.OfType<FailRunningComputationsRule>().FirstOrDefault();

        return new MemoryLimitDto
        {
            SoftLimitEnabled = softLimitRule?.Enabled ?? false,
            SoftLimitGb = softLimitRule?.Threshold?.ToGigaBytes(),
            HardLimitEnabled = hardLimitRule?.Enabled ?? false,
            HardLimitGb = hardLimitRule?.Threshold?.ToGigaBytes(),
        };
    }
}
