/*
 * Turns a space's aggregated role-assignment query result into ACL assignment DTOs, one line DTO
 * per result line. For each line, assigned roles are converted without optional segments, and role
 * entries are appended for role ids that could not be found. The identity is mapped by its subtype
 * to a user, system account or group container, and the permitted actions are picked by identity
 * kind. Missing users and groups become containers built from their ids alone. The injected IdP
 * definition resolver is used only when converting user groups.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.IdentityManagement.AclIdentity;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Groups;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Roles;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UserAccounts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.SpaceAclAssignments;

public class SpaceAclAssignmentsDtoBuilder
{
    /// <summary>
    /// These arrays are shared static instances that BuildActionsDto returns by reference, so every
    /// line with the same permitted actions holds the same array. Changing one in place would
    /// change it for all lines.
    /// </summary>
    private static readonly SpaceAclAssignmentActionDto[] _allActions =
    {
        SpaceAclAssignmentActionDto.Update,
        SpaceAclAssignmentActionDto.Delete,
        SpaceAclAssignmentActionDto.View
    };

    private static readonly SpaceAclAssignmentActionDto[] _updateAndViewActions =
    {
        SpaceAclAssignmentActionDto.Update,
        SpaceAclAssignmentActionDto.View,
    };

    private static readonly SpaceAclAssignmentActionDto[] _viewActions =
    {
        SpaceAclAssignmentActionDto.View,
    };

    private static readonly SpaceAclAssignmentActionDto[] _deleteActions =
    {
        SpaceAclAssignmentActionDto.Delete,
    };

    private readonly IIdPDefinitionResolver _idPDefinitionResolver;

    public SpaceAclAssignmentsDtoBuilder(IIdPDefinitionResolver idPDefinitionResolver)
    {
        // A null resolver is rejected here, so group conversion later can rely on it.
        _idPDefinitionResolver = idPDefinitionResolver ?? throw new ArgumentNullException(nameof(idPDefinitionResolver));
    }

    public SpaceAclAssignmentsDto ToDto(QuerySpaceAggregatedRoleAssignmentsResult spaceAggregatedRoleAssignmentsResult)
    {
        if (spaceAggregatedRoleAssignmentsResult is null)
        {
            throw new ArgumentNullException(nameof(spaceAggregatedRoleAssignmentsResult));
        }

        // Values keeps the line order of the query result.
        return new SpaceAclAssignmentsDto { Values = spaceAggregatedRoleAssignmentsResult.lines.Select(ToDto).ToArray() };
    }

    public SpaceAclAssignmentLineDto ToDto(AggregatedRoleAssignmentsResultLine line)
    {
        if (line is null)
        {
            throw new ArgumentNullException(nameof(line));
        }

        // Roles are converted with the default (zero) segments value, so Notes and Permissions are
        // filled only where HasFlag matches zero. The result is built as a list so that entries
        // for missing roles can be appended.
        var roles =
            line
            .assignedRoles
            .Select(x => RoleDtoBuilder.ToDto(x, default))
            .ToList();

        // Missing-role entries go after the assigned roles, so two assigned roles and one missing
        // id give three roles, with the missing one last.
        AddMissingRoles(roles, line.missingRoleIds);

        // The initializer runs in written order, so a null identity reaches ToIdentityDto first
        // and fails there with NotSupportedException from its default case before BuildActionsDto
        // sees it. Inherited roles get no entries for missing ids.
        return new SpaceAclAssignmentLineDto
        {
            Roles = roles.ToArray(),
            Identity = ToIdentityDto(line.identity),
            IsSignatureValid = line.isSignatureValid,
            AddedOn = line.firstlyAssignedOn.AsNullable(),
            InheritedRoles = line.inheritedRoles.Select(x => RoleDtoBuilder.ToDto(x, default)).ToArray(),
            Actions = BuildActionsDto(line.identity),
        };
    }

    private SpaceAclAssignmentActionDto[] BuildActionsDto(RoleAssignmentsResultLineIdentity lineIdentity)
    {
        if (lineIdentity is null)
        {
            throw new ArgumentNullException(nameof(lineIdentity));
        }

        // Actions are chosen by identity subtype: real users and groups get all actions, while
        // missing users and groups can only be deleted. For system accounts the actions depend on
        // their user kind.
        switch (lineIdentity)
        {
            case RoleAssignmentsResultLineIdentity.User user:
                return _allActions;
            case RoleAssignmentsResultLineIdentity.SystemAccount sa:
                {
                    // User kinds are tested in the order anonymous, regular, system, then legacy.
                    // An anonymous account can only be viewed, and a kind matching none of these
                    // throws NotImplementedException.
                    var kind = sa.Item.UserKind;

                    if (kind.IsAnonymous)
                    {
                        return _viewActions;
                    }
                    if (kind.IsRegular)
                    {
                        return _allActions;
                    }
                    if (kind.IsSystem)
                    {
                        return _updateAndViewActions;   // cannot delete the "System" user
                    }
                    if (kind.IsPwdSpaceLegacy)
                    {
                        return _allActions; // just show the legacy user with all actions available
                    }
                    throw new NotImplementedException();
                }
            case RoleAssignmentsResultLineIdentity.UserGroup:
                return _allActions;
            case RoleAssignmentsResultLineIdentity.MissingUser:
                return _deleteActions;
            case RoleAssignmentsResultLineIdentity.MissingUserGroup:
                return _deleteActions;
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Each missing id becomes a role entry that uses the id as both id and name, carries the note
    /// Missing role and an invalid signature, and is typed as a user-defined legacy role.
    /// </summary>
    private void AddMissingRoles(List<Dto.V1.IdentityManagement.Roles.RoleDto> roles, Morph.Server.FSLogic.Models.RoleId[] missingRoleIds)
    {
        if (roles is null)
        {
            throw new ArgumentNullException(nameof(roles));
        }

        if (missingRoleIds is null)
        {
            throw new ArgumentNullException(nameof(missingRoleIds));
        }

        foreach (var item in missingRoleIds)
        {
            roles.Add(new Dto.V1.IdentityManagement.Roles.RoleDto
            {
                Notes = "Missing role",
                IsSignatureValid = false,
                RoleId = item.AsString(),
                Name = item.AsString(),
                RoleKind = Dto.V1.IdentityManagement.RoleKindDto.UserDefined,
                RoleType = Dto.V1.IdentityManagement.RoleTypeDto.Legacy
            });
        }
    }


    /// <summary>
    /// User and system account lines are both converted with UserAccountDtoBuilder but wrapped in
    /// different container types, so the container alone tells the two apart. A null or unknown
    /// identity falls to the default case and throws.
    /// </summary>
    private AclIdentityContainerDto ToIdentityDto(RoleAssignmentsResultLineIdentity identity)
    {
        switch (identity)
        {
            case RoleAssignmentsResultLineIdentity.User user:
                {
                    var userDto = UserAccountDtoBuilder.ToDto(user.Item);

                    return new AclUserIdentityContainerDto(userDto);
                }

            case RoleAssignmentsResultLineIdentity.SystemAccount systemAccount:
                {
                    var userDto = UserAccountDtoBuilder.ToDto(systemAccount.Item);

                    return new AclSystemAccountIdentityContainerDto(userDto);
                }

            case RoleAssignmentsResultLineIdentity.UserGroup userGroup:
                {
                    var groupDto = UserGroupDtoBuilder.ToDto(userGroup.Item, _idPDefinitionResolver);

                    return new AclGroupIdentityContainerDto(groupDto);
                }

            case RoleAssignmentsResultLineIdentity.MissingUser missingUser:
                {
                    return MissingUserContainer(missingUser.userId);
                }

            case RoleAssignmentsResultLineIdentity.MissingUserGroup missingUserGroup:
                {
                    return MissingGroupContainer(missingUserGroup.userGroupId);
                }

            default:
                throw new NotSupportedException($"Not supported type of {nameof(RoleAssignmentsResultLineIdentity)}");
        };
    }

    /// <summary>
    /// Builds a group entry from the id alone: the id serves as display name and group id, the IdP
    /// is the well-known unknown one, the signature is marked invalid, and the state is Valid.
    /// </summary>
    private static AclGroupIdentityContainerDto MissingGroupContainer(Morph.Server.FSLogic.Models.UserGroupId userGroupId)
    {
        if (userGroupId is null)
        {
            throw new ArgumentNullException(nameof(userGroupId));
        }

        return new AclGroupIdentityContainerDto(new Dto.V1.IdentityManagement.Groups.UserGroupDto
        {
            Notes = "Missing group",
            IsSignatureValid = false,
            DisplayName = userGroupId.AsString(),
            GroupId = userGroupId.AsString(),
            IdPDefinition = new Dto.V1.IdentityManagement.IdPDefinitionDto
            {
                IdPId = Morph.Server.FSLogic.Models.WellKnownIdPId.UnknownIdPId.AsString(),
                IdPDisplayName = "Unknown",
                IdPType = Dto.V1.IdentityManagement.IdPTypeDto.Unknown
            },
            UserGroupState = Dto.V1.IdentityManagement.UserGroupStateDto.Valid,
        });
    }

    /// <summary>
    /// Builds a user entry from the id alone, using it as id, full name and user name. The entry
    /// has an empty email, no last sign-in, a regular user kind, an invalid signature and Valid
    /// state.
    /// </summary>
    private static AclUserIdentityContainerDto MissingUserContainer(Morph.Server.FSLogic.Models.UserId userId)
    {
        if (userId is null)
        {
            throw new ArgumentNullException(nameof(userId));
        }

        return new AclUserIdentityContainerDto(new Dto.V1.IdentityManagement.Users.UserAccountDto
        {
            Notes = "Missing user",
            IsSignatureValid = false,
            UserId = userId.AsString(),
            Email = string.Empty,
            FullName = userId.AsString(),
            UserName = userId.AsString(),
            LastSignin = null,
            UserAccountState = Dto.V1.IdentityManagement.UserAccountStateDto.Valid,
            UserKind = Dto.V1.IdentityManagement.UserKindDto.Regular,
        });
    }
}
