/*
 * Maps triggers in both directions. It asynchronously turns a create request for a task in a space
 * into a source configuration, and it turns a stored trigger model plus segments into a DTO.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public interface ITriggerDtoMapper
{
    Task<TriggerSourceConfiguration> CreateTriggerConfiguration(Guid taskId, CreateTriggerRequestBaseDto dto,
        IServerSpace serverSpace);

    TriggerBaseDto ToDto(TriggerSegmentDto segments, TriggerDataModel model);
}
