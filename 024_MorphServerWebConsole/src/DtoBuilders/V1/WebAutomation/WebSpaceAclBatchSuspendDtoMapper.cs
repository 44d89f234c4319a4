/*
 * Turns a space name and a batch-suspend request into a BatchSuspendWebSpaceAcl command. It wraps
 * the Ids in BatchAclIds and passes the suspension reason through
 * OptionExt.SomeIfNotNullOrWhiteSpace. A null space name or request throws.
 */
using System;
using Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

public static class WebSpaceAclBatchSuspendDtoMapper
{
    public static BatchSuspendWebSpaceAcl ToCommand(string spaceName, WebSpaceAclBatchSuspendRequestDto dto)
    {
        if (spaceName is null) throw new ArgumentNullException(nameof(spaceName));
        if (dto is null) throw new ArgumentNullException(nameof(dto));

        return new BatchSuspendWebSpaceAcl(
            spaceName, 
            new BatchAclIds(dto.Ids),
            OptionExt.SomeIfNotNullOrWhiteSpace(dto.SuspensionReason)
        );
    }
}
