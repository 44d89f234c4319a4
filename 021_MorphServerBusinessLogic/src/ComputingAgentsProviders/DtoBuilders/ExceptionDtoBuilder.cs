using System;
using Morph.AgentContracts.RPCModels;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class ExceptionDtoBuilder
    {
        /// <summary>
        /// Converts a DTO received over the remote link back into an exception.
        /// </summary>
        public static Exception ToModel(ExceptionDto dto)
        {
            if (dto == null)
            {
                return null;
            }

            // Only the message is carried over. ExceptionType is dropped, so callers always get a
            // plain Exception.
            return new Exception(dto.Message);
        }

        /// <summary>
        /// Converts a local error exception into a DTO representation for sending it over the remote link. 
        /// </summary>
        public static ExceptionDto ToDto(Exception ex)
        {
            if (ex == null)
            {
                return null;
            }

            // Uses the full type name, whereas ExceptionDataDtoBuilder sends the short name.
            return new ExceptionDto
            {
                ExceptionType = ex.GetType().FullName,
                Message = ex.Message
            };
        }
    }
}
