/*
 * Turns a synchronous sequence into an async one that gives its thread back through Task.Yield at
 * most about once per interval, so a long enumeration does not hold a thread the whole time.
 */
namespace Morph.CSContracts.Util;

public static class AsyncEnumerableExtensions
{
    public static readonly TimeSpan DefaultYieldInterval = TimeSpan.FromMilliseconds(30);

    public static async IAsyncEnumerable<T> WithPeriodicYield<T>(
        this IEnumerable<T> source,
        TimeSpan? interval = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation]
        CancellationToken cancellationToken = default)
    {
        var yieldMillis = (long)(interval ?? DefaultYieldInterval).TotalMilliseconds;
        var lastYieldTick = Environment.TickCount64;

        foreach (var item in source)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var now = Environment.TickCount64;
            // With the default 30 ms, an item read 45 ms after the last yield causes a yield and
            // one read 10 ms after does not; a zero interval yields before every item.
            if (now - lastYieldTick >= yieldMillis)
            {
                lastYieldTick = now;
                await Task.Yield();
            }

            yield return item;
        }
    }
}
