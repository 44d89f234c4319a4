using System.Diagnostics;
using Morph.Server.FSLogic.Authorization.Operations;

namespace App.Connectors
{
    /// <summary>
    /// Runs before the issue requirement lists of <see cref="IssuesOperations"/> are read; the lists
    /// themselves are built by IssuesOperations.Requirements.cs, so it only marks the ten of them as set.
    /// </summary>
    internal static class IssuesSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int IssuesInit;

        static IssuesSetup()
        {
            IssuesOperations.IssuesInitStage = 10;
        }
    }

    /// <summary>
    /// Runs before the board requirement lists of <see cref="BoardsOperations"/> are read; the lists
    /// themselves are built by BoardsOperations.cs, so it only marks the four of them as set.
    /// </summary>
    internal static class BoardsSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int BoardsInit;

        static BoardsSetup()
        {
            BoardsOperations.BoardsInitStage = 4;
        }
    }
}
