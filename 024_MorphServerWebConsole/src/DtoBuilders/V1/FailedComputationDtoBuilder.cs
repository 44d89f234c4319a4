/*
 * Builds a FailedComputationDto from a FailedComputation. It reuses the shared builders for the
 * event source, initiator context and project details, and the result-code serializer for the
 * outcome.
 */
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.Computations;
using Morph.Server.FSLogic.ActionsJournal;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class FailedComputationDtoBuilder
    {
        public static FailedComputationDto ToDto(FailedComputation failedComputation)
        {
            if (failedComputation == null) throw new ArgumentNullException("failedComputation");

            // The serializer splits the computation result into a result code and its data;
            // ErrorsCount is taken from that data's Length, not from a separate counter.
            var (resultCode, result) = ComputationResultCodeSerializer.GetResultCodeAndData(failedComputation.ComputationResult);
            return new FailedComputationDto
            {
                Result = resultCode,
                ComputationId = failedComputation.ComputationId,
                ErrorsCount = result.Length,
                EventSource = RunSessionSourceDtoBuilder.ToDto(failedComputation.EventSource),
                InitiatorContext = InitiatorContextDtoBuilder.ToDto(failedComputation.InitiatorContext),
                JournalEntryId = failedComputation.JournalEntryId.ToString(),
                ProjectDetails = ProjectDetailsInfoDtoBuilder.ToDto(failedComputation.ProjectDetails),
                FinishedTime = failedComputation.FinishedTime,
            };
        }
    }
}
