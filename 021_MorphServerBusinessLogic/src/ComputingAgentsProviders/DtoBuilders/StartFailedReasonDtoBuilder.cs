using System;
using System.Linq;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.FSLogic.Models;
using StartFailedReasonDto = Morph.AgentContracts.RPCModels.RunSessions.StartFailedReasonDto;
using StartFailedReasonModel = Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession.StartFailedReason;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    /// <summary>
    /// Provides methods for converting between <see cref="StartFailedReasonDto"/> and <see cref="StartFailedReason"/>.
    /// </summary>
    public static class StartFailedReasonDtoBuilder
    {
        /// <summary>
        /// Converts a <see cref="StartFailedReasonDto"/> into a <see cref="StartFailedReasonModel"/>.
        /// </summary>
        /// <param name="dto">The data transfer object representing the reason for failure to start.</param>
        /// <returns>A strongly-typed <see cref="StartFailedReasonModel"/> corresponding to the given DTO.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="dto"/> is <c>null</c>.</exception>
        /// <exception cref="NotSupportedException">Thrown when the DTO type is unsupported.</exception>
        public static StartFailedReasonModel ToModel(StartFailedReasonDto dto)
        {
            if (dto == null)
                throw new ArgumentNullException(nameof(dto));

            return dto switch
            {
                StartFailedReasonDto.Cancelled => new StartFailedReasonModel.Cancelled(),
                StartFailedReasonDto.Failure failure => new StartFailedReasonModel.Failure(
                    failure.Errors?.Select(MorphErrorDtoBuilder.ToModel)?.ToArray() ?? Array.Empty<MorphError>()),
                _ => throw new NotSupportedException("Not supported StartFailedReason")
            };
        }

        /// <summary>
        /// Converts a <see cref="StartFailedReasonModel"/> into a <see cref="StartFailedReasonDto"/>.
        /// </summary>
        /// <param name="model">The model representing the reason for failure to start.</param>
        /// <returns>A <see cref="StartFailedReasonDto"/> corresponding to the given model.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="model"/> is <c>null</c>.</exception>
        /// <exception cref="NotSupportedException">Thrown when the model type is unsupported.</exception>
        public static StartFailedReasonDto ToDto(StartFailedReasonModel model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            return model switch
            {
                StartFailedReasonModel.Cancelled => new StartFailedReasonDto.Cancelled(),
                StartFailedReasonModel.Failure failure => new StartFailedReasonDto.Failure()
                {
                    Errors = failure.Errors?.Select(MorphErrorDtoBuilder.ToDto)?.ToArray() ?? []
                },
                _ => throw new NotSupportedException("Not supported StartFailedReason")
            };
        }
    }
}
