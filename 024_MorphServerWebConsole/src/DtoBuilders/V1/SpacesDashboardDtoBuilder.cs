/*
 * Builds the admin spaces dashboard. Each dashboard item becomes a row with the space name,
 * description, task count, aggregated feature state and repository-sharing value. Run-as account
 * info comes from the resolved account and its computing agent when the account exists. Otherwise
 * it falls back to the reference stored on the space, shown with an error status.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model.Dashboards.Spaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using RunAsAccount = Morph.Server.FSLogic.Models.RunAsAccount;
using Morph.Server.Dto.V1.Admin.RunAsAccounts;
using Morph.Server.Dto.V1.Admin.Spaces;
using Morph.Server.FSLogic.Models.Spaces;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class SpacesDashboardDtoBuilder
    {
        /// <summary>
        /// The method group resolves to the private item overload below, so a null entry in Values
        /// throws as well.
        /// </summary>
        public static SpacesDashboardDto ToDto(SpacesDashboard model)
        {
            if (model is null) throw new ArgumentNullException("model");

            return new SpacesDashboardDto
            {
                Values = model.Values.Select(ToDto).ToList()
            };
        }

        static SpacesDashboardItemDto ToDto(SpacesDashboardItem item)
        {
            if (item is null) throw new ArgumentNullException("item");

            // A missing space description becomes an empty string; the feature state is mapped by
            // SpaceFeaturesStateDtoBuilder from the already aggregated state.
            return new SpacesDashboardItemDto
            {
                SpaceName = item.ServerSpace.Name,
                SpaceDescription = item.ServerSpace.Description.DefaultValue(string.Empty),
                RunAsAccountInfo = BuildRunAsAccountInfo(item.ServerSpace.SpaceSecurity.RunAsAccountRef, item.RunAsAccount, item.ComputingAgent),
                TasksCount = item.TasksCount,
                FeaturesState = SpaceFeatures.SpaceFeaturesStateDtoBuilder.ToDto(item.AggregatedSpaceFeaturesState),
                RepositorySharing = item.ServerSpace.CrossLinks.ByRepositoryPath
            };
        }

        /// <summary>
        /// When the account resolves, its id and short visible name are used, and
        /// RunAsAccountDtoBuilder.ToDtoSafe builds the agent details from the optional agent. When
        /// it does not resolve, the stored reference's id and fallback name are shown with an agent
        /// status of "Worker not found". A space whose account no longer exists therefore still
        /// gets a row instead of failing the dashboard.
        /// </summary>
        static SpacesDashboardRunAsAccountInfoDto BuildRunAsAccountInfo(
            RunAsAccountRef runAsAccountRef, 
            Microsoft.FSharp.Core.FSharpOption<RunAsAccount> runAsAccount, 
            Microsoft.FSharp.Core.FSharpOption<BusinessLogic.Services.ComputingAgents.IComputingAgent> computingAgent)
        {
            return runAsAccount
                .Match(
                    acc => 
                    {
                        return new SpacesDashboardRunAsAccountInfoDto
                        {
                            RunAsAccountId = acc.Id,
                            Name = acc.ShortVisibleName,
                            AgentDetails = RunAsAccountDtoBuilder.ToDtoSafe(computingAgent)
                        };
                    },
                    () =>
                    {
                        return new SpacesDashboardRunAsAccountInfoDto
                        {
                            RunAsAccountId = runAsAccountRef.Id,
                            Name = runAsAccountRef.FallbackName,
                            AgentDetails = new DashboardComputingAgentItemDto
                            {
                                Status = new DashboardComputingAgentStatusDto
                                {
                                    Data = new DashboardComputingAgentStatusDataDto.Error { ErrorMessage = "Worker not found" }
                                }
                            }
                        };
                    }
                );
        }
    }
}
