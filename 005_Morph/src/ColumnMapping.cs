/*
 * Checks every column of a mapping tree against its expected field and lazily yields a
 * MappingIssue for each mismatch. A local recursive iterator flattens the tree depth-first, taking
 * a mapping's own columns before its children's. While it walks, it widens a captured maximum
 * column length. Columns are grouped by case-insensitive name. Under fixed settings the groups are
 * narrowed to the required names, with placeholder columns for any that are absent. Each group is
 * then checked, and duplicate names are reported under numbered qualified names.
 */
using Microsoft.FSharp.Linq.RuntimeHelpers;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed partial class ColumnMapping
{
    /// <summary>
    /// Walks the columns of this mapping and of its nested mappings and reports every column that does not match.
    /// </summary>
    /// <param name="skipFixed">leave out the columns of fixed mappings</param>
    /// <param name="includeFields">attach the expected field to each reported issue</param>
    internal IEnumerable<MappingIssue> FindIssues(bool skipFixed, bool includeFields)
    {
        // Being an iterator, this guard and everything after it run only when enumeration begins,
        // not when the method is called.
        if (StructuredData != null)
        {
            throw new Exception($"Called {nameof(FindIssues)} twice");
        }
        var maxLength = maxColumnLength;

        // Each tuple holds the column name, whether its owning mapping was fixed, the column
        // itself and its type hint.
        IEnumerable<(string, bool, DynamicProtoColumn, DynamicProtoColumn.MappingTypeHint)> collectColumns(ColumnMapping mapping)
        {
            foreach (var column in mapping.columns)
            {
                // The width grows before the skip check, so columns of fixed mappings still count
                // toward maxLength even when skipFixed leaves them out.
                maxLength = Math.Max(maxLength, column.Value.Length);
                if (mapping.wasFixed() && skipFixed)
                {
                    continue;
                }
                yield return (column.Key, mapping.wasFixed(), column.Value, column.Value.TypeHint);
            }
            foreach (var nested in mapping.children.Values.SelectMany(collectColumns))
            {
                yield return nested;
            }
        }

        // ToList forces the whole walk here, so maxLength is final before any placeholder column
        // is built below. Keys are lower-cased, so "Id" and "ID" fall into one group.
        var columnNameMatcher =
                collectColumns(this)
                .GroupBy(c => c.Item1.ToLowerInvariant())
                .ToList();

        if (Settings().IsFixed)
        {
            var groupsByName = columnNameMatcher.ToDictionary(g => g.Key, g => g);
            // Groups whose name is not required are dropped. Only required, non-blank names
            // survive, in the order the settings list them.
            columnNameMatcher.Clear();
            foreach (var requiredColumnName in Settings().RequiredColumnNames)
            {
                if (!string.IsNullOrWhiteSpace(requiredColumnName))
                {
                    if (!groupsByName.TryGetValue(requiredColumnName.ToLowerInvariant(), out IGrouping<string, (string, bool, DynamicProtoColumn, DynamicProtoColumn.MappingTypeHint)> connection))
                    {
                        // A missing required name gets a single placeholder entry that is marked
                        // as not from a fixed mapping, has hint None and is sized to the widest
                        // column seen.
                        columnNameMatcher.Add(new Grouping<string, (string, bool, DynamicProtoColumn, DynamicProtoColumn.MappingTypeHint)>(
                            requiredColumnName, new[] { (requiredColumnName, false, DynamicProtoColumn.CreateColumnOfNothing(requiredColumnName, maxLength), DynamicProtoColumn.MappingTypeHint.None) }));
                    }
                    else
                    {
                        columnNameMatcher.Add(connection);
                    }
                }
            }
        }

        foreach (var index in columnNameMatcher)
        {
            var matchesInOrder = index.ToArray();
            if (matchesInOrder.Length == 1)
            {
                foreach (var match in matchesInOrder)
                {
                    if (!IsMatch(match.Item1, match.Item3, Settings().IsFixed, Settings().ConformedColumnNames))
                    {
                        yield return new MappingIssue(includeFields ? match.Item3.ToField() : null, match.Item1, match.Item4);
                    }
                }
                continue;
            }
            // Entries from fixed mappings may not share a name, and more than one throws. Any
            // number of the other entries is allowed.
            var suppliedMatches = matchesInOrder.Where(_ => _.Item2).ToArray();
            var otherMatches = matchesInOrder.Where(_ => !_.Item2).ToArray();
            if (suppliedMatches.Length > 1)
            {
                throw new Exception(
                    $"There are {suppliedMatches.Length} columns with the name {index.Key}." +
                    $"Please remove identically-named columns so there is only one.");
            }
            foreach (var match in suppliedMatches)
            {
                if (!IsMatch(match.Item1, match.Item3, Settings().IsFixed, Settings().ConformedColumnNames))
                {
                    yield return new MappingIssue(includeFields ? match.Item3.ToField() : null, match.Item1, match.Item4);
                }
            }
            for (int matchIndex = 0; matchIndex < otherMatches.Length; matchIndex++)
            {
                var expectedType = otherMatches[matchIndex].Item3.ToField();
                if (!IsMatch(index.Key, otherMatches[matchIndex].Item3, Settings().IsFixed, Settings().ConformedColumnNames))
                {
                    // Suffixes start at 2 and follow position among the non-fixed entries. For
                    // example, entries "Id", "ID" and "id" map to "id:2", "id:3" and "id:4",
                    // whether or not each one fails.
                    var qualifiedName = $"{index.Key}:{matchIndex + 2}";
                    yield return new MappingIssue(
                        includeFields ? new Field(qualifiedName, expectedType.Column, expectedType.MetaColumn) : null,
                        qualifiedName,
                        otherMatches[matchIndex].Item4);
                }
            }
        }
    }
}
