/*
 * Keeps the six most recently visited space and feature pairs, newest first. A version counter
 * lets readers copy the buffer without a lock. Each write makes the version odd in BeginWrite and
 * even again in BumpVersion, and every exit path of a write calls both once. Snapshot retries its
 * copy while the version is odd or changes during the copy.
 */
using System;
using System.Threading;

namespace Morph.Server.BusinessLogic.Services.UsageTracker;

public sealed class RecentSectionCollection
{
    private const int Capacity = 6;
    private static readonly TimeSpan ReplaceWindow = TimeSpan.FromSeconds(10);

    private RecentSectionItem[] _buf = new RecentSectionItem[Capacity];
    private int _count;
    /// <summary>
    /// Odd while a write is in progress, even otherwise; readers compare it before and after
    /// copying.
    /// </summary>
    private volatile int _version;

    public void RemoveSpace(string spaceName)
    {
        BeginWrite();
        // Filters into a new full-size array and swaps it in, so the remaining items keep their
        // order and any buffer a reader holds still has Capacity slots.
        var kept = Array.FindAll(_buf[.._count], item => item.SpaceName != spaceName);
        var newBuf = new RecentSectionItem[Capacity];
        Array.Copy(kept, newBuf, kept.Length);
        _count = kept.Length;
        _buf = newBuf;
        BumpVersion();
    }

    public void RegisterVisit(string spaceName, TrackedFeature feature, DateTime nowUtc)
    {
        if (spaceName == null) throw new ArgumentNullException(nameof(spaceName));
        BeginWrite();

        var incremented = false;

        for (var i = 0; i < _count; i++)
        {
            if (_buf[i].SpaceName == spaceName)
            {
                if (_buf[i].TrackedFeature.Equals(feature))
                {
                    var hit = _buf[i].WithLastVisit(nowUtc);
                    // Moves a revisited item to the front: items 0 to i-1 shift right by one over
                    // slot i, and the updated item goes to slot 0. For example, with i = 2,
                    // [A,B,C] becomes [C',A,B].
                    Array.Copy(_buf, 0, _buf, 1, i);
                    _buf[0] = hit;
                    BumpVersion();
                    return;
                }
            }
        }

        // A visit within 10 seconds of the front item's first visit replaces that item instead of
        // adding a new one, so fast navigation keeps only the last stop. For example, visits at 0s
        // and 4s leave just the second.
        if (_count > 0 && (nowUtc - _buf[0].FirstVisitAt) < ReplaceWindow)
        {
            _buf[0] = new RecentSectionItem(spaceName, feature, nowUtc, nowUtc);
            BumpVersion();
            return;
        }

        // With room left, all items shift right and the count grows by one; when full, the oldest
        // item at the end drops off.
        if (_count < Capacity)
        {
            Array.Copy(_buf, 0, _buf, 1, _count);
            incremented = true;
        }
        else
        {
            Array.Copy(_buf, 0, _buf, 1, Capacity - 1);
        }

        _buf[0] = new RecentSectionItem(spaceName, feature, nowUtc, nowUtc);

        if (incremented)
        {
            _count++;
        }

        BumpVersion();
    }

    /// <summary>
    /// Optimistic copy: if a write was in progress or the version changed while copying, it retries. On the last retry the
    /// copy is returned even if it may be torn.
    /// </summary>
    public RecentSectionItem[] Snapshot()
    {
        // At most 100 copies are attempted, because retries reaches 0 on the hundredth pass.
        var retries = 100;
        while (retries >= 0)
        {
            retries -= 1;
            var __version = _version;
            var n = _count;
            var arr = new RecentSectionItem[n];
            // Every buffer has Capacity slots, so copying n items stays in range even if _buf was
            // swapped after _count was read.
            Array.Copy(_buf, arr, n);
            Interlocked.MemoryBarrier();
            var __check = _version;
            // An even version that is unchanged after the copy means no write started or finished
            // during it.
            if ((__version == __check && (__version & 1) == 0) || retries == 0)
            {
                return arr;
            }
        }
        throw new Exception("No recent section items found");
    }

    private void BumpVersion() => _version++;

    /// <summary>
    /// Making the version odd marks a write in progress; the barrier keeps the buffer changes that
    /// follow from being seen before that mark.
    /// </summary>
    private void BeginWrite()
    {
        _version++;
        Interlocked.MemoryBarrier();
    }
}
