/*
 * Converts the diagnostic log setting between its model form and the RPC transfer object. Only two
 * cases are supported: disabled, and flushing to an info file at a full path. Any other subtype
 * throws NotSupportedException in either direction.
 */
using System;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class DiagnosticLogConfigurationDtoBuilder
    {
        public static DiagnosticLog ToModel(DiagnosticLogConfigurationDto dto)
        {
            if (dto is null)
                throw new ArgumentNullException(nameof(dto));

            switch (dto)
            {
                case DiagnosticLogConfigurationDtoDisabled:
                    return DiagnosticLog.Disabled;
                case DiagnosticLogConfigurationDtoFlushInfoFile fi:
                    return DiagnosticLog.NewFlushInfoFile(fi.FullFilePath);
                default:
                    throw new NotSupportedException();
            }
        }

        public static DiagnosticLogConfigurationDto ToDto(DiagnosticLog model)
        {
            if (model is null)
                throw new ArgumentNullException(nameof(model));

            // The loop body either returns or throws, so it runs at most once and acts as an if; a
            // disabled model skips it and falls through to the disabled DTO.
            DiagnosticLog m = model;
            while(!m.IsDisabled)
            {
                switch (m)
                {
                    case DiagnosticLog.FlushInfoFile fi:
                        return new DiagnosticLogConfigurationDtoFlushInfoFile(fi.fullFilePath);
                    default:
                        throw new NotSupportedException();
                }
            }

            return new DiagnosticLogConfigurationDtoDisabled();
        }
    }
}
