/*
 * Maps dataset field names to column names for a database export, and resolves requested names to
 * column definitions. Every column lookup goes through FindColumn, which tries a caller-supplied
 * dictionary first, then an ordinal case-insensitive match on the title, then a table of sanitized
 * titles built by BuildSanitizedLookup. That table and SanitizedColumnNames both start from
 * DistinctVisibleColumns, so they see the same filtered, title-deduplicated columns in the same
 * order. Failures are thrown as plain Exception objects whose messages are assembled from
 * StringResolver lookups.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;
using Array = System.Array;
using ArgumentNullException = System.ArgumentNullException;
using Object = System.Object;
using StringComparer = System.StringComparer;
using StringComparison = System.StringComparison;

internal static class ColumnMappingHelpers {
	/// <summary>
	/// Returns the titles of the columns kept by DistinctVisibleColumns, passed through
	/// Sanitizer.sanitizeColumnNames, in the same order. With editableOnly true, columns that
	/// FieldValueConverter.IsEditableField rejects are dropped before sanitizing.
	/// </summary>
	internal static string[] SanitizedColumnNames(IEnumerable<ClientOptions> columns, bool editableOnly) {
		return  System.Linq.Enumerable.ToArray<string>(Sanitizer.sanitizeColumnNames(DistinctVisibleColumns(columns, editableOnly).Select((ClientOptions column) => {
	return column.GetTitle();
})));
	}
	/// <summary>
	/// In Explicit mode only pairs whose Name1 is a dataset field are mapped, and the override is
	/// looked up by the target name; otherwise every non-excluded field maps to itself unless
	/// overridden. Keys ignore case, so a later pair for the same field replaces an earlier one.
	/// </summary>
	internal static Dictionary<string, string> BuildColumnMapping(IReadOnlyDictionary<string, string> nameOverrides, ExportDbColumnMappingMode mode, NamePairCollection pairs, Dataset dataset, string firstExcluded, string secondExcluded) {
		List<string> fieldNames;
		Dictionary<string, string> mapping;
		ColumnMappingHelpers.ColumnExclusionFilter filter;
		// The filter holds the two excluded names so its IsNotExcluded method can be passed as the
		// Where predicate. A null excluded name matches no non-null field name.
		filter =  new ColumnMappingHelpers.ColumnExclusionFilter();
		filter.FirstExcludedName = firstExcluded;
		filter.SecondExcludedName = secondExcluded;
		// Field names are collected once, in dataset order, with the excluded names dropped
		// ignoring case. Both modes below work from this list.
		fieldNames =  System.Linq.Enumerable.ToList<string>(dataset.Fields.Select<Field, string>((Morph.FSContracts.Field field) => {
	return field.Name;
}).Where<string>(filter.IsNotExcluded));
		mapping =  new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		if (mode == ExportDbColumnMappingMode.Explicit) {
			// A null pair collection is treated as empty, which gives an empty mapping. Example:
			// with fields Id and Total, the pair (total, Amount) and overrides {Amount: AMT}, the
			// result is {total: AMT}, keyed by the pair's spelling rather than the field's.
			foreach (NamePair pair in pairs ?? new NamePairCollection()) {
				string sourceName;
				sourceName = pair.Name1;
				string targetName;
				targetName = pair.Name2;
				if (fieldNames.Contains<string>(sourceName, StringComparer.OrdinalIgnoreCase)) {
						string mappedName;
					mapping[sourceName] = nameOverrides.TryGetValue(targetName, out mappedName) ? mappedName : targetName;
				}
			}
			return mapping;
		}
		// For non-explicit modes, fields Id and Total with no overrides yield {Id: Id, Total:
		// Total}, keyed by the dataset's spelling.
		foreach (string fieldName in fieldNames) {
				string mappedName;
			mapping[fieldName] = nameOverrides.TryGetValue(fieldName, out mappedName) ? mappedName : fieldName;
		}
		return mapping;
	}
	/// <summary>
	/// Maps each dataset field except skippedField (compared ignoring case) to the subtitle of a
	/// matched column. In Automatic mode the field name itself is looked up. Otherwise the first
	/// pair whose Name1 equals the field name picks the column by its Name2, and a missing column
	/// throws. A field with no pair, or whose column has a blank subtitle, gets no entry. The keys
	/// of columns are the first lookup FindColumn tries.
	/// </summary>
	internal static Dictionary<string, string> BuildMappingFromSource(IReadOnlyDictionary<string, ClientOptions> columns, ExportDbColumnMappingMode mode, NamePairCollection pairs, Dataset dataset, string skippedField, string tableName) {
		Dictionary<string, string> mapping;
		ClientOptions[] allColumns;
		mapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		allColumns = columns.Values.ToArray<ClientOptions>();
		// The sanitized-title fallback here is built from editable columns only, unlike the one in
		// ResolveColumns.
		Dictionary<string, ClientOptions> sanitizedLookup = BuildSanitizedLookup(allColumns, true);
		foreach (var field in dataset.Fields) {
				ColumnMappingHelpers.FieldMatcher matcher;
			matcher =  new ColumnMappingHelpers.FieldMatcher();
			matcher.Field = field;
			if (string.Equals(matcher.Field.Name, skippedField, StringComparison.OrdinalIgnoreCase)) {
					continue;
			}
				string targetName;
			targetName = null;
			if (mode == ExportDbColumnMappingMode.Automatic) {
					ClientOptions column;
				// An unmatched field gives a null column, which EnsureEditable lets through and
				// the null-conditional turns into no entry, so in Automatic mode missing
				// columns are skipped silently.
				column = FindColumn(matcher.Field.Name, columns, allColumns, sanitizedLookup);
				// A matched but non-editable column throws here, even though unmatched fields are
				// skipped.
				EnsureEditable(column, matcher.Field.Name, tableName);
				targetName = column?.GetSubtitle();
			} else {
				NamePair pair;
				// FieldMatcher carries the current field into the predicate. FirstOrDefault keeps
				// the first pair, so later pairs naming the same field are ignored.
				pair = pairs?.FirstOrDefault(matcher.MatchesFieldName);
				if (pair != null) {
						ClientOptions column;
					column = FindColumn(pair.Name2, columns, allColumns, sanitizedLookup);
					if (column == null) {
						throw new Exception($"{StringResolver.Lookup(-1523453819)}{pair.Name2}{StringResolver.Lookup(-1523453845)}{tableName}{StringResolver.Lookup(-1523346500)}");
					}
					// The message passed on is the column name as written in the pair, since that
					// is what was resolved.
					EnsureEditable(column, pair.Name2, tableName);
					targetName = column.GetSubtitle();
				}
			}
			// Whitespace subtitles are dropped rather than mapped. Two fields whose names differ
			// only by case share one key, and the later one wins.
			if (!string.IsNullOrWhiteSpace(targetName)) {
				mapping[matcher.Field.Name] = targetName;
			}
		}
		return mapping;
	}
	/// <summary>
	/// Resolves each requested name, in order, to a column whose GetIsVisible returns false, trying
	/// subtitle first, then title, then sanitized title. The first unresolved name throws, so a
	/// partial list is never returned. Repeated names give repeated entries.
	/// </summary>
	internal static IReadOnlyList<ClientOptions> ResolveColumns(IReadOnlyDictionary<string, ClientOptions> columns, IEnumerable<string> names, string tableName) {
		ClientOptions[] visibleColumns;
		Dictionary<string, ClientOptions> bySubtitle;
		List<ClientOptions> resolved;
		visibleColumns = columns.Values.Where<ClientOptions>((ClientOptions column) => {
	return !column.GetIsVisible();
}).ToArray<ClientOptions>();
		// Columns with duplicate subtitles (ignoring case) collapse to the first in enumeration
		// order, so ToDictionary never sees a duplicate key.
		bySubtitle = visibleColumns.GroupBy<ClientOptions, string>((ClientOptions column) => {
	return column.GetSubtitle();
}, StringComparer.OrdinalIgnoreCase).ToDictionary<IGrouping<string, ClientOptions>, string, ClientOptions>((IGrouping<string, ClientOptions> group) => {
	return group.Key;
}, (IGrouping<string, ClientOptions> group) => {
	return group.First<ClientOptions>();
}, StringComparer.OrdinalIgnoreCase);
		// Unlike BuildMappingFromSource, non-editable columns stay in the sanitized fallback here.
		Dictionary<string, ClientOptions> sanitizedLookup = BuildSanitizedLookup(visibleColumns, false);
		resolved =  new List<ClientOptions>();
		foreach (var name in names) {
				ClientOptions column;
			column = FindColumn(name, bySubtitle, visibleColumns, sanitizedLookup);
			if (column == null) {
				throw new Exception($"{StringResolver.Lookup(-1523331397)}{name}{StringResolver.Lookup(-1523453885)}{tableName}{StringResolver.Lookup(-1523346500)}");
			}
			resolved.Add(column);
		}
		return resolved;
	}
	/// <summary>
	/// Lets null through so each caller decides how to treat missing columns. Only a found column
	/// that IsEditableField rejects throws.
	/// </summary>
	private static void EnsureEditable(ClientOptions column, string fieldName, string tableName) {
		if (column == null) {
			return;
		}
		if (!FieldValueConverter.IsEditableField(column)) {
			throw new Exception($"{StringResolver.Lookup(-1523453819)}{fieldName}{StringResolver.Lookup(-1523453938)}{tableName}{StringResolver.Lookup(-1523453956)}");
		}
	}
	/// <summary>
	/// Pairs each sanitized title with the column at the same index, so sanitizeColumnNames must
	/// return exactly one name per input, in input order. If two titles sanitize to the same name
	/// ignoring case, the first column keeps that key.
	/// </summary>
	private static Dictionary<string, ClientOptions> BuildSanitizedLookup(IReadOnlyList<ClientOptions> columns, bool editableOnly) {
		ClientOptions[] distinctColumns;
		distinctColumns = DistinctVisibleColumns(columns, editableOnly);
		return Sanitizer.sanitizeColumnNames(distinctColumns.Select<ClientOptions, string>((ClientOptions column) => {
	return column.GetTitle();
})).ToArray<string>().Select<string, ValuePair<string, ClientOptions>>((string sanitizedName, int index) => {
	return  new ValuePair<string, ClientOptions>(sanitizedName, distinctColumns[index]);
}).GroupBy<ValuePair<string, ClientOptions>, string>((ValuePair<string, ClientOptions> pair) => {
	return pair.First();
}, StringComparer.OrdinalIgnoreCase).ToDictionary<IGrouping<string, ValuePair<string, ClientOptions>>, string, ClientOptions>((IGrouping<string, ValuePair<string, ClientOptions>> group) => {
	return group.Key;
}, (IGrouping<string, ValuePair<string, ClientOptions>> group) => {
	return group.First<ValuePair<string, ClientOptions>>().Second();
}, StringComparer.OrdinalIgnoreCase);
	}
	/// <summary>
	/// Tries three lookups in a fixed order and returns the first hit: the caller's dictionary
	/// (with its own comparer), then an ordinal case-insensitive title match over columns, then
	/// sanitizedLookup. A null or blank name returns null before any lookup, so TryGetValue never
	/// receives null.
	/// </summary>
	private static ClientOptions FindColumn(string name, IReadOnlyDictionary<string, ClientOptions> primaryLookup, IReadOnlyList<ClientOptions> columns, IReadOnlyDictionary<string, ClientOptions> sanitizedLookup) {
		string searchName;
		ClientOptions found;
		searchName = name;
		if (string.IsNullOrWhiteSpace(searchName)) {
			return null;
		}
		if (primaryLookup.TryGetValue(searchName, out found)) {
			return found;
		}
		ClientOptions byTitle;
		byTitle = columns.FirstOrDefault((ClientOptions column) => {
	return string.Equals(column.GetTitle(), searchName, StringComparison.OrdinalIgnoreCase);
});
		if (byTitle != null) {
			return byTitle;
		}
		ClientOptions bySanitizedName;
		if (!sanitizedLookup.TryGetValue(searchName, out bySanitizedName)) {
			return null;
		}
		return bySanitizedName;
	}
	/// <summary>
	/// Keeps columns whose GetIsVisible returns false (and, optionally, only editable ones), drops
	/// blank titles, then keeps the first column per title ignoring case, in first-seen order. For
	/// example, titles Name, name and Qty give [Name, Qty].
	/// </summary>
	private static ClientOptions[] DistinctVisibleColumns(IEnumerable<ClientOptions> columns, bool editableOnly) {
		IEnumerable<ClientOptions> selected;
		selected = columns.Where((ClientOptions column) => {
	return !column.GetIsVisible();
});
		if (editableOnly) {
			selected = selected.Where(FieldValueConverter.IsEditableField);
		}
		return selected.Where((ClientOptions column) => {
	return !string.IsNullOrWhiteSpace(column.GetTitle());
}).GroupBy<ClientOptions, string>((ClientOptions column) => {
	return column.GetTitle();
}, StringComparer.OrdinalIgnoreCase).Select<IGrouping<string, ClientOptions>, ClientOptions>((IGrouping<string, ClientOptions> group) => {
	return group.First<ClientOptions>();
}).ToArray<ClientOptions>();
	}
	/// <summary>
	/// Holds the two excluded names for use as a predicate. The comparison ignores case.
	/// </summary>
	private sealed class ColumnExclusionFilter {
		public string FirstExcludedName;
		public string SecondExcludedName;
		public ColumnExclusionFilter() {
		}
		internal bool IsNotExcluded(string name) {
			return !string.Equals(name, FirstExcludedName, StringComparison.OrdinalIgnoreCase) && !string.Equals(name, SecondExcludedName, StringComparison.OrdinalIgnoreCase);
		}
	}
	/// <summary>
	/// Captures the current field so MatchesFieldName can be passed to FirstOrDefault. A fresh
	/// instance is created for each field.
	/// </summary>
	private sealed class FieldMatcher {
		public Field Field;
		public FieldMatcher() {
		}
		internal bool MatchesFieldName(NamePair pair) {
			return string.Equals(pair.Name1, Field.Name, StringComparison.OrdinalIgnoreCase);
		}
	}
}
