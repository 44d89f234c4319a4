/*
 * Builds the result DTO that is reported for a completed web task.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using Morph.Server.FSLogic.Models.WebTasks;
    using Morph.WebHook.ApiModels.WebTask;

    internal static class WebTaskExecutionsApiClientDtoMapper
    {
        internal static WebTaskResultDto ToDto(WebTaskExecutionCompletedResult model)
        {
            // Only the PlainText case carries a message, so any other result kind is sent with
            // Message null.
            if (model is WebTaskExecutionCompletedResult.PlainText data)
            {
                return new WebTaskResultDto { Message = data._message };
            }

            return new WebTaskResultDto { Message = null };
        }
    }
}
