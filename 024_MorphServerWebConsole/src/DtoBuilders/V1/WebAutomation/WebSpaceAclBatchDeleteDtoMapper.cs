/*
 * Turns a space name and a batch-delete request into a BatchDeleteWebSpaceAcl command, wrapping
 * the request's Ids in BatchAclIds. A null space name or request throws ArgumentNullException.
 */
using System;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

public static class WebSpaceAclBatchDeleteDtoMapper
{
    public static BatchDeleteWebSpaceAcl ToCommand(string spaceName, WebSpaceAclBatchDeleteRequestDto dto)
    {
        if (spaceName is null) throw new ArgumentNullException(nameof(spaceName));
        if (dto is null) throw new ArgumentNullException(nameof(dto));

        return new BatchDeleteWebSpaceAcl(
            spaceName, 
            new BatchAclIds(dto.Ids)
        );
    }
}
