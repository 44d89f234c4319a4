/*
 * Keeps only the rows whose values in the chosen fields occur more than once, and returns them as
 * a new set of fields. The chosen fields become compressed columns, and their count picks the
 * path: none returns the dataset's fields, one groups rows by that column's values, and several
 * group by hashes. In both grouping paths, single-row groups are dropped, and the remaining row
 * indices are flattened and passed to DatasetModule.Build.
 */
using Morph.DataServices.Aux;
using Morph.FSContracts;
using System.Linq;
using System.Threading;

namespace Morph.DataServices
{
    public static class KeepDuplicates
    {
        public static Field[] execute(
            CancellationToken token,
            KeepDuplicateFields mode,
            Dataset dataset)
        {
            // A Specific mode limits the search to its own field list; any other mode searches
            // every field of the dataset.
            var fieldsToInvestigate = mode is KeepDuplicateFields.Specific
                ? ((KeepDuplicateFields.Specific)mode).Item
                : dataset.Fields;

            var compressedColumns = FieldModule.selectCompressedColumns(fieldsToInvestigate);

            switch (compressedColumns.Length)
            {
                case 0:
                {
                    // With no compressed columns nothing is grouped, so the dataset's fields come
                    // back unfiltered, trimmed when DatasetModule.length reports exactly one.
                    return DatasetModule.length(dataset.Fields) == 1
                        ? DatasetModule.trim(dataset.Fields)
                        : dataset.Fields;
                }
                case 1:
                {
                    var groups = RowGrouping.groupOneColumn(token, compressedColumns[0])
                        .Where(group =>
                        {
                            token.ThrowIfCancellationRequested();
                            // For example, groups of sizes 3, 1 and 2 keep the first and last,
                            // giving five row indices.
                            return group.Length > 1;
                        })
                        .ToArray();

                    return DatasetModule.Build(
                        token,
                        groups.SelectMany(group => group).ToArray(),
                        dataset.Fields);
                }
                default:
                {
                    int[][] equalityGroups;
                    var groupingResult = RowGrouping.getHashGroups(token, compressedColumns);
                    // The hash grouping may already yield equality groups; otherwise its hash
                    // groups are converted to equality groups using the compressed columns.
                    if (groupingResult is HashGroupingResult.EqualityGroups eq)
                    {
                        equalityGroups = eq.Item;
                    }
                    else
                    {
                        var hg = (HashGroupingResult.HashGroups)groupingResult;
                        equalityGroups = RowGrouping.hashGroupsToEqualityGroups(
                            token,
                            compressedColumns,
                            hg.Item.ToKeyValueArray(1));
                    }

                    var duplicateGroups = equalityGroups
                        .Where(group =>
                        {
                            token.ThrowIfCancellationRequested();
                            return group.Length > 1;
                        })
                        .ToArray();

                    return DatasetModule.Build(
                        token,
                        duplicateGroups.SelectMany(group => group).ToArray(),
                        dataset.Fields);
                }
            }
        }
    }
}
