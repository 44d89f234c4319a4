/*
 * Turns a job execution error into a workflow error result; a null error, or one without a
 * location, yields empty strings instead of throwing.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1;

using Morph.CSContracts.Errors;
using Morph.Server.Dto.V1.WorkflowResults;

public static class WorkflowResultErrorBuilder
{
    public static WorkflowErrorResultInfo JobExecutionErrorToDto(Error error)
    {
        var dto = new WorkflowErrorResultInfo();

        dto.Description = error?.Message ?? string.Empty;
        dto.Location = error?.Location?.Description ?? string.Empty;

        return dto;
    }
}
