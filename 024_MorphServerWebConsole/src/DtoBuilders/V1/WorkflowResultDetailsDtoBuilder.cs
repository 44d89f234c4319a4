/*
 * Extension method that turns a workflow execution result into its result DTO, deriving the result
 * code and error list from the computation result through ComputationResultCodeSerializer.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1;

using System;
using System.Linq;

using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.Computations;
using Morph.Server.FSLogic.ActionsJournal;

public static class WorkflowResultDetailsDtoBuilder
{
    public static WorkflowResultDetailsDto ToDto(this WorkflowExecutionResult model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        (string resultCode, var errors) = ComputationResultCodeSerializer.GetResultCodeAndData(model.ComputationResult);

        // JournalEntryUrl is left null, and the entry id is sent as text.
        var ret = new WorkflowResultDetailsDto
        {
            FinishedTime = model.FinishedTime,
            JournalEntryUrl = null,
            JournalEntryId = model.JournalEntryId.ToString(),
            SpaceName = model.SpaceName,
            Result = resultCode
        };

        if (errors != null)
        {
            // Errors stays unset when the serializer returns no error list. Each location is its
            // description plus a trailing comma, so an error without a location gets just ",".
            ret.Errors = errors.Select(x => new WorkflowResultErrorInfoDto
            {
                Description = x.Message,
                Location = x.Location?.Description + ",",
            }).ToList();
        }

        return ret;
    }
}
