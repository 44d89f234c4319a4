#nullable disable
namespace Morph.Server.FSLogic.Triggers.ListenerHost;

/// <summary>
/// GetResult rethrows the task's original exception, unlike Wait, which wraps it in
/// AggregateException.
/// </summary>
internal static class SyncBridge
{
    // Awaits a Task through Task.Run and blocks the calling thread until it
    // completes, rethrowing the task's exception (if any) synchronously.
    internal static void runSync(System.Threading.Tasks.Task t) => global::System.Threading.Tasks.Task.Run(() => t).GetAwaiter().GetResult();
}
