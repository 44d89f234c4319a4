/*
 * Wraps an array of ACL items in a list DTO, converting each item through
 * WebSpaceAclItemDtoMapper.ToDto. A null array throws, a null element throws from ToDto, and an
 * empty array gives empty Values.
 */
using System;
using System.Linq;
using Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

public static class WebSpaceAclListDtoMapper
{
    public static WebSpaceAclListDto ToDto(WebSpaceAclItem[] aclItems)
    {
        if (aclItems is null) throw new ArgumentNullException(nameof(aclItems));
        
        return new WebSpaceAclListDto
        {
            Values = aclItems.Select(WebSpaceAclItemDtoMapper.ToDto).ToArray()
        };
    }
}
