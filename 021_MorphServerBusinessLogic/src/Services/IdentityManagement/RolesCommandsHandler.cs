/*
 * Creates, patches, deletes and backfills the roles of a space, each call working in its own
 * database scope that must be committed before its changes persist. Role names are checked against
 * a character regex and a reserved-name list before user-defined roles are written. Unique-name
 * constraint failures raised during writes are turned into RoleNameAlreadyUsed errors through the
 * per-command case tables. After a successful commit, role changes are announced as events on the
 * event bus pipe. RecreateMissingRolesAsync also sends awaited role-assignment commands through
 * that same pipe.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.IdentityManagement;
using Morph.Server.FSLogic.IdentityManagement.Executors;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement;

/// <summary>
/// Every public operation here opens a fresh scope from the shared context, so no repository state
/// is carried between calls.
/// </summary>
public class RolesCommandsHandler : CommandsHandlerBase, IRolesCommandsHandler
{
    /// <summary>
    /// Queues role events after commits, and sends the awaitable assignment commands that
    /// RecreateMissingRolesAsync waits on.
    /// </summary>
    private readonly IEventBusPipe<RolesCommandsHandler> _eventBusPipe;
    private readonly IIdentityManagementDbContext _dbContext;
    public const string RoleNameDefault = "Default";
    public const string RoleNameAnonymous = "Anonymous";
    public const string RoleNameSystem = "System";

    /// <summary>
    /// Compared case-insensitively in ValidateUserDefinedRoleName, so "default" or "SYSTEM" are
    /// refused as user-defined names just as "Default" is.
    /// </summary>
    public readonly string[] RestrictedUserDefinedRoleNames = [RoleNameDefault, RoleNameSystem, RoleNameAnonymous];

    /// <summary>
    /// A match means the name is rejected. It matches any of + , | ~ ; tab or a quote character, an
    /// empty or whitespace-only name, a leading +, 256 or more characters, or leading or trailing
    /// whitespace. For example, " Admin" and "a,b" match, while "Admin" does not.
    /// </summary>
    private System.Text.RegularExpressions.Regex _restrictedUserDefinedRoleNameRegex =
        new ("([\\+,|~;\\t'\"])|(^\\+.*$)|(^$)|(^.{256,}$)|(^\\+.+$)|(^\\s*$)|(^\\s.{1,}$)|(^.{1,}\\s$)",
            System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Each case pairs text fragments of a unique-constraint failure on scope, resource id and
    /// normalized name with a factory for the error to raise. The patch cases take the command and
    /// the patched content together, so the message shows the new name.
    /// </summary>
    private readonly ConstraintErrorCase<(PatchRole, RoleContent)>[] _patchRoleCases =
    [
        new(["UNIQUE constraint failed", "Scope", "ResourceId", "RoleNameNormalized"], (u, dbScope) =>
        {
            return new RoleNameAlreadyUsed($"Role '{u.Item2.name}' already exists.");
        })
    ];

    private readonly ConstraintErrorCase<CreateRole>[] _addRoleCases =
    [
        new(["UNIQUE constraint failed", "Scope", "ResourceId", "RoleNameNormalized"], (u, dbScope) =>
        {
            return new RoleNameAlreadyUsed($"Role '{u.content.name}' already exists.");
        })
    ];

    /// <summary>
    /// The system-role cases report their fixed name, because those commands carry no name of their
    /// own.
    /// </summary>
    private readonly ConstraintErrorCase<CreateADefaultRole>[] _addCreateADefaultRole =
    [
        new(["UNIQUE constraint failed", "Scope", "ResourceId", "RoleNameNormalized"], (u, dbScope) =>
        {
            return new RoleNameAlreadyUsed($"Role 'Default' already exists.");
        })
    ];

    private readonly ConstraintErrorCase<CreateAnAnonymousRole>[] _addCreateAnAnonymous =
    [
        new(["UNIQUE constraint failed", "Scope", "ResourceId", "RoleNameNormalized"], (u, dbScope) =>
        {
            return new RoleNameAlreadyUsed($"Role 'Anonymous' already exists.");
        })
    ];

    public RolesCommandsHandler(
        IEventBusPipe<RolesCommandsHandler> eventBusPipe,
        IIdentityManagementDbContext dbContext
    )
    {
        _eventBusPipe = eventBusPipe;
        _dbContext = dbContext;
    }

    public async Task<RoleEntity> CreateRoleAsync(
        InitiatorContext initiatorContext,
        CreateRole command,
        CancellationToken cancellationToken
    )
    {
        // The scope is disposed when the method exits, and nothing written through it persists
        // unless CommitAsync is reached.
        using var dbScope = _dbContext.CreateScope();

        var roleKind = RoleKind.UserDefined;
        // Validation runs before any repository access, so a bad name fails without touching the
        // database.
        ValidateUserDefinedRoleName(roleKind, command.content.name);
        var roleScope = RoleScope.ForSpace(command.spaceName);

        FSharpOption<RoleEntity> inheritedPermissionsEntity = FSharpOption<RoleEntity>.None;
        // When a source role is given, it is looked up within the same space scope. A missing id,
        // or one belonging to another space, throws InheritedRoleNotFound.
        if (command.initFromRole.IsSome())
        {
            var inheritedRoleId = command.initFromRole.Value;
            inheritedPermissionsEntity = dbScope.RolesRepository.GetById(roleScope, inheritedRoleId)
                .ValueOrRaiseExceptionAction(() =>
                {
                    return new InheritedRoleNotFound(inheritedRoleId);
                })
                .SomeIfNotNull();
        }

        // Only the permissions are copied from the source role, and the name and notes still come
        // from the command. Without a source role, the content is used unchanged.
        var contentToUse = inheritedPermissionsEntity
            .OptionMap(x => command.content.WithPermissions(x.PermissionsConfiguration))
            .DefaultValue(command.content);

        try
        {
            var addRoleDbCommand = new AddRoleDbCommand(
                RoleId.GenerateNew(),
                command.roleType,
                roleKind,
                roleScope,
                contentToUse);
            var resultEntity = dbScope.RolesRepository.AddRole(addRoleDbCommand);
            // The event is queued only after the commit succeeds, so a failed write emits no
            // RoleCreatedEvent.
            await dbScope.CommitAsync().ConfigureAwait(false);
            _eventBusPipe.EnqueueEvent(new RoleCreatedEvent(initiatorContext, command.spaceName, resultEntity));

            return resultEntity;
        }
        catch (Exception ex)
        {
            // Every exception, not only database ones, is passed to HandleSqlCases along with the
            // add-role cases, and whatever it returns is thrown.
            throw HandleSqlCases(ex, dbScope, command, this._addRoleCases);
        }
    }

    public async Task<bool> DeleteEntireSpaceRolesAsync(
        InitiatorContext initiatorContext,
        DeleteEntireSpaceRoles command,
        CancellationToken cancellationToken
    )
    {
        using var dbScope = _dbContext.CreateScope();

        var roleScope = RoleScope.ForSpace(command.spaceName);
        // Deletion is by scope alone, with no kind or assignment checks and no event. The method
        // returns true regardless of how many roles existed.
        dbScope.RolesRepository.DeleteAll(roleScope);

        await dbScope.CommitAsync().ConfigureAwait(false);

        return true;
    }

    public async Task<bool> DeleteRoleAsync(
        InitiatorContext initiatorContext,
        DeleteRole command,
        CancellationToken cancellationToken
    )
    {
        using var dbScope = _dbContext.CreateScope();

        var roleScope = RoleScope.ForSpace(command.spaceName);

        var roleOption = dbScope.RolesRepository.GetById(roleScope, command.roleId);
        // An unknown role gives false rather than an exception, unlike PatchRoleAsync, which
        // throws RoleNotFound.
        if (roleOption.IsNone())
            return false;
        
        var theRole = roleOption.Value;
        // System-default and anonymous roles are refused here, so a space keeps them.
        if (!theRole.RoleKind.Equals(RoleKind.UserDefined))
            throw new RoleGenericException($"Only user-defined roles can be deleted.");

        // A role that any assignment in the space references cannot be deleted, and nothing is
        // removed in that case.
        var assignments = dbScope.RoleAssignmentsRepository.GetAllByRoleScopeGrouped(roleScope);
        if(assignments.roleIds.Contains(theRole.RoleId))
            throw new RoleGenericException($"This role is assigned. Remove all assignments before deleting the role.");
        
        var deleteRoleOption = dbScope.RolesRepository.Delete(roleScope, command.roleId);
        // If the repository deletes nothing, the method returns false without committing.
        if (deleteRoleOption.IsNone())
            return false;

        await dbScope.CommitAsync().ConfigureAwait(false);

        _eventBusPipe.EnqueueEvent(new RoleDeletedEvent(initiatorContext, command.spaceName, deleteRoleOption.Value));

        return true;
    }


    public async Task<FSharpResult<RoleEntity, object>> PatchRoleAsync(
        InitiatorContext initiatorContext,
        PatchRole command,
        CancellationToken cancellationToken
    )
    {
        using var dbScope = _dbContext.CreateScope();

        var roleScope = RoleScope.ForSpace(command.spaceName);

        var roleOption = dbScope.RolesRepository.GetById(roleScope, command.roleId);
        if (roleOption.IsNone())
            throw new RoleNotFound(command.roleId);

        var originalRole = roleOption.Value;

        // The caller's patch function receives the stored role and returns either new content or
        // an error. An error is passed back as an Error result, with nothing written.
        var patchContentResult = command.patchAction(originalRole);
        if (patchContentResult.IsError)
            return FSharpResult<RoleEntity, object>.NewError(patchContentResult.ErrorValue);

        var patchContent = patchContentResult.ResultValue;
        // System roles may be patched only if the name stays the same. ValidateUserDefinedRoleName
        // skips non-user-defined kinds, so their reserved names pass.
        if(!originalRole.RoleKind.Equals(RoleKind.UserDefined) && patchContent.name != originalRole.RoleName)
            throw new RoleGenericException($"Non user-defined roles can't be renamed");
        ValidateUserDefinedRoleName(originalRole.RoleKind, patchContent.name);

        try
        {
            var updateRoleDbCommand = new UpdateRoleDbCommand(command.roleId, roleScope, patchContent);
            var updatedRole = dbScope.RolesRepository.Update(updateRoleDbCommand);
            await dbScope.CommitAsync().ConfigureAwait(false);

            _eventBusPipe.EnqueueEvent(
                new RoleUpdatedEvent(initiatorContext, command.spaceName, originalRole, updatedRole));

            return FSharpResult<RoleEntity, object>.NewOk(updatedRole);
        }
        catch (Exception ex)
        {
            // The tuple carries the patched content, so a duplicate-name error quotes the name the
            // caller tried to set.
            throw HandleSqlCases(ex, dbScope, (command, patchContent), _patchRoleCases);
        }
    }

    public async Task<RoleEntity[]> RecreateMissingRolesAsync(
        InitiatorContext initiatorContext,
        RecreateMissingRoles command,
        CancellationToken cancellationToken
    )
    {
        using var dbScope = _dbContext.CreateScope();

        var roleScope = RoleScope.ForSpace(command.spaceName);
        // Existing roles are loaded once and identified by RoleKind, not by name, so a
        // user-defined role named like a system role would not count.
        var existingRoles = dbScope.RolesRepository.GetAllByRoleScope(roleScope);
        var createdRoles = new List<RoleEntity>();

        //create default if missing
        var defaultRole = existingRoles.FirstOrDefault(x => x.RoleKind.Equals(RoleKind.SystemDefault));
        // The Default role is created with full permissions only when no system-default role
        // exists, so repeated calls do not duplicate it.
        if (defaultRole is null)
        {
            defaultRole = CreateDefaultRoleEntity(roleScope, dbScope.RolesRepository);
            createdRoles.Add(defaultRole);
        }

        //create anonymous role if missing
        var anonymousServerRole = existingRoles.FirstOrDefault(x => x.RoleKind.Equals(RoleKind.Anonymous));
        // The anonymous role is added only while anonymous access is enabled. An existing
        // anonymous role is left in place even if access has since been turned off.
        if (command.accessConfig.AllowAnonymousAccess && anonymousServerRole is null)
        {
            anonymousServerRole = CreateAnonymousRole(roleScope, dbScope.RolesRepository);
            createdRoles.Add(anonymousServerRole);
        }

        // One commit covers both possible inserts, and created events are queued only after it
        // succeeds.
        await dbScope.CommitAsync().ConfigureAwait(false);
        createdRoles.ForEach(createdRole =>
            _eventBusPipe.EnqueueEvent(new RoleCreatedEvent(initiatorContext, command.spaceName, createdRole)));

        // A missing previous config counts as "not allowed". For example, prev None and now
        // allowed assigns the legacy user, while prev allowed and now allowed does not.
        if (!command.prevAccessConfig.OptionMap(x => x.AllowPwdProtectedAccess).DefaultValue(false) &&
            command.accessConfig.AllowPwdProtectedAccess)
        {
            var assignSpacePwdLegacyUserCommand = new SetUserRoleAssignmentAwaitableCommand(initiatorContext,
                new SetUserRoleAssignment(WellKnownUserId.SpacePwdLegacy, [defaultRole.RoleId], command.spaceName,
                    IsExclusive: true),
                cancellationToken);
            // The legacy space-password user gets exclusive assignment to the Default role, and
            // this is awaited before the System user is handled.
            await _eventBusPipe.AwaitEvent(assignSpacePwdLegacyUserCommand).ConfigureAwait(false);
        }

        // This runs on every call, even when nothing was created. defaultRole is never null here,
        // because it was either found or created above.
        var assignSystemDefaultUserCommand = new SetUserRoleAssignmentAwaitableCommand(initiatorContext,
            new SetUserRoleAssignment(WellKnownUserId.System, [defaultRole.RoleId], command.spaceName,
                IsExclusive: true),
            cancellationToken);
        await _eventBusPipe.AwaitEvent(assignSystemDefaultUserCommand).ConfigureAwait(false);

        return createdRoles.ToArray();
    }

    /// <summary>
    /// Uses the fixed Default name with no name validation and queues no event, unlike
    /// CreateRoleAsync.
    /// </summary>
    public async Task<RoleEntity> CreateADefaultRoleAsync(
        InitiatorContext initiatorContext,
        CreateADefaultRole command,
        CancellationToken cancellationToken
    )
    {
        using var dbScope = _dbContext.CreateScope();

        var content = new RoleContent(RoleNameDefault, command.notes, command.permissions);
        var roleScope = RoleScope.ForSpace(command.spaceName);

        try
        {
            var addRoleDbCommand = new AddRoleDbCommand(
                RoleId.GenerateNew(),
                RoleType.Regular,
                RoleKind.SystemDefault,
                roleScope,
                content);
            var resultEntity = dbScope.RolesRepository.AddRole(addRoleDbCommand);
            await dbScope.CommitAsync().ConfigureAwait(false);

            return resultEntity;
        }
        catch (Exception ex)
        {
            throw HandleSqlCases(ex, dbScope, command, this._addCreateADefaultRole);
        }
    }
            
    /// <summary>
    /// Mirrors CreateADefaultRoleAsync with the Anonymous kind and name, and likewise queues no
    /// event.
    /// </summary>
    public async Task<RoleEntity> CreateAnAnonymousRoleAsync(
        InitiatorContext initiatorContext,
        CreateAnAnonymousRole command,
        CancellationToken cancellationToken
    )
    {
        using var dbScope = _dbContext.CreateScope();

        var content = new RoleContent(RoleNameAnonymous, command.notes, command.permissions);
        var roleScope = RoleScope.ForSpace(command.spaceName);

        try
        {
            var addRoleDbCommand = new AddRoleDbCommand(
                RoleId.GenerateNew(),
                RoleType.Regular,
                RoleKind.Anonymous,
                roleScope,
                content);
            var resultEntity = dbScope.RolesRepository.AddRole(addRoleDbCommand);
            await dbScope.CommitAsync().ConfigureAwait(false);

            return resultEntity;
        }
        catch (Exception ex)
        {
            throw HandleSqlCases(ex, dbScope, command, this._addCreateAnAnonymous);
        }
    }

    /// <summary>
    /// Writes through the given repository without committing, so the caller's scope commit is what
    /// persists the role.
    /// </summary>
    private static RoleEntity CreateAnonymousRole(RoleScope roleScope, IRolesRepository rolesRepository)
    {
        if (roleScope is null) throw new ArgumentNullException(nameof(roleScope));
        if (rolesRepository is null) throw new ArgumentNullException(nameof(rolesRepository));

        // The anonymous role starts with no notes and no permissions.
        var content = new RoleContent(RoleNameAnonymous, FSharpOption<string>.None,
            SpaceRolePermissionsConfiguration.None());
        var addRoleDbCommand = new AddRoleDbCommand(
            RoleId.GenerateNew(),
            RoleType.Regular,
            RoleKind.Anonymous,
            roleScope,
            content);
        return rolesRepository.AddRole(addRoleDbCommand);
    }

    private static RoleEntity CreateDefaultRoleEntity(RoleScope roleScope, IRolesRepository rolesRepository)
    {
        if (roleScope is null) throw new ArgumentNullException(nameof(roleScope));
        if (rolesRepository is null) throw new ArgumentNullException(nameof(rolesRepository));

        // The default role starts with every permission allowed.
        var content = new RoleContent(RoleNameDefault, FSharpOption<string>.None,
            SpaceRolePermissionsConfiguration.AllowAll());
        var addRoleDbCommand = new AddRoleDbCommand(
            RoleId.GenerateNew(),
            RoleType.Regular,
            RoleKind.SystemDefault,
            roleScope,
            content);
        return rolesRepository.AddRole(addRoleDbCommand);
    }

    private void ValidateUserDefinedRoleName(RoleKind roleKind, string roleName)
    {
        // Non-user-defined kinds are not checked at all, which lets the system roles keep their
        // reserved names.
        if (roleKind.IsUserDefined)
        {
            if (_restrictedUserDefinedRoleNameRegex.IsMatch(roleName))
                throw new WrongRoleNameValue(
                    "A role name can't start with a space and can't contain plus (+), comma(,), semicolon (;), tab, pipe (|), and tilde (~).");
            
            // This is checked after the regex, so a reserved name containing no forbidden
            // characters still fails here.
            if(RestrictedUserDefinedRoleNames.Contains(roleName, StringComparer.InvariantCultureIgnoreCase))
                throw new WrongRoleNameValue(
                    $"It's a reserved role name and can't be used.");
        }
    }
}
