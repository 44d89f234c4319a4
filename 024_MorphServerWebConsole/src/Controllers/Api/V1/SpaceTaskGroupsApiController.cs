/*
 * Serves an HTTP API for one space that lists that space's task groups and lets a caller move a
 * group up or down, rename it or delete it. Every action takes the space from the current context
 * and authorizes the initiator against it before touching the space's task repository, which it
 * reaches through the tasks service. Listing needs the list operation, and every change needs the
 * manage operation. Changing actions enqueue bus events only after the repository call returns,
 * and turn a TaskGroupsException into a malformed-value error on "group". Both Challenge overrides
 * check whether tasks are disabled before deferring to the base controller.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.Dto.V1;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Events;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using System.Threading.Tasks;
using System.Threading;
using IAuthorizationService = Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces.IAuthorizationService;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Controller for managing task groups.
    /// </summary>
    [Route("api/v1/space/{spaceid}/task-groups")]
    [TrackRecentSection(TrackedFeature.Tasks)]
    public class SpaceTaskGroupsApiController : FeatureBaseApiController
    {
        #region ctor

        /// <summary>
        /// Supplies the space and the initiator; the initiator is used both for authorization and
        /// as the author recorded in every enqueued event.
        /// </summary>
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        /// <summary>
        /// Changes reach other listeners only through events enqueued here, after the repository
        /// has applied the change.
        /// </summary>
        private readonly IEventBusPipe<SpaceTaskGroupsApiController> _eventBusPipe;
        private readonly ISpaceTasksService _spaceTasksService;

        public SpaceTaskGroupsApiController(ICurrentContext currentContext, IAuthorizationService authorizationService,
            IEventBusPipe<SpaceTaskGroupsApiController> eventBusPipe, ISpaceTasksService spaceTasksService)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _eventBusPipe = eventBusPipe;
            _spaceTasksService = spaceTasksService;
        }

        #endregion

        /// <summary>
        /// Returns the list of task groups.
        /// </summary>
        [HttpGet]
        [AllowNoLicenceAccess]
        [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
        [EnableCors("RunTasks")]
        public async Task<IActionResult> List(CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;

            // Authorization runs before the repository is read, so a refused caller never gets
            // group data.
            var authorizationResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                    new SpaceResource(space), TaskGroupsOperations.TaskGroupsList, cancellationToken);
            if (!authorizationResult.Succeeded)
            {
                // Goes through the Challenge override below, so a space with tasks disabled gets
                // "Tasks are disabled." instead of this message.
                return Challenge(_currentContext, "Tasks listing is forbidden.");
            }

            // The reply reflects the repository's groups at this moment, mapped to DTOs; nothing
            // is cached, and the response-cache attribute forbids storing it.
            var groups = TaskGroupsDtoMapper.ToDto(_spaceTasksService.GetTaskRepository(space).SpaceTasks.SpaceTaskGroups);

            return Ok(groups);
        }

        /// <summary>
        /// Moves up the requested task group
        /// </summary>
        [HttpPost("move-up")]
        public async Task<IActionResult> MoveUp([FromQuery] string group, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            // Parsing sits outside the try block, so an exception raised here is not turned into
            // the malformed-value reply below.
            var groupName = JobGroupName.NewFromString(group);

            var authorizationResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                    new SpaceResource(space), TaskGroupsOperations.TaskGroupsManage, cancellationToken);
            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, "Task groups manage is forbidden.");
            }

            try
            {
                // MoveGroupUp returns the resulting group list, which is passed on in the event
                // rather than returned to the caller.
                var groups = _spaceTasksService.GetTaskRepository(space).SpaceTasks.MoveGroupUp(groupName);

                _eventBusPipe.EnqueueEvent(new TaskGroupsMultipleChangesEvent(_currentContext.InitiatorContext, space, groups));

                // The reply is 204 with no body, so a client must list again to see the new order.
                return NoContent();
            }
            catch (TaskGroupsException ex)
            {
                // Any TaskGroupsException from the repository is reported as a malformed value of
                // the "group" query parameter.
                return ErrorResponseBuilder.MalformedValue("group", ex.Message);
            }
        }

        /// <summary>
        /// Renames the requested task group
        /// </summary>
        [HttpPost("rename")]
        public async Task<IActionResult> Rename([FromQuery] string group, [FromBody] TaskGroupRenameRequestDto requestDto, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var groupName = JobGroupName.NewFromString(group);
            // Both the current and the new name are parsed before authorization and outside the
            // try block.
            var newGroupName = JobGroupName.NewFromString(requestDto.NewGroupName);

            var authorizationResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                    new SpaceResource(space), TaskGroupsOperations.TaskGroupsManage, cancellationToken);
            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, "Task groups manage is forbidden.");
            }

            try
            {
                // RenameGroup returns the new group list together with the tasks it changed; each
                // changed task gets its own event.
                var (groupsDto, updatedTasks) = _spaceTasksService.GetTaskRepository(space).SpaceTasks.RenameGroup(groupName, newGroupName);

                // Per-task events are enqueued before the group-list event here, while Delete
                // enqueues them in the opposite order.
                foreach(var updatedTask in updatedTasks)
                {
                    _eventBusPipe.EnqueueEvent(new TaskGroupChangedChangedEvent(_currentContext.InitiatorContext, space, updatedTask.ID));
                }
                
                _eventBusPipe.EnqueueEvent(new TaskGroupsMultipleChangesEvent(_currentContext.InitiatorContext, space, groupsDto));

                return NoContent();
            }
            catch (TaskGroupsException ex)
            {
                // A failure caused by either the old or the new name is still reported under
                // "group", not under the body field.
                return ErrorResponseBuilder.MalformedValue("group", ex.Message);
            }
        }

        /// <summary>
        /// Moves down the requested task group
        /// </summary>
        [HttpPost("move-down")]
        public async Task<IActionResult> MoveDown([FromQuery] string group, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var groupName = JobGroupName.NewFromString(group);

            var authorizationResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                    new SpaceResource(space), TaskGroupsOperations.TaskGroupsManage, cancellationToken);
            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, "Task groups manage is forbidden.");
            }

            try
            {
                // Mirrors MoveUp: the repository returns the reordered groups, and they go into a
                // single multiple-changes event.
                var groups = _spaceTasksService.GetTaskRepository(space).SpaceTasks.MoveGroupDown(groupName);
                _eventBusPipe.EnqueueEvent(new TaskGroupsMultipleChangesEvent(_currentContext.InitiatorContext, space, groups));

                return NoContent();
            }
            catch (TaskGroupsException ex)
            {
                return ErrorResponseBuilder.MalformedValue("group", ex.Message);
            }
        }

        /// <summary>
        /// Deletes the requested task group
        /// </summary>
        /// <param name="group">Identification label of the group.</param>
        [HttpDelete("")]
        public async Task<IActionResult> Delete([FromQuery] string group, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var groupName = JobGroupName.NewFromString(group);

            var authorizationResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                    new SpaceResource(space), TaskGroupsOperations.TaskGroupsManage, cancellationToken);
            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, "Task groups deletion is forbidden.");
            }

            try
            {
                // DeleteGroup reports success separately from throwing, together with the
                // remaining groups and the tasks it changed.
                var (isSuccessful, groups, updatedTasks) = _spaceTasksService.GetTaskRepository(space).SpaceTasks.DeleteGroup(groupName);

                // When isSuccessful is false, no event is enqueued, yet the caller still receives
                // 204, the same as on success.
                if (isSuccessful)
                {
                    // Here the group-list event goes out first, followed by one event for each
                    // task that was changed.
                    _eventBusPipe.EnqueueEvent(new TaskGroupsMultipleChangesEvent(_currentContext.InitiatorContext, space, groups));

                    foreach (var updatedTask in updatedTasks)
                    {
                        _eventBusPipe.EnqueueEvent(new TaskGroupChangedChangedEvent(_currentContext.InitiatorContext, space, updatedTask.ID));
                    }
                }

                return NoContent();
            }
            catch (TaskGroupsException ex)
            {
                return ErrorResponseBuilder.MalformedValue("group", ex.Message);
            }
        }

        /// <summary>
        /// Replaces every denial in this controller: if the space's tasks feature is disabled, the
        /// reply is always "Tasks are disabled." and forbiddenMessage is ignored; otherwise the
        /// base controller decides the response.
        /// </summary>
        protected override IActionResult Challenge(ICurrentContext currentContext, string forbiddenMessage)
        {
            if(!currentContext.Space.SpaceFeatures.Tasks.IsEnabled)
            {
                return ErrorResponseBuilder.Forbidden("Tasks are disabled.");
            }

            return base.Challenge(currentContext, forbiddenMessage);
        }

        /// <summary>
        /// The overload without a message follows the same rule, so callers of either overload see
        /// the same reply when tasks are disabled.
        /// </summary>
        protected override IActionResult Challenge(ICurrentContext currentContext)
        {
            if (!currentContext.Space.SpaceFeatures.Tasks.IsEnabled)
            {
                return ErrorResponseBuilder.Forbidden("Tasks are disabled.");
            }

            return base.Challenge(currentContext);
        }
    }
}
