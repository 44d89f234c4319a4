/*
 * Processes the current dispatcher's pending work synchronously, then returns.
 */
using System.Windows.Threading;

namespace Morph.CSContracts;

public static class DispatcherUtils
{
    public static void DoEvents()
    {
        try
        {
            var dt = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(goc), dt);
            // The nested loop runs until the Background-priority callback clears Continue, so
            // higher-priority queued work runs first; any exception is swallowed.
            Dispatcher.PushFrame(dt);
        }
        catch
        {
        }
    }

    private static object goc(object f)
    {
        ((DispatcherFrame)f).Continue = false;

        return null;
    }
}
