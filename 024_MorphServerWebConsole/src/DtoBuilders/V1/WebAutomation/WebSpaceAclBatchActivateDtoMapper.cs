/*
 * Turns a space name and a batch-activate request into a BatchActivateWebSpaceAcl command,
 * wrapping the request's Ids in BatchAclIds. A null space name or request throws
 * ArgumentNullException.
 */
using System;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

public static class WebSpaceAclBatchActivateDtoMapper
{
    public static BatchActivateWebSpaceAcl ToCommand(string spaceName, WebSpaceAclBatchActivateRequestDto dto)
    {
        if (spaceName is null) throw new ArgumentNullException(nameof(spaceName));
        if (dto is null) throw new ArgumentNullException(nameof(dto));

        return new BatchActivateWebSpaceAcl(
            spaceName, 
            new BatchAclIds(dto.Ids)
        );
    }
}
