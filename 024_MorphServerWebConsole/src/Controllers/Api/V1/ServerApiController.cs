/*
 * Exposes server-wide information: the cached server log, run status, server time and RAM usage on
 * the agent's computer. The class-level AdminAccess policy applies to every action, and attributes
 * on individual actions relax it for non-admin or unlicensed callers. Status combines the global
 * server status with the cached license check, and the license is consulted only while the server
 * is started. Clearing the log always answers with an error response.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto.V1.Logs;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Helper;
using System;
using System.Linq;
using Morph.Server.Dto.V1.Server;

namespace Morph.Server.WebConsole.Controllers.Api.V1 {
    /// <summary>
    /// Server API
    /// </summary>
    [Route("api/v1/server")]
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    public class ServerApiController : BaseApiController {
        /// <summary>
        /// Private member variable to hold the injected server logger
        /// </summary>
        private readonly IServerLogger _serverLogger;
        /// <summary>
        /// The log manager and cached license manager are injected once. Status reads only the
        /// license manager.
        /// </summary>
        private readonly ILogManager _logManager;
        private readonly ICachedLicenseManager _cachedLicenseManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerApiController"/> class.
        /// </summary>
        public ServerApiController(IServerLogger serverLogger,ILogManager logManager,ICachedLicenseManager cachedLicenseManager) {
            _serverLogger = serverLogger;
            _logManager = logManager;
            _cachedLicenseManager = cachedLicenseManager;
        }

        /// <summary>
        /// Get server log
        /// </summary>
        [AllowNoLicenceAccess]
        [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
        [HttpGet("log")]
        public IActionResult GetLog(string fields) {
            // The cast requires the injected logger to be a ServerLoggerMultiplexed. Any other
            // implementation throws InvalidCastException here.
            var log = ((ServerLoggerMultiplexed)_serverLogger).DefaultLogger;

            // Both options are passed as None, so no DateTime and no int are supplied to narrow
            // the cached content.
            var events = log.LogManager.GetCachedLogContent(log, Microsoft.FSharp.Core.FSharpOption<DateTime>.None, Microsoft.FSharp.Core.FSharpOption<int>.None);

            var ret = new ServerLogDto() {
                LogFileContent = events.Select(x => x.LogLine).ToArray()
            };

            // With no events, LastEventId and TimeStamp keep their DTO defaults.
            if (events.Length != 0) {
                var lastEvent = events.Last();
                ret.LastEventId = lastEvent.LogRecord.EventId;
                ret.TimeStamp = lastEvent.LogRecord.TimeStamp;
            }

            return Ok(ret);
        }

        /// <summary>
        /// Clears server log
        /// </summary>
        [HttpDelete("log")]
        public IActionResult DropLog() {
            // Always returns a general error, and the log is not touched.
            return ErrorResponseBuilder.GeneralError("Feature disabled.");
        }


        /// <summary>
        /// Indicates the current server status
        /// </summary>
        [HttpGet("status")]
        [AllowNoLicenceAccess]
        [AllowNonAdminAccess]
        public IActionResult GetServerStatus([FromServices] IServerInstanceId serverInstanceId, [FromServices] IGlobalServerStatusService serverStatusService) {
            // The status is read once so the code and message below agree with each other.
            var status = serverStatusService.GlobalServerStatus;
            var isStarted = status == GlobalServerStatus.Started;
            var isStopping = status == GlobalServerStatus.Stopping;

            // Any status other than Started or Stopping is reported as Error.
            var ret = new ServerStatusDto() {
                Version = "6.1.0.3",
                InstanceRunId = serverInstanceId.InstanceRunId.ToString("D"),
                StatusCode = status is GlobalServerStatus.Started ? ServerStatusCode.Started : status is GlobalServerStatus.Stopping ? ServerStatusCode.Stopping : ServerStatusCode.Error
            };

            // Stopping is checked first. The license is checked only while the server is started,
            // and any other status reports the status service's description.
            if (isStopping) {
                ret.StatusMessage = "TordaNix Hub is stopping.";
            } else if (isStarted) {
                var licenseValidationResult = _cachedLicenseManager.CurrentLicenseStatus();
                // An invalid license makes its validation message the status message.
                ret.StatusMessage = licenseValidationResult.IsValid ? "Hub is OK" : licenseValidationResult.Message;
            } else {
                ret.StatusMessage = serverStatusService.Description;
            }

            return Ok(ret);
        }

        /// <summary>
        /// Indicates the current Hub server time
        /// </summary>
        [HttpGet("time")]
        [AllowNonAdminAccess]
        [AllowNoLicenceAccess]
        public IActionResult GetServerTime([FromServices]IServerTimeProvider serverTimeProvider)
        {
            return Ok(new ServerTimeDto()
            {
                ServerTimeISO8601 = serverTimeProvider.GetServerTimeISO8601(),
                Timezone = serverTimeProvider.GetServerTimezoneName(),
                UtcOffsetMinutes = serverTimeProvider.GetServerUtcOffset(),
            });
        }

        /// <summary>
        /// Shows RAM usage on computer where Agent is running 
        /// </summary>
        [HttpGet("computer-ram")]
        [AllowNoLicenceAccess]
        public IActionResult ComputerRam([FromServices]IAgentsMemoryUsageService memoryUsageService)
        {
            // A present RAM usage value becomes a DTO. An absent one produces the "Unable to
            // detect RAM usage" general error.
            return memoryUsageService.GetAggregatedMemoryUsageInfo().ComputerRAMUsage.Match(
                    x => Ok(ComputerRamUsageDtoBuilder.ToDto(x)), () => ErrorResponseBuilder.GeneralError("Unable to detect RAM usage")
                );
        }

    }
}
