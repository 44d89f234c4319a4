/*
 * Maps a run-session parameter between the engine model and its RPC transfer object by name and
 * value, rejecting null in either direction with ArgumentNullException.
 */
using System;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.Engine.RunSession;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class AssignedParameterDtoBuilder
    {
        public static AssignedParameterDto ToDto(AssignedParameter model)
        {
            if (model is null)
                throw new ArgumentNullException(nameof(model));

            var dto = new AssignedParameterDto
            {
                Name = model.Name,
                Value = model.Value
            };

            return dto;
        }

        public static AssignedParameter ToModel(AssignedParameterDto dto)
        {
            if (dto is null)
                throw new ArgumentNullException(nameof(dto));

            // The engine type is built through its constructor, which takes the name and then the
            // value.
            return new AssignedParameter(dto.Name, dto.Value);
        }
    }
}
