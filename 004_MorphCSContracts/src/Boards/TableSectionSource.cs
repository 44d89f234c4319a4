/*
 * Where a table section reads its data from; the names and values are the same as those of
 * ChartsSectionSource.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Boards
{
    public enum TableSectionSource
    {
        [Description("DSET file")]
        ServerFile = 0,

        [Description("Catalog asset")]
        CatalogItem = 1
    }
}
