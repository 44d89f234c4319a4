/*
 * Maps each run-session state between the model and the DTO, one case to one matching case, across
 * seven states. Five of the states carry no data and are simply recreated. Failure converts its
 * errors through MorphErrorDtoBuilder, and Success converts its payload through
 * RunSessionStateSuccessPayloadDataDtoBuilder. Any subtype not listed throws
 * NotSupportedException.
 */
using System;
using System.Linq;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class RunSessionStateModelDtoBuilder
    {
        public static RunSessionStateModelDto ToDto(RunSessionStateModel model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            // Null Errors on a Failure become an empty list, so the DTO's Errors property is never
            // null.
            return model switch
            {
                RunSessionStateModel.Aborted _ => new RunSessionStateModelDto.Aborted(),
                RunSessionStateModel.Canceled _ => new RunSessionStateModelDto.Canceled(),
                RunSessionStateModel.Cancelling _ => new RunSessionStateModelDto.Cancelling(),
                RunSessionStateModel.Failure failure => new RunSessionStateModelDto.Failure
                    {
                        Errors = failure.Errors?.Select(MorphErrorDtoBuilder.ToDto).ToList() ?? new System.Collections.Generic.List<MorphErrorDto>()
                    },
                RunSessionStateModel.NeverStarted _ => new RunSessionStateModelDto.NeverStarted(),
                RunSessionStateModel.Running _ => new RunSessionStateModelDto.Running(),
                RunSessionStateModel.Success success => new RunSessionStateModelDto.Success(RunSessionStateSuccessPayloadDataDtoBuilder.ToDto(success.Payload)),
                _ => throw new NotSupportedException()
            };
        }
        internal static RunSessionStateModel ToModel(RunSessionStateModelDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            // The reverse direction applies the same rule: a Failure DTO without an error list
            // yields a Failure with an empty MorphError array, not null.
            return dto switch
            {
                RunSessionStateModelDto.Aborted _ => new RunSessionStateModel.Aborted(),
                RunSessionStateModelDto.Canceled _ => new RunSessionStateModel.Canceled(),
                RunSessionStateModelDto.Cancelling _ => new RunSessionStateModel.Cancelling(),
                RunSessionStateModelDto.Failure failure => new RunSessionStateModel.Failure( failure.Errors?.Select(MorphErrorDtoBuilder.ToModel).ToArray() ?? Array.Empty<MorphError>()),
                RunSessionStateModelDto.NeverStarted _ => new RunSessionStateModel.NeverStarted(),
                RunSessionStateModelDto.Running _ => new RunSessionStateModel.Running(),
                RunSessionStateModelDto.Success success => new RunSessionStateModel.Success(RunSessionStateSuccessPayloadDataDtoBuilder.ToModel(success.Payload)),
                _ => throw new NotSupportedException()
            };
        }
    }
}
