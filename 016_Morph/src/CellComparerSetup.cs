/*
 * The static constructor builds the shared cell comparer, then marks it ready.
 */
using System.Diagnostics;
using System.Threading;
using Morph.FSContracts;

internal static class CellComparerSetup
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int InitState;

    static CellComparerSetup()
    {
        CellEqualityComparer.Instance = new CellEqualityComparer();
        // The volatile write publishes the flag after the instance.
        Volatile.Write(ref CellEqualityComparer.InitFlag, 1);
    }
}
