/*
 * Copies a RAM usage model into its API DTO field by field, adding a Bytes suffix to the two
 * memory counts, and rejects a null model with ArgumentNullException.
 */
using System;
using Morph.Server.Dto.V1.Server;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class ComputerRamUsageDtoBuilder
    {
        public static ComputerRamUsageDto ToDto(ComputerRAMUsage model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));

            return new ComputerRamUsageDto
            {
                AvailPhysBytes = model.AvailPhys,
                TotalPhysBytes = model.TotalPhys,
                FreePhysMemPercent = model.FreePhysMemPercent
            };
        }
    }
}
