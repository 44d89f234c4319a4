/*
 * Converts run-as account dashboard models and computing agent state into the V1 DTOs the web
 * console returns. The dashboard entry point maps each account item and each detached agent
 * through the overloaded ToDto methods. Agent details go through ToDtoSafe, which turns an absent
 * F# option agent into an error status, or else through the AgentStatus switch. That switch folds
 * agent lifecycle states into the console's preparing, starting, idle, in-use, stopped and error
 * statuses. Mapped drives are read from the agent's drive mapping manager, and any failure while
 * reading them yields an empty list.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model.Dashboards.Workers;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.Dto.V1.Admin.RunAsAccounts;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.DriveMapping;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

/// <summary>
/// It extends the class <see cref="RunAsAccountDto"/> with properties like a list of spaces and an agent's status.
/// </summary>
public static class RunAsAccountDtoBuilder
{
    /// <summary>
    /// Both collections are projected element by element through the ToDto overload that matches
    /// their element type, so the dashboard DTO keeps the same order and count as the model.
    /// </summary>
    public static DashboardRunAsAccountsDto ToDto(RunAsAccountsDashboard model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        return new DashboardRunAsAccountsDto()
        {
            RunAsAccounts = model.RunAsAccounts.Select(ToDto).ToList(),
            DetachedAgents = model.DetachedAgents.Select(ToDto).ToList()
        };
    }

    /// <summary>
    /// Pairs one account id with every given space and its task count; an empty serverSpaces array
    /// gives an empty Values array. GetTasksCount is called once per space, and spaceTasksService
    /// is only touched when there is at least one space.
    /// </summary>
    public static RunAsAccountSpacesListDto ToDto(
        ISpaceTasksService spaceTasksService, 
        RunAsAccount runAsAccount,
        IServerSpace[] serverSpaces)
    {
        if (runAsAccount == null)
            throw new ArgumentNullException(nameof(runAsAccount));
        if (serverSpaces == null)
            throw new ArgumentNullException(nameof(serverSpaces));

        return new RunAsAccountSpacesListDto()
        {
            RunAsAccountId = runAsAccount.Id,
            Values = serverSpaces.Select(x =>
                    new RunAsAccountSpaceItemDto()
                    {
                        SpaceName = x.Name,
                        SpaceNameNormalized = x.NameNormalized,
                        TasksCount = spaceTasksService.GetTasksCount(x)
                    })
                .ToArray()
        };
    }

    /// <summary>
    /// PID, RAM and CPU are copied as they are, with no unit conversion.
    /// </summary>
    private static DashboadComputingAgentProcessInfoDto ToProcessInfoDto(AgentProcessMetrics p) => new()
    {
        Pid = p.PID,
        Ram = p.RAMMemory,
        Cpu = p.CPU
    };

    /// <summary>
    /// A null status is reported as a "Worker not found" error DTO rather than an exception, so
    /// callers can pass a missing lookup result straight in.
    /// </summary>
    public static DashboardComputingAgentStatusDataDto ToDto(AgentStatus? agentStatus)
    {
        if (agentStatus == null)
        {
            return new DashboardComputingAgentStatusDataDto.Error()
            {
                ErrorMessage = "Worker not found"
            };
        }

        switch (agentStatus)
        {
            case AgentStatus.Initializing s_Initializing:
                return new DashboardComputingAgentStatusDataDto.Starting()
                {
                    ProcessInfo = ToProcessInfoDto(s_Initializing.AgentProcessMetrics)
                };
            case AgentStatus.Failed sFailed:
                return new DashboardComputingAgentStatusDataDto.Error()
                {
                    ErrorMessage = sFailed.Exception.Message
                };
            // Both pre-start states map to Preparing, which carries no process info because no
            // metrics object is read for them.
            case AgentStatus.NeverStarted s_NeverStarted:
            case AgentStatus.ProcessStarting s_ProcessStarting:
                return new DashboardComputingAgentStatusDataDto.Preparing();
            // Running splits on the job count: for example JobsCount 3 gives InUse with JobsCount
            // 3 and process info, while 0 gives Idle with process info only.
            case AgentStatus.Running s_Running:
            {
                var metrics = s_Running.AgentWorkingMetrics;
                var jobsCount = metrics.JobsCount;
                if (jobsCount > 0)
                {
                    return new DashboardComputingAgentStatusDataDto.InUse()
                    {
                        ProcessInfo = ToProcessInfoDto(s_Running.AgentProcessMetrics),
                        JobsCount = jobsCount
                    };
                }
                else
                {
                    return new DashboardComputingAgentStatusDataDto.Idle()
                    {
                        ProcessInfo = ToProcessInfoDto(s_Running.AgentProcessMetrics)
                    };
                }
            }
            // Stopping uses the same job-count rule as Running, so a stopping agent that still has
            // jobs shows as InUse and one with none shows as Idle; there is no separate stopping
            // DTO.
            case AgentStatus.Stopping s_Stopping:
            {
                var metrics = s_Stopping.AgentWorkingMetrics;
                var jobsCount = metrics.JobsCount;
                if (jobsCount > 0)
                {
                    return new DashboardComputingAgentStatusDataDto.InUse()
                    {
                        ProcessInfo = ToProcessInfoDto(s_Stopping.AgentProcessMetrics),
                        JobsCount = jobsCount
                    };
                }
                else
                {
                    return new DashboardComputingAgentStatusDataDto.Idle()
                    {
                        ProcessInfo = ToProcessInfoDto(s_Stopping.AgentProcessMetrics)
                    };
                }
            }
            case AgentStatus.Stopped s_Stopped:
                return new DashboardComputingAgentStatusDataDto.Stopped();
            // Any AgentStatus case not listed above throws, so a new agent state needs its own
            // case here before it can reach the console.
            default:
                throw new NotSupportedException($"Not supported agent state '{agentStatus.GetType().Name}'");
        }
    }
    
    /// <summary>
    /// WindowsAccount becomes an empty string when no agent is attached, and Type is Global only
    /// when the account reference is the default one. A missing label becomes an empty string.
    /// </summary>
    internal static RunAsAccountDetailsDto ToDetailsDto(
        RunAsAccount runAsAccount,
        FSharpOption<IComputingAgent> computingAgent)
    {
        if (runAsAccount == null)
            throw new ArgumentNullException(nameof(runAsAccount));
        if (computingAgent == null)
            throw new ArgumentNullException(nameof(computingAgent));

        return new RunAsAccountDetailsDto
        {
            AgentDetails = ToDtoSafe(computingAgent),

            Name = runAsAccount.FullVisibleName,
            WindowsAccount = computingAgent.Match(x => x.WindowsAccount, () => ""),
            Type = runAsAccount.RunAsAccountRef.IsDefault
                ? RunAsAccountTypeDto.Global
                : RunAsAccountTypeDto.Custom,
            RunAsAccountId = runAsAccount.Id,
            Label = runAsAccount.RunAsAccountSettings.Label.NoneAsEmptyString(),
            MemoryLimit = WorkerMemoryLimitDtoDtoBuilder.ToModel(
                runAsAccount.RunAsAccountSettings.MemoryLimit),
            Troubleshooting = WorkerTroubleShootingDtoBuilder.ToDto(
                runAsAccount.RunAsAccountSettings.Troubleshooting)
        };
    }

    /// <summary>
    /// Builds the dashboard row for one account: the same agent, type, memory and troubleshooting
    /// mapping as the details view, plus the names of the account's spaces and its mapped drives.
    /// The item itself is not null-checked.
    /// </summary>
    public static DashboardRunAsAccountItemDto ToDto(RunAsAccountDashboardItem item)
    {
        return new DashboardRunAsAccountItemDto()
        {
            Name = item.RunAsAccount.FullVisibleName,
            RunAsAccountId = item.RunAsAccount.Id,
            Spaces = item.Spaces.Select(x => x.Name).ToList(),
            AgentDetails = ToDtoSafe(item.ComputingAgent),
            Type = item.RunAsAccount.RunAsAccountRef.IsDefault
                ? RunAsAccountTypeDto.Global
                : RunAsAccountTypeDto.Custom,
            MappedDrives = GetMappedDrivesListDto(item.ComputingAgent),
            WindowsAccount = item.ComputingAgent.Match(x => x.WindowsAccount, () => ""),
            MemoryLimit = WorkerMemoryLimitDtoDtoBuilder.ToModel(
                item.RunAsAccount.RunAsAccountSettings.MemoryLimit),
            Troubleshooting = WorkerTroubleShootingDtoBuilder.ToDto(
                item.RunAsAccount.RunAsAccountSettings.Troubleshooting)
        };
    }

    /// <summary>
    /// Returns an empty list both when no agent is attached and when reading the drive items
    /// throws. A failing drive manager therefore hides all drives instead of failing the whole
    /// dashboard.
    /// </summary>
    private static List<DashboardMappedDriveItemDto> GetMappedDrivesListDto(FSharpOption<IComputingAgent> computingAgent)
    {
        return computingAgent.Match(
            agent =>
            {
                try
                {
                    return agent.DriveMappingManager.Items
                        .Select(x =>
                        {
                            string? error = null;
                            // Only a MapFailed drive state carries an error; the cast below relies
                            // on this IsMapFailed check, and every other state leaves Error null.
                            if (x.DriveState.IsMapFailed)
                            {
                                error = ((NetworkDriveState.MapFailed)x.DriveState).error.Message;
                            }
                        
                            return new DashboardMappedDriveItemDto()
                            {
                                Drive = x.DriveInfo.Drive,
                                ResourceUnc = x.DriveInfo.ResourceUnc,
                                Error = error
                            };
                        })
                        .ToList();
                }
                catch (Exception)
                {
                    return new List<DashboardMappedDriveItemDto>();
                }
            },
            () => new List<DashboardMappedDriveItemDto>());
    }

    /// <summary>
    /// When no agent is attached, the item has only a status with the error "No attached agent
    /// found"; its id and name stay unset.
    /// </summary>
    public static DashboardComputingAgentItemDto ToDtoSafe(FSharpOption<IComputingAgent> computingAgentopt)
    {
        return computingAgentopt.Match(
            computingAgent => ToDto(computingAgent),
            () => new DashboardComputingAgentItemDto
            {
                Status = new DashboardComputingAgentStatusDto
                {
                    Data = new DashboardComputingAgentStatusDataDto.Error
                    {
                        ErrorMessage = "No attached agent found"
                    }
                }
            });
    }
    
    /// <summary>
    /// Reads the agent's current Status once and maps it through the AgentStatus switch; id and
    /// display name are copied directly.
    /// </summary>
    public static DashboardComputingAgentItemDto ToDto(IComputingAgent computingAgent)
    {
        return new DashboardComputingAgentItemDto
        {
            AgentInstanceId = computingAgent.AgentInstanceId,
            Name = computingAgent.DisplayName,
            Status = new DashboardComputingAgentStatusDto
            {
                Data = ToDto(computingAgent.Status)
            }
        };
    }
}
