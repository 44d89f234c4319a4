/*
 * Converts single web space ACL entries between request DTOs, commands and response DTOs. Add and
 * update requests become commands, with the role converted through
 * WebSpaceAclRoleDtoMapper.ToModel. ToDto renders an ACL item with its gateway id, email, state,
 * role, and a list of restrictions derived from its state.
 */
using System;
using System.Collections.Generic;
using Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

public static class WebSpaceAclItemDtoMapper
{
    #region Native map - DTO to model

    public static AddWebSpaceAclEmail ToAddWebSpaceAclEmailCommand(string spaceName, WebSpaceAclItemAddRequestDto requestDto)
    {
        if (spaceName is null) throw new ArgumentNullException(nameof(spaceName));
        if (requestDto is null) throw new ArgumentNullException(nameof(requestDto));

        var data = new AddWebSpaceAclEmailData(
            requestDto.Email,
            WebSpaceAclRoleDtoMapper.ToModel(requestDto.Role)
        );
        
        return new AddWebSpaceAclEmail(spaceName, data);
    }
    
    /// <summary>
    /// The update command carries only the role. The entry is identified by aclId, and its email
    /// cannot be changed through this path.
    /// </summary>
    public static UpdateWebSpaceAclEmail ToUpdateWebSpaceAclEmailCommand(
        string spaceName, string aclId, WebSpaceAclItemUpdateRequestDto requestDto)
    {
        if (spaceName is null) throw new ArgumentNullException(nameof(spaceName));
        if (aclId is null) throw new ArgumentNullException(nameof(aclId));
        if (requestDto is null) throw new ArgumentNullException(nameof(requestDto));
        
        var data = new UpdateWebSpaceAclEmailData(WebSpaceAclRoleDtoMapper.ToModel(requestDto.Role));
        return new UpdateWebSpaceAclEmail(spaceName, aclId, data);
    }
    
    #endregion

    #region Native map - model to DTO
    
    public static WebSpaceAclItemDto ToDto(WebSpaceAclItem aclItem)
    {
        if (aclItem is null) throw new ArgumentNullException(nameof(aclItem));

        // The DTO Id is the gateway ACL id. Restrictions is left as a lazy sequence produced by
        // Compose.
        var dto = new WebSpaceAclItemDto
        {
            Id = aclItem.GatewayAclId,
            Email = aclItem.Identity.Email,
            State = ToStateDto(aclItem.State),
            Role = WebSpaceAclRoleDtoMapper.ToDto(aclItem.Role),
            Restrictions = Compose(aclItem)
        };

        return dto;
    }

    /// <summary>
    /// Compose is an iterator, so its null check runs on first enumeration rather than at the call.
    /// It yields at most two entries in a fixed order, suspension first and then domain block. For
    /// example, a user both suspended and domain-blocked gets two entries, and a user with neither
    /// gets an empty list.
    /// </summary>
    private static IEnumerable<WebSpaceUserRestrictionDto> Compose(WebSpaceAclItem aclItem)
    {
        if (aclItem is null) throw new ArgumentNullException(nameof(aclItem));

        // The reason comes from the item's optional suspension reason, flattened to a plain
        // string.
        if (aclItem.State.IsSuspended)
            yield return new WebSpaceUserRestrictionDto
            {
                Reason = OptionExt.NoneAsEmptyString(aclItem.State.SuspensionReason),
                Type = WebSpaceUserRestrictionTypeDto.UserSuspended
            };
            
        // A domain block carries no reason text, so Reason is always empty here.
        if (aclItem.State.IsBlockedByDomain)
            yield return new WebSpaceUserRestrictionDto
            {
                Reason = string.Empty,
                Type = WebSpaceUserRestrictionTypeDto.EmailDomainBlock
            };
    }

    /// <summary>
    /// Only suspension affects the state. A user blocked by domain but not suspended reports
    /// Active, and only its Restrictions show the block.
    /// </summary>
    private static WebSpaceUserStateDto ToStateDto(WebSpaceUserState aclItemState)
    {
        if (aclItemState.IsSuspended)
            return WebSpaceUserStateDto.Suspended;
            
        return WebSpaceUserStateDto.Active;
    }

    #endregion
}
