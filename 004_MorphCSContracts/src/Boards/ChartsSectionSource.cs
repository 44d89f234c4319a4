/*
 * Where a charts section takes its data from: a DSET file (0) or a catalog asset (1).
 */
using System.ComponentModel;

namespace Morph.CSContracts.Boards
{
    public enum ChartsSectionSource
    {
        [Description("DSET file")]
        ServerFile = 0,

        [Description("Catalog asset")]
        CatalogItem = 1
    }
}
