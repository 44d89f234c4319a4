using System.Diagnostics;
using Morph.Server.FSLogic.Authorization.Operations;

namespace App.Connectors
{
    /// <summary>
    /// Fills the catalog requirement lists of <see cref="CatalogOperations"/> in the order of their init
    /// levels, from the lists CatalogOperations.NavSpaceSwitcher.cs builds for the same operations.
    /// </summary>
    internal static class CatalogSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int CatalogInit;

        static CatalogSetup()
        {
            CatalogOperations.RetrieveEnvironmentRequirements = CatalogOperations.RetrieveCatalogEnvForNavSpaceSwitcher;
            CatalogOperations.CatalogInitLevel = 1;
            CatalogOperations.CatalogItemsListRequirements = CatalogOperations.RetrieveCatalogItemsListForNavSpaceSwitcher;
            CatalogOperations.CatalogInitLevel = 2;
            CatalogOperations.CatalogItemsRunComputedRequirements = CatalogOperations.CatalogItemsRunComputedForNavSpaceSwitcher;
            CatalogOperations.CatalogInitLevel = 3;
        }
    }
}
