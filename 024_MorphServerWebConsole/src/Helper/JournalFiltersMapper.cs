using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.Dto.V1.Journal.Filters;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Helper
{
    /// <summary>
    /// Maps the journal filter sets of the API to the journal's filters. A missing filter set (or
    /// a missing list in it) leaves that part of the search unfiltered.
    /// </summary>
    public static class JournalFiltersMapper
    {
        /// <summary>
        /// The HTTP methods of the custom API server (ApiServerPlatformService): the journal stores an
        /// endpoint run as the method and the URL path, or as the bare path.
        /// </summary>
        private static readonly string[] ApiEndpointHttpMethods = { "GET", "HEAD", "POST", "PUT", "PATCH", "DELETE", "OPTIONS" };

        public static FinishedWorkflowsFilter MapFinishedWorkflowsFilter(FinishedWorkflowsFilterSetDto? dto) =>
            mapFinishedWorkflows(string.IsNullOrEmpty(dto?.SpaceName) ? FilterTarget.AnyTarget : FilterTarget.NewSpace(dto.SpaceName), dto);

        public static FinishedWorkflowsFilter MapFinishedWorkflowsSpaceTaskFilter(string spaceName, Guid taskId, FinishedWorkflowsFilterSetDto? dto) =>
            mapFinishedWorkflows(FilterTarget.NewTask(spaceName, taskId), dto);

        public static FinishedWorkflowsFilter MapFinishedWorkflowsCustomApiEndpointFilter(string spaceName, string endpointUrlPath, FinishedWorkflowsFilterSetDto? dto) =>
            mapFinishedWorkflows(FilterTarget.NewAPIEndpoint(spaceName, endpointUrlPath, ApiEndpointHttpMethods), dto);

        public static UserActionsFilter MapUserActionsFilter(UserActionsFilterSetDto? dto) =>
            new UserActionsFilter(
                string.IsNullOrEmpty(dto?.SpaceName) ? FilterTarget.AnyTarget : FilterTarget.NewSpace(dto.SpaceName),
                mapDates(dto?.Date),
                (dto?.Action ?? Array.Empty<UserActionFilterDto>()).Select(a => a.EventName).ToArray(),
                mapInitiators(dto?.Initiator));

        private static FinishedWorkflowsFilter mapFinishedWorkflows(FilterTarget target, FinishedWorkflowsFilterSetDto? dto)
        {
            // The journal filter takes one outcome: a single chosen outcome narrows the search, none
            // or several leave it unfiltered.
            var results = (dto?.ComputationResult ?? Array.Empty<ComputationResultDto>()).Distinct().ToArray();
            var result = results.Length == 1 ? FSharpOption<ComputationResultFilter>.Some(mapResult(results[0])) : null;
            return new FinishedWorkflowsFilter(
                target,
                mapDates(dto?.Date),
                dto?.ProjectPath ?? Array.Empty<string>(),
                mapInitiators(dto?.Initiator),
                result,
                dto?.Options?.Contains(FinishedWorkflowsFilterOptionsDto.HasWarnings) ?? false);
        }

        private static ComputationResultFilter mapResult(ComputationResultDto dto) => dto switch
        {
            ComputationResultDto.Success => ComputationResultFilter.Success,
            ComputationResultDto.Canceled => ComputationResultFilter.Canceled,
            _ => ComputationResultFilter.Failure
        };

        private static DateRangeFilter[] mapDates(DateRangeFilterDto[]? dates) =>
            (dates ?? Array.Empty<DateRangeFilterDto>()).Select(d => new DateRangeFilter(d.From, d.Till)).ToArray();

        private static InitiatorFilter[] mapInitiators(InitiatorFilterDto[]? initiators) =>
            (initiators ?? Array.Empty<InitiatorFilterDto>()).Select(mapInitiator).ToArray();

        private static InitiatorFilter mapInitiator(InitiatorFilterDto dto)
        {
            var account = string.IsNullOrEmpty(dto.Account) ? null : FSharpOption<string>.Some(dto.Account);
            return dto.InitiatorType switch
            {
                InitiatorFilterEntityTypeDto.WebUser => InitiatorFilter.NewWebUser(account),
                InitiatorFilterEntityTypeDto.DesktopUser => InitiatorFilter.NewDesktopUser(account),
                InitiatorFilterEntityTypeDto.Scheduler => InitiatorFilter.SchedulerAccount,
                InitiatorFilterEntityTypeDto.APICall => InitiatorFilter.ConsoleAccount,
                _ => InitiatorFilter.Administrator
            };
        }
    }
}
