using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers.HostedExecutors
{
  public interface ITriggerExecutorsHostingService
  {
    /// <summary>
    /// Enqueuing is synchronous and returns nothing, so a caller learns no outcome of the command
    /// from this call.
    /// </summary>
    void EnqueueCommand(TriggerHostCommandData command);
    Task StartAsync(CancellationToken ct);
    Task StopAsync();
  }
}
