/*
 * Result of failing executions in bulk: counts of those failed and not failed, plus an all-failed
 * flag.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public class WebTaskExecutionsFailResponse
    {

        public int FailedSuccessfully { get; set; }

        public int NotFailed { get; set; }
        
        public bool AllExecutionsFailed { get; set; }
    }
}
