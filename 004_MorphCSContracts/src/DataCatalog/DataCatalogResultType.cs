/*
 * Lists the two kinds of result a catalog item can point at.
 */
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataCatalog
{
    public enum DataCatalogResultType
    {
        WorkflowTable,
        ServerFile
    }
}
