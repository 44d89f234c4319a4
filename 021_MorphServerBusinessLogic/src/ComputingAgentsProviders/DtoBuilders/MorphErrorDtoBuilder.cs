/*
 * Converts MorphError objects to and from MorphErrorDto for RPC while keeping the parameter-error
 * subtype. ToDto first picks the DTO subtype and then fills the fields shared by all errors. It
 * passes exceptions and locations to ExceptionDtoBuilder and LocationDtoBuilder. ToModel reverses
 * this by pattern-matching on the DTO subtype, and two private switches map the parameter error
 * source enum, one for each direction.
 */
using System;
using Morph.AgentContracts.RPCModels;
using Morph.CSContracts.Errors;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class MorphErrorDtoBuilder
    {
        /// <summary>
        /// A null error throws here, whereas ToModel maps a null DTO to null.
        /// </summary>
        public static MorphErrorDto ToDto(MorphError error)
        {
            if (error == null)
                throw new ArgumentNullException(nameof(error));

            MorphErrorDto dto;
            // Only MorphParameterError gets a derived DTO with a parameter name and a source.
            // Every other MorphError becomes a plain MorphErrorDto.
            switch (error)
            {
                case MorphParameterError pError:
                    dto = new MorphParameterErrorDto()
                    {
                        ParameterName = pError.ParameterName,
                        ParameterErrorSource = ToErrorSourceDto(pError.ErrorSource),
                    };
                    break;
                default:
                    dto = new MorphErrorDto();
                    break;
            }

            // The shared fields are set after the switch so that both branches fill them the same
            // way.
            dto.Exception = ExceptionDtoBuilder.ToDto(error.Exception);
            dto.Location = LocationDtoBuilder.ToDto(error.Location);
            dto.Message = error.Message;
            dto.InnerMessages = error.InnerMessages;

            return dto;
        }

        /// <summary>
        /// Maps the three source values by name, and any other value throws NotSupportedException.
        /// </summary>
        private static MorphParameterErrorSourceDto ToErrorSourceDto(ParameterError.Source errorSource)
        {
            switch (errorSource)
            {
                case ParameterError.Source.Unspecified:
                    return MorphParameterErrorSourceDto.Unspecified;
                case ParameterError.Source.Validation:
                    return MorphParameterErrorSourceDto.Validation;
                case ParameterError.Source.Evaluation:
                    return MorphParameterErrorSourceDto.Evaluation;
                default:
                    throw new NotSupportedException("MorphParameterErrorSource not supported");
            }
        }

        public static MorphError? ToModel(MorphErrorDto? dto)
        {
            if (dto == null) 
                return null;

            // A parameter-error DTO is rebuilt as MorphParameterError with its name and its
            // source. Any other DTO becomes a base MorphError that carries only the shared fields.
            switch (dto)
            {
                case MorphParameterErrorDto pDto:
                    return new MorphParameterError(
                        dto.Message,
                        ExceptionDtoBuilder.ToModel(dto.Exception),
                        LocationDtoBuilder.ToModel(dto.Location),
                        dto.InnerMessages,
                        pDto.ParameterName,
                        ToErrorSourceModel(pDto.ParameterErrorSource));
                default:
                    return new MorphError(
                        dto.Message,
                        ExceptionDtoBuilder.ToModel(dto.Exception),
                        LocationDtoBuilder.ToModel(dto.Location),
                        dto.InnerMessages);
            }
        }

        /// <summary>
        /// Inverse of ToErrorSourceDto, so an unknown DTO value throws NotSupportedException.
        /// </summary>
        private static ParameterError.Source ToErrorSourceModel(
            MorphParameterErrorSourceDto parameterErrorSource)
        {
            switch (parameterErrorSource)
            {
                case MorphParameterErrorSourceDto.Unspecified:
                    return ParameterError.Source.Unspecified;
                case MorphParameterErrorSourceDto.Validation:
                    return ParameterError.Source.Validation;
                case MorphParameterErrorSourceDto.Evaluation:
                    return ParameterError.Source.Evaluation;
                default:
                    throw new NotSupportedException("Not supported type of MorphParameterErrorSourceDto");
            }
        }
    }
}
