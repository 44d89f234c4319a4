using System.Diagnostics;
using Morph.Server.FSLogic.Authorization.Operations;

namespace App.Connectors
{
    /// <summary>
    /// Fills the querybook requirement lists of <see cref="QuerybookOperations"/> in the order of their init
    /// levels, from the lists QuerybookOperations.RequirementSets.cs builds for the same operations.
    /// </summary>
    internal static class QuerybookSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int QuerybookInit;

        static QuerybookSetup()
        {
            QuerybookOperations.OpenQuerybookRequirements = QuerybookOperations.QuerybookOpenAndRunQueries;
            QuerybookOperations.QuerybookInitLevel = 1;
            QuerybookOperations.ModifyQuerybookRequirements = QuerybookOperations.QuerybookEdit;
            QuerybookOperations.QuerybookInitLevel = 2;
            QuerybookOperations.ModifyAndSaveQuerybookRequirements = QuerybookOperations.EditAndSaveQuerybook;
            QuerybookOperations.QuerybookInitLevel = 3;
        }
    }
}
