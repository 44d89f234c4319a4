using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers.HostedExecutors;

namespace Morph.Server.FSLogic.Triggers.Executors;

/// <summary>
/// The command queue of the trigger host: commands the server sends (ReceiveMessage, EnqueueCommand)
/// are queued and run one after another by the command loop, in the order they came.
/// </summary>
public partial class TriggerExecutorsHostingService : ITriggerExecutorsHostingService, ITriggerHostCommandReceiver
{
  private readonly Channel<TriggerHostCommandData> _commands = Channel.CreateUnbounded<TriggerHostCommandData>(
    new UnboundedChannelOptions { SingleReader = true });

  public void EnqueueCommand(TriggerHostCommandData command)
  {
    if (command == null) throw new ArgumentNullException(nameof(command));
    _commands.Writer.TryWrite(command);
  }

  public void ReceiveMessage(TriggerHostCommandData command)
  {
    EnqueueCommand(command);
  }

  public Task StopAsync()
  {
    return StopAsync(CancellationToken.None);
  }

  /// <summary>
  /// A command that fails is logged and the loop goes on with the next one.
  /// </summary>
  private async Task ProcessCommandsAsync(CancellationToken ct)
  {
    try
    {
      while (true)
      {
        TriggerHostCommandData command = await _commands.Reader.ReadAsync(ct).ConfigureAwait(false);
        try
        {
          await ProcessCommandAsync(command).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
          logger.LogError(ex, "Trigger host command {CommandId} failed", command.CommandId.AsString());
        }
      }
    }
    catch (OperationCanceledException)
    {
    }
  }
}
