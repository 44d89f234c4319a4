/*
 * Carries what a job log view needs (job and space names, trigger token, parameter count and
 * whether deleting the log is allowed) and turns it into JSON through JsonHelper.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class JobLogViewModel
    {
        public JobLogViewModel( bool canDeleteLog)
        {
            CanDeleteLog = canDeleteLog;
        }

        public string JobId { get; set; } = string.Empty;

        public string SpaceName { get; set; } = string.Empty;

        public bool CanDeleteLog { get; set; }

        public string JobTriggerToken { get; set; }

        public int ParametersCount { get; set; }

        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
