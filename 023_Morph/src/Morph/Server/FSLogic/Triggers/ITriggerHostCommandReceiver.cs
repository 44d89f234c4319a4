using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers.HostedExecutors
{
  /// <summary>
  /// Takes the commands the server sends to the trigger host of a computing agent (the agent's
  /// SendCommand call, the in-process agent's trigger host calls); the caller waits for no outcome.
  /// </summary>
  public interface ITriggerHostCommandReceiver
  {
    void ReceiveMessage(TriggerHostCommandData command);
  }
}
