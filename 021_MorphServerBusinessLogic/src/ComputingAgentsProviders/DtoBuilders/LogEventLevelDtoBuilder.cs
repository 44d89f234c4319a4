/*
 * Translates a Serilog event level into the LogEventLevelDto member of the same name, one case for
 * each level from Fatal to Verbose.
 */
using System;
using Morph.AgentContracts.RPCModels.LogEvents;
using Serilog.Events;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class LogEventLevelDtoBuilder
    {
        public static LogEventLevelDto ToDto(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.Fatal: 
                    return LogEventLevelDto.Fatal;
                case LogEventLevel.Error: 
                    return LogEventLevelDto.Error;
                case LogEventLevel.Warning: 
                    return LogEventLevelDto.Warning;
                case LogEventLevel.Information: 
                    return LogEventLevelDto.Information;
                case LogEventLevel.Debug: 
                    return LogEventLevelDto.Debug;
                case LogEventLevel.Verbose: 
                    return LogEventLevelDto.Verbose;
                // Reached only for a value outside the six named levels, such as an integer cast
                // to LogEventLevel, which throws NotSupportedException instead of picking a level.
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
