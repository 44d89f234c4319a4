/*
 * Maps a ServerJob to the short list-row DTO, giving its ID as a hyphenated GUID string, name,
 * schedule description and status text.
 */
using Morph.Server.Dto.V1.Jobs;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1 {
    internal static class JobListItemDtoBuilder {

        public static JobShortDto Build(ServerJob job)
        {
            return new JobShortDto
            {
                JobId = job.ID.ToString("D"),
                Name = job.ProjectName,
                ScheduleAsText = job.Schedule.Description,
                Status = job.Status.ToString(),
                StatusText = job.StatusText
            };
        }
    }
}
