using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.WebHooks
{
  public interface IWebTaskExecutionFeedbackChannel
  {
    void RequestFinalization(GatewayWebTaskExecutionFqn request);
  }
}
