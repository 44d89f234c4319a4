/*
 * Copies a worker's identifying GUID and label from the journal model section into its DTO,
 * rejecting a null section.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1;

using System;

using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic.Models;

public static class WorkerDetailsDtoBuilder
{
    public static WorkerDetailsSectionDto ToDto(WorkerDetailsSection workerDetails)
    {
        if (workerDetails == null)
        {
            throw new ArgumentNullException(nameof(workerDetails));
        }

        return new Morph.Server.Dto.V1.Journal.WorkerDetailsSectionDto
        {
            WorkerGuid = workerDetails.WorkerGuid,
            WorkerLabel = workerDetails.WorkerLabel
        };
    }
}
