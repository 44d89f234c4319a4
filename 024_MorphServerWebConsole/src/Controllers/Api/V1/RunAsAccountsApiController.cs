/*
 * Serves the admin endpoints under api/v1/admin/runasaccounts for listing, inspecting, creating,
 * reconfiguring, restarting and deleting run-as accounts, handing each operation to the injected
 * IRunAsAccountsManager. The four GET endpoints allow access without a licence and only read data.
 * Every POST and DELETE passes the current initiator context to the manager, which is why
 * RequireInitiatorContextAttribute is applied to the class. A route Guid becomes a RunAsAccountRef
 * through FromId, and a failed TryGetById gives a NotFound response. Create and ChangePassword
 * turn known credential exceptions into field-level bad-argument errors, and Delete refuses while
 * any space is still bound to the account.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using mpCore = Morph.Server.FSLogic.Models;
using dto = Morph.Server.Dto.V1.Admin.RunAsAccounts;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/admin/runasaccounts")]
    [AuthorizeAccessRoles(Policy = AccessPolicies.AdminAccess)]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class RunAsAccountsApiController : BaseApiController
    {
        /// <summary>
        /// Owns account lookup and every state change; the controller only maps requests and
        /// results.
        /// </summary>
        private readonly IRunAsAccountsManager _runAsAccountsManager;
        /// <summary>
        /// Supplies the InitiatorContext passed to each mutating manager call.
        /// </summary>
        private readonly ICurrentInitiatorContext _currentContext;

        public RunAsAccountsApiController(IRunAsAccountsManager runAsAccountsManager, ICurrentInitiatorContext currentContext)
        {
            _runAsAccountsManager = runAsAccountsManager;
            _currentContext = currentContext;
        }

        [HttpGet]
        [AllowNoLicenceAccess]
        public IActionResult GetRunAsAccountsList()
        {
            var runAsAccounts = _runAsAccountsManager.GetAll();
            // Each account becomes a list item with its short visible name and the string-token
            // form of its reference, not the raw Guid.
            var result = new dto.RunAsAccountsListDto
            {
                Values = runAsAccounts
                    .Select(x => new dto.RunAsAccountListItemDto
                    {
                        DisplayName = x.ShortVisibleName,
                        RunAsAccountStringToken = x.RunAsAccountRef.ToStringToken() 
                    })
                    .ToList()
            };

            return Ok(result);
        }

        [AllowNoLicenceAccess]
        [HttpGet("dashboard")]
        public IActionResult Dashboard([FromServices] Morph.Server.BusinessLogic.Services.IRunAsAccountsDashboardService runAsAccountsDashboardService)
        {
            // The dashboard service builds the state, and the DTO builder only converts it.
            var accountsState = RunAsAccountDtoBuilder.ToDto(runAsAccountsDashboardService.GetDashboard());
            return Ok(accountsState);
        }
        
        [AllowNoLicenceAccess]
        [HttpGet("{id:guid}")]
        public IActionResult Get([FromServices] IAgentsOrchestrator agentsOrchestrator, Guid id)
        {
            // Details are built only after TryGetById succeeds; an unknown id falls through to the
            // NotFound response below.
            if(_runAsAccountsManager.TryGetById(RunAsAccountRef.FromId(id), out mpCore.RunAsAccount runAsAccount))
            {
                // The boolean result is ignored, and SomeIfNotNull turns a null agent into an
                // empty optional. Details are still returned when no agent is found for the
                // account's AgentInstanceId.
                agentsOrchestrator.TryFindAgent(runAsAccount.AgentInstanceId, out IComputingAgent? agent);

                var dto = RunAsAccountDtoBuilder.ToDetailsDto(runAsAccount, 
                    agent.SomeIfNotNull());
                
                return Ok(dto);
            }

            return ErrorResponseBuilder.NotFound("Worker not found");
        }

        [AllowNoLicenceAccess]
        [HttpGet("{id:guid}/spaces")]
        public IActionResult GetSpaces([FromServices] BusinessLogic.Interfaces.ISpacesManager spacesManager, [FromServices] FSLogic.Interfaces.ISpaceTasksService spaceTasksService, Guid id)
        {
            if(_runAsAccountsManager.TryGetById(RunAsAccountRef.FromId(id), out mpCore.RunAsAccount? runAsAccount))
            {
                // Spaces are matched by comparing their security's RunAsAccountRef with the
                // account's reference. They are sorted by normalized name and materialized once
                // before being handed to the builder.
                var spaces = spacesManager.Spaces
                    .Where(x => x.SpaceSecurity.RunAsAccountRef == runAsAccount.RunAsAccountRef)
                    .OrderBy(x => x.NameNormalized)
                    .ToArray();
                    
                var dto = RunAsAccountDtoBuilder.ToDto(spaceTasksService, runAsAccount, spaces);
                
                return Ok(dto);
            }

            return ErrorResponseBuilder.NotFound("Account not found");
        }

        [HttpPost]
        public async Task<IActionResult> Create([FromBody] dto.RunAsAccountCreateRequestDto request)
        {
            try
            {
                // The Windows account name is trimmed, but the password is passed unchanged, so
                // any spaces in it are kept.
                var credentials = new WindowsAccountCredentials(request.WindowsAccount.Trim(), request.Password);
                // A null, empty or whitespace-only label is sent as an empty optional rather than
                // as text.
                var account = await _runAsAccountsManager.CreateNewAndStartAsync(_currentContext.InitiatorContext, RunAsAccountCredentials.NewWindowsAccountCredentials(credentials), request.Label.SomeIfNotNullOrWhiteSpace());
                var result = new dto.RunAsAccountCreateResponseDto
                {
                    RunAsAccountId = account.Id,
                    Name = account.FullVisibleName
                };
                    
                return Ok(result);
            }
            catch (RunAsAccountWrongWindowsIdentity e)
            {
                // A rejected Windows identity is reported against the WindowsAccount field.
                // Exceptions not caught here propagate out of the action.
                return ErrorResponseBuilder.BadArguments(new FieldError("WindowsAccount", e.Message, FieldErrorType.ValueIsIncorrect));
            }
            catch (RunAsAccountWrongPasswordOrMisconfigured e)
            {
                // A bad password or misconfiguration is reported against the Password field, using
                // the exception message.
                return ErrorResponseBuilder.BadArguments(new FieldError("Password", e.Message, FieldErrorType.ValueIsIncorrect));
            }
        }
        
        [HttpPost("{id:guid}/password")]
        public async Task<IActionResult> ChangePassword(Guid id, [FromBody] dto.RunAsAccountChangePasswordRequestDto requestDto)
        {
            try
            {
                // Returns 204 once the manager accepts the new password. Only
                // RunAsAccountWrongPasswordOrMisconfigured becomes a field error.
                await _runAsAccountsManager.ChangePassword(_currentContext.InitiatorContext, RunAsAccountRef.FromId(id), password: requestDto.Password);
                return NoContent();
            }
            catch (RunAsAccountWrongPasswordOrMisconfigured e)
            {
                return ErrorResponseBuilder.BadArguments(new FieldError("Password", e.Message, FieldErrorType.ValueIsIncorrect));
            }
        }
        
        [HttpPost("{id:guid}/changeLabel")]
        public async Task<IActionResult> ChangeLabel(Guid id, [FromBody] dto.RunAsAccountChangeLabelRequestDto requestDto)
        {
            // As in Create, a blank label is passed as an empty optional.
            await _runAsAccountsManager.ChangeLabel(_currentContext.InitiatorContext, RunAsAccountRef.FromId(id), requestDto.Label.SomeIfNotNullOrWhiteSpace())
                .ConfigureAwait(false);
            return NoContent();
        }

        [HttpPost("{id:guid}/memoryLimit")]
        public async Task<IActionResult> SetMemoryLimit(Guid id, [FromBody] dto.MemoryLimitDto requestDto)
        {
            // The memory-limit DTO is converted to the manager's configuration model before the
            // call.
            await _runAsAccountsManager.ChangeMemoryLimit(_currentContext.InitiatorContext, RunAsAccountRef.FromId(id), configuration: 
                WorkerMemoryLimitDtoDtoBuilder.ToModel(requestDto));
            return NoContent();
        }
        
        [HttpPost("{id:guid}/troubleshooting")]
        public async Task<IActionResult> SetTroubleShooting(Guid id, [FromBody] dto.TroubleshootingDto requestDto)
        {
            // The troubleshooting DTO is converted to the manager's configuration model before the
            // call.
            await _runAsAccountsManager.ChangeTroubleshooting(_currentContext.InitiatorContext, RunAsAccountRef.FromId(id), configuration: 
                WorkerTroubleShootingDtoBuilder.ToModel(requestDto));
            return NoContent();
        }

        [HttpPost("{id:guid}/recycle")]
        public IActionResult Recycle(Guid id)
        {
            // Recycle is called synchronously, and its result isn't inspected, so 204 follows
            // straight after the call.
            _runAsAccountsManager.Recycle(_currentContext.InitiatorContext, RunAsAccountRef.FromId(id));
            return NoContent();
        }
        
        [HttpPost("{id:guid}/start")]
        public async Task<IActionResult> Start(Guid id)
        {
            // The start endpoint maps to RestartFailedAccountAsync.
            await _runAsAccountsManager.RestartFailedAccountAsync(_currentContext.InitiatorContext, RunAsAccountRef.FromId(id));
            return NoContent();
        }
        
        [HttpDelete("{id:guid}")]
        public async Task<IActionResult> Delete([FromServices] BusinessLogic.Interfaces.ISpacesManager spacesManager, Guid id)
        {
            // One reference serves the lookup, the space check and the delete.
            var accountRef = RunAsAccountRef.FromId(id);
            if(_runAsAccountsManager.TryGetById(accountRef, out mpCore.RunAsAccount? runAsAccount))
            {
                // Deletion is blocked with a Conflict response while any space still uses this
                // account; the message names the account by its full visible name.
                if(spacesManager.Spaces.Any(x => x.SpaceSecurity.RunAsAccountRef == accountRef))
                {
                    return ErrorResponseBuilder.Conflict($"There are spaces that attached to account '{runAsAccount.FullVisibleName}'");
                }
                
                await _runAsAccountsManager.DeleteAccount(_currentContext.InitiatorContext, accountRef)
                    .ConfigureAwait(false);
                return NoContent();
            }

            return ErrorResponseBuilder.NotFound("Account not found");
        }
    }
}
