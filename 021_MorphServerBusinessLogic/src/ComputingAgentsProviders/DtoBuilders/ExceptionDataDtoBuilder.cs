/*
 * Turns an exception and its chain of inner exceptions into nested ExceptionDataDto objects,
 * giving null for a null exception.
 */
using System;
using Morph.AgentContracts.RPCModels.LogEvents;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class ExceptionDataDtoBuilder
{
    /// <summary>
    /// Returns nullable exception DTO and not all its fields surfaced for simplicity.
    /// </summary>
    public static ExceptionDataDto ToDtoNullable(Exception exception)
    {
        if (exception == null)
        {
            return null;
        }

        // ExceptionType takes the short type name without namespace, e.g. "ArgumentException".
        return new ExceptionDataDto()
        {
            ExceptionType = exception.GetType().Name,
            Message = exception.Message,
            Source = exception.Source,
            StackTrace = exception.StackTrace,
            InnerException = exception.InnerException != null? ToDtoNullable(exception.InnerException) : null,
        };
    }
}
