/*
 * Reads and changes where the actions journal is stored: the internal database or an external ODBC
 * data source. Every endpoint requires the AdminAccess policy. Reads come from the settings
 * resolver's ActionJournalSettings, which holds a preferred configuration and a list of available
 * configurations. The journal service reports status and performs retries. An update first builds
 * a SaveActionJournalSettingsRequest from the DTO. It then passes that request to RetryAsync, and
 * only after that call finishes without throwing does it store the request through the resolver,
 * so the two services must be called in that order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.WebConsole.Filters;

namespace Morph.Server.WebConsole.Controllers.Api.V1 {
    /// <summary>
    /// Journal configuration API
    /// </summary>
    [Route("api/v1/journal/configuration")]
    public class JournalConfigurationApiController : BaseApiController
    {
        /// <summary>
        /// Private member variable to hold the injected service for external journal configuration
        /// </summary>
        private readonly IJournalConfigurationService _journalConfigurationService;
        /// <summary>
        /// Private member variable to hold the injected service for actions journal settings
        /// </summary>
        private readonly IActionJournalSettingsResolver _journalSettingsResolver;
        /// <summary>
        /// Private member variable to hold the injected service for managing actions journal
        /// </summary>
        private readonly IActionsJournalService _actionsJournalService;
        /// <summary>
        /// Initializes a new instance of the <see cref="JournalConfigurationApiController"/> class.
        /// </summary>
        public JournalConfigurationApiController(IJournalConfigurationService journalConfigurationService,IActionJournalSettingsResolver journalSettingsResolver,IActionsJournalService actionsJournalService)
        {
            _journalConfigurationService = journalConfigurationService;
            _journalSettingsResolver = journalSettingsResolver;
            _actionsJournalService = actionsJournalService;
        }

        /// <summary>
        /// Get avail DSN
        /// </summary>
        [HttpGet("available-dsn")]
        [AuthorizeAccessRoles(Policy = "AdminAccess")]
        public AvailableJournalDSNResultDto GetAvailDSNs()
        {
            var ret = new AvailableJournalDSNResultDto();

            // Each source is a tuple of name and database type, keyed here by name. ToDictionary
            // throws ArgumentException if two sources share a name.
            var odbcSourcesWithType =_journalConfigurationService.GetOdbcDataSources().ToDictionary(x=>x.Item1,x=>x.Item2);

            var currentSettings = _journalSettingsResolver.ActionJournalSettings;

            // Every ODBC source found on the machine is listed with its type, whether or not the
            // journal uses it.
            foreach (var check in odbcSourcesWithType)
            {
                ret.Values.Add(new AvailableJournalDSNDto()
                {
                    dataSourceName = check.Key, 
                    dbType = check.Value.AsNullable().ToString()
                });
            }

            // The list gets an extra entry only when the preferred configuration is External and
            // its DSN is not among the machine's sources. An internal preference never adds one.
            if(currentSettings.PreferredConfiguration is JournalDbConfiguration.External ex && !odbcSourcesWithType.ContainsKey(ex.Item.DataSourceName))
            {
                // Index 0 puts the configured but missing DSN first, carrying an error instead of
                // a type.
                ret.Values.Insert(0,new AvailableJournalDSNDto()
                {
                    dataSourceName = ex.Item.DataSourceName,
                    error = "DSN missing"
                });
            }

            return ret;
        }

        /// <summary>
        /// Actions journal service status
        /// </summary>
        [HttpGet("status")]
        [AuthorizeAccessRoles(Policy = "AdminAccess")]
        public IActionResult GetStatus()
        {
            // The status is read once, so all three DTO fields come from the same status object.
            var status = _actionsJournalService.JournalStatus;

            return Ok(new JournalStatusDto()
            {
                ExternalJournalErrors = status.ExternalJournalErrors.Select(x=>x.SourceException.Message).ToArray(),
                InternalJournalErrors = status.InternalJournalErrors.Select(x=>x.SourceException.Message).ToArray(),
                CanRetryExternalJournal = status.CanRetry
            });
        }

        /// <summary>
        /// Retry loading actions journal
        /// </summary>
        [HttpPost("retry")]
        [AuthorizeAccessRoles(Policy = "AdminAccess")]
        public async Task<IActionResult> Retry()
        {
            // When CanRetry is false nothing is attempted, yet the response is still 204 No
            // Content.
            if (_actionsJournalService.JournalStatus.CanRetry)
            {
                // Option None means the retry is given no new settings request.
                await _actionsJournalService.RetryAsync(FSharpOption<SaveActionJournalSettingsRequest>.None,default);
            }

            return NoContent();
        }

        /// <summary>
        /// Get resolved journal configuration
        /// </summary>
        [HttpGet]
        [AuthorizeAccessRoles(Policy = "AdminAccess")]
        public JournalConfigurationSettingDto GetConfiguration()
        {
            return SettingsAsJournalConfigurationSettingDto( _journalSettingsResolver.ActionJournalSettings);
        }

        private static JournalConfigurationSettingDto SettingsAsJournalConfigurationSettingDto(ActionJournalConfiguration settings)
        {
            var ret = new JournalConfigurationSettingDto();
            // The IsInternal guard is tested first. External matches by type. Any other case keeps
            // the DTO's default JournalTarget.
            ret.JournalTarget = settings.PreferredConfiguration switch
            {
                _ when settings.PreferredConfiguration.IsInternal => JournalTargetDto.internalDb,
                JournalDbConfiguration.External => JournalTargetDto.odbc,
                _ => ret.JournalTarget
            };

            // The first External entry among the available configurations is used even when the
            // preferred target is internal, so ExternalODBC can be filled either way.
            var externalDbConfig = settings.AvailableConfigurations
                    .FirstOrDefault(x => x.IsExternal) is JournalDbConfiguration.External ex ? ex : null;

            if (externalDbConfig != null)
            {
                // HasPassword only reports whether a password is stored. The password itself is
                // never returned.
                ret.ExternalODBC = new JournalODBCConfigurationDto()
                {
                    account = externalDbConfig.Item.UserName.AsNullableString(),
                    dsn = externalDbConfig.Item.DataSourceName,
                    sqldialect = externalDbConfig.Item.DbType.ToString(),
                    HasPassword = externalDbConfig.Item.Password.IsSome()
                };
            }

            return ret;
        }

        /// <summary>
        /// Update settings for actions journal
        /// </summary>
        [HttpPost]
        [AuthorizeAccessRoles(Policy = "AdminAccess")]
        public async Task<IActionResult> UpdateConfiguration([FromBody]ChangeJournalConfigurationRequestDto changeJournalConfigurationRequestDto)
        {
            // The current settings are read before the switch so a stored external password can be
            // carried over.
            var currentSettings = _journalSettingsResolver.ActionJournalSettings;

            SaveActionJournalSettingsRequest updateSettingsRequest;

            // Any JournalTarget value other than internalDb or odbc throws NotSupportedException,
            // and no retry or update happens.
            switch (changeJournalConfigurationRequestDto.JournalTarget)
            {
                case JournalTargetDto.internalDb:
                    updateSettingsRequest = new SaveActionJournalSettingsRequest(JournalDbConfiguration.Internal);
                    break;
                case JournalTargetDto.odbc:

                    // The dialect string must parse to a JournalExternalDbType member. With this
                    // overload Enum.TryParse is case-sensitive and also accepts numeric strings.
                    if (!Enum.TryParse(changeJournalConfigurationRequestDto.ExternalODBC.sqldialect,
                        out JournalExternalDbType sQLdialect))
                    {
                        throw new Exception("Dialect not supported");
                    }

                    var predefExternalDbConfig = currentSettings.AvailableConfigurations
                        .FirstOrDefault(x => x.IsExternal);

                    FSharpOption<string> passwordOption = null;

                    //this means the current password is preserved only when request contains the same account name as existing one
                    if (predefExternalDbConfig is JournalDbConfiguration.External ex)
                    {
                        var existingPassword = ex.Item.Password;
                        passwordOption = changeJournalConfigurationRequestDto.ExternalODBC.account == ex.Item.UserName.AsNullableString() &&
                                         string.IsNullOrEmpty(
                                             changeJournalConfigurationRequestDto.ExternalODBC.NewPassword)
                            ? existingPassword
                            : changeJournalConfigurationRequestDto.ExternalODBC.NewPassword;
                    }
                    else
                    {
                        // With no stored external configuration there is nothing to keep, so the
                        // request's password is always used.
                        passwordOption = changeJournalConfigurationRequestDto.ExternalODBC.NewPassword;
                    }

                    var newOdbcSettings =
                        JournalDbConfiguration.NewExternal(new JournalDbOdbcSettings(changeJournalConfigurationRequestDto.ExternalODBC.dsn,sQLdialect, changeJournalConfigurationRequestDto.ExternalODBC.account, passwordOption));

                    updateSettingsRequest = new SaveActionJournalSettingsRequest(newOdbcSettings);

                    break;
                default:
                    throw new NotSupportedException("Specified JournalTarget not supported");
            }

            // Any exception from RetryAsync skips the Update call below, so the resolver keeps its
            // old settings.
            await _actionsJournalService.RetryAsync(updateSettingsRequest, default);
            _journalSettingsResolver.Update(updateSettingsRequest);

            return NoContent();
        }
    }
}
