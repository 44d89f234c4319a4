/*
 * Converts role entities to role DTOs and back: ToDto builds the read view and fills Notes and
 * Permissions only when the caller's segment flags ask for them, ToUpdateDto builds an update
 * request from an entity, and ToContentData turns such a request into role content. Permissions go
 * through RolePermissionsConfigurationDtoBuilder in both directions, and the role kind through
 * RoleKindDtoBuilder.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.IdentityManagement.Roles;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Roles;

public static class RoleDtoBuilder
{
    /// <summary>
    /// Id, signature validity, name, kind and type are always set, and kind conversion throws for a
    /// kind that is not anonymous, system default or user defined.
    /// </summary>
    public static RoleDto ToDto(Morph.Server.FSLogic.Models.IdentitiesEntities.RoleEntity item, RoleSegmentDto segments)
    {
        if (item is null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        var roleDto =
           new RoleDto
           {
               RoleId = item.RoleId.AsString(),
               IsSignatureValid = item.State.IsSignatureValid(),
               Name = item.RoleName,
               RoleKind = RoleKindDtoBuilder.ToDto(item.RoleKind),
               RoleType = RoleTypeDtoBuilder.ToDto(item.RoleType),
           };

        // Each optional segment is checked on its own, so a segments value carrying both flags
        // fills both fields.
        if (segments.HasFlag(RoleSegmentDto.Notes))
        {
            roleDto.Notes = item.Notes.NoneAsEmptyString();
        }

        if (segments.HasFlag(RoleSegmentDto.Permissions))
        {
            roleDto.Permissions = RolePermissionsConfigurationDtoBuilder.ToDto(item.PermissionsConfiguration);
        }

        return roleDto;
    }


    public static RoleUpdateRequestDto ToUpdateDto(Morph.Server.FSLogic.Models.IdentitiesEntities.RoleEntity roleEntity)
    {
        var dto =
            new RoleUpdateRequestDto
            {
                Name = roleEntity.RoleName,
                Notes = roleEntity.Notes.NoneAsEmptyString(),
                Permissions = RolePermissionsConfigurationDtoBuilder.ToDto(roleEntity.PermissionsConfiguration)
            };

        return dto;
    }

    /// <summary>
    /// Name goes through TrimmedOrEmptyString and Notes through SomeTrimmed, and a request with no
    /// Permissions yields content with an empty permission set.
    /// </summary>
    public static Morph.Server.FSLogic.Models.IdentitiesEntities.RoleContent ToContentData(RoleUpdateRequestDto dto)
    {
        if (dto is null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        var content =
            new Morph.Server.FSLogic.Models.IdentitiesEntities.RoleContent(
                dto.Name.TrimmedOrEmptyString(),
                dto.Notes.SomeTrimmed(),
                RolePermissionsConfigurationDtoBuilder.ToModel(dto.Permissions));

        return content;
    }
}
