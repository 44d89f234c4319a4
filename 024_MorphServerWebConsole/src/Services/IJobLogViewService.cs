/*
 * Contract building a log DTO for one job in a space, with an optional fields string that defaults
 * to null.
 */
using Morph.Server.Dto.V1.Logs;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Services
{
    public interface IJobLogViewService
    {
		JobLogDto GetForJob(IServerSpace space, ServerJob job, string fields = null);
	}
}
