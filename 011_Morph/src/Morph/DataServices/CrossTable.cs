/*
 * Builds cross tables from a dataset: row-key columns become group fields, and an optional pivot
 * column spreads a metric's aggregated values over one data field per distinct value. Optional
 * totals are added as an extra column and an extra row. Execute drives the flow. PreparePivot
 * picks a layout from which of pivot column, metric and row columns are given, applies optional
 * row sorting and returns a PivotResult. Execute then reorders the group fields, asks
 * BuildRowTotalField and BuildColumnTotalFields for totals and joins them on with
 * TotalsColumnAdder. ComputeFieldsGradient reduces the data fields to a numeric max/min range, for
 * each Execute result and, through CalculateGradientInfos, for several metrics in parallel.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.AggregationTypes;
using Morph.FSContracts.CrossTableConfig;
using Morph.FSContracts.PivotingConfig;
using Morph.FSContracts.SortTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Morph.DataServices
{
	[CompilationMapping(SourceConstructFlags.Module)]
	public static partial class CrossTable
	{
		/// <summary>
		/// Intermediate pivot produced by PreparePivot and consumed by Execute and the totals
		/// builders; all fields share one row order, except rowGroups, which stays in the unsorted
		/// order.
		/// </summary>
		[Serializable]
		[CompilationMapping(SourceConstructFlags.RecordType)]
		public sealed class PivotResult : IEquatable<PivotResult>, IStructuralEquatable
		{
			/// <summary>
			/// None in the layouts without a pivot column, and in the pivot-column-only layout when
			/// ColumnsSorting is absent; BuildColumnTotalFields applies it to Average and Median
			/// totals so they follow the data fields' order.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal FSharpOption<int[]> columnSortVector;

			/// <summary>
			/// Permutation applied by PreparePivot's row sorting to both group and data fields;
			/// None when no sorting happened, including when the result has 0 or 1 rows.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal FSharpOption<int[]> rowSortVector;

			/// <summary>
			/// Row-key fields, one row per distinct key combination, in the same row order as
			/// dataFields.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal Field[] groupedFields;

			/// <summary>
			/// One field per pivot value, or a single aggregated metric field when there is no
			/// pivot column; empty when there is no metric and no pivot column.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal Field[] dataFields;

			/// <summary>
			/// The input columns selected for the query, possibly with one slot replaced by the
			/// label field returned from pivoting; Average and Median totals are recomputed from
			/// these rather than from dataFields.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal Field[] originalFields;

			/// <summary>
			/// One array of input row indices per result row, kept in unsorted row order; None in
			/// the row-only and pivot-only layouts unless row sorting computed groups.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal FSharpOption<int[][]> rowGroups;

			/// <summary>
			/// Constains results for a cross table query
			/// </summary>
			/// <param name="columnSortVector">Sort vector for columns</param>
			/// <param name="rowSortVector">Sort vector for rows</param>
			/// <param name="groupFields">Combination of group fields</param>
			/// <param name="dataFields">Combination of data fields</param>
			/// <param name="originalFields">The origin fields</param>
			/// <param name="groups">Indicies of group member</param>
			public PivotResult(FSharpOption<int[]> columnSortVector, FSharpOption<int[]> rowSortVector, Field[] groupFields, Field[] dataFields, Field[] originalFields, FSharpOption<int[][]> groups)
			{
				this.columnSortVector = columnSortVector;
				this.rowSortVector = rowSortVector;
				groupedFields = groupFields;
				this.dataFields = dataFields;
				this.originalFields = originalFields;
				// The arrays are stored by reference, so writing into a caller's array later also
				// changes this result.
				rowGroups = groups;
			}

			[CompilationMapping(SourceConstructFlags.Field, 0)]
			public FSharpOption<int[]> ColumnSortVector
			{
				[DebuggerNonUserCode]
				get
				{
					return columnSortVector;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 1)]
			public FSharpOption<int[]> RowSortVector
			{
				[DebuggerNonUserCode]
				get
				{
					return rowSortVector;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 2)]
			public Field[] GroupFields
			{
				[DebuggerNonUserCode]
				get
				{
					return groupedFields;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 3)]
			public Field[] DataFields
			{
				[DebuggerNonUserCode]
				get
				{
					return dataFields;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 4)]
			public Field[] OriginalFields
			{
				[DebuggerNonUserCode]
				get
				{
					return originalFields;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 5)]
			public FSharpOption<int[][]> Groups
			{
				[DebuggerNonUserCode]
				get
				{
					return rowGroups;
				}
			}

			public override string ToString()
			{
				// The %+A format prints each record field by name, including the nested arrays.
				return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PivotResult, string>>(new PrintfFormat<FSharpFunc<PivotResult, string>, Unit, string, string, PivotResult>("%+A")).Invoke(this);
			}

			/// <summary>
			/// Folds the six fields from rowGroups back to columnSortVector: each step adds the
			/// field's hash (arrays hashed by content through comp) to the running value shifted
			/// left 6 plus shifted right 2 and a fixed constant.
			/// </summary>
			public int GetHashCode(IEqualityComparer comp)
			{
				int num = 0;
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, rowGroups) + ((num << 6) + (num >> 2)));
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, originalFields) + ((num << 6) + (num >> 2)));
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, dataFields) + ((num << 6) + (num >> 2)));
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, groupedFields) + ((num << 6) + (num >> 2)));
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, rowSortVector) + ((num << 6) + (num >> 2)));
				return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, columnSortVector) + ((num << 6) + (num >> 2)));
			}

			public sealed override int GetHashCode()
			{
				return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
			}

			/// <summary>
			/// Structural comparison of all six fields through comp, stopping at the first
			/// mismatch; arrays compare element by element and a None option equals only None.
			/// </summary>
			public bool Equals(PivotResult obj, IEqualityComparer comp)
			{
				if (obj == null)
				{
					return false;
				}

				return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, columnSortVector, obj.columnSortVector)
					&& LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, rowSortVector, obj.rowSortVector)
					&& LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, groupedFields, obj.groupedFields)
					&& LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dataFields, obj.dataFields)
					&& LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, originalFields, obj.originalFields)
					&& LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, rowGroups, obj.rowGroups);
			}

			public bool Equals(object obj, IEqualityComparer comp)
			{
				PivotResult pivotResult = obj as PivotResult;
				if (pivotResult != null)
				{
					return Equals(pivotResult, comp);
				}

				return false;
			}

			/// <summary>
			/// Same six checks as the comparer overload, but using the equivalence-relation form of
			/// F# generic equality instead of an external comparer.
			/// </summary>
			public bool Equals(PivotResult obj)
			{
				if (obj == null)
				{
					return false;
				}

				return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(columnSortVector, obj.columnSortVector)
					&& LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(rowSortVector, obj.rowSortVector)
					&& LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(groupedFields, obj.groupedFields)
					&& LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dataFields, obj.dataFields)
					&& LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(originalFields, obj.originalFields)
					&& LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(rowGroups, obj.rowGroups);
			}

			public sealed override bool Equals(object obj)
			{
				PivotResult pivotResult = obj as PivotResult;
				if (pivotResult != null)
				{
					return Equals(pivotResult);
				}

				return false;
			}
		}

		/// <summary>
		/// Builds the label cells of the totals row: mapped with an index over the group fields,
		/// the first group field gets a one-row "--Total--" text cell and every other group field a
		/// one-row Nothing cell.
		/// </summary>
		[Serializable]
		internal sealed class TotalLabelAppender : OptimizedClosures.FSharpFunc<int, Field, Field>
		{
			[DebuggerNonUserCode]
			internal TotalLabelAppender()
			{
			}

			internal static readonly TotalLabelAppender Instance = new TotalLabelAppender();

			public override Field Invoke(int index, Field field)
			{
				if (index == 0)
				{
					return new Field(field, new ConstantColumn(1, Cell.NewText("--Total--")));
				}

				return new Field(field, new ConstantColumn(1, Cell.Nothing));
			}
		}

		[Serializable]
		internal sealed partial class PivotCellLoader : FSharpFunc<int, Cell>
		{
			public CancellationToken token;

			/// <summary>
			/// Data fields of the pivot, indexed by field and then row; BuildRowTotalField passes
			/// the same array it reduces for Sum, Count and any unlisted aggregation.
			/// </summary>
			public Field[] pivotFields;

			/// <summary>
			/// Number of data fields (dataFields.Length) as passed by BuildRowTotalField.
			/// </summary>
			public int columnCount;

			[DebuggerNonUserCode]
			internal PivotCellLoader(CancellationToken token, Field[] pivotFields, int columnCount)
			{
				this.token = token;
				this.pivotFields = pivotFields;
				this.columnCount = columnCount;
			}
		}

		/// <summary>
		/// Row-total cell for Min: for one row index, it takes the smallest number across the first
		/// columnCount data fields, skipping non-number cells, and yields Nothing if the row holds
		/// no numbers. Example: row cells [4, Nothing, 2] give 4, then 2, so the result is Number
		/// 2.
		/// </summary>
		[Serializable]
		internal sealed class RowMinSelector : FSharpFunc<int, Cell>
		{
			public CancellationToken token;

			public Field[] pivotFields;

			public int columnCount;

			[DebuggerNonUserCode]
			internal RowMinSelector(CancellationToken token, Field[] pivotFields, int columnCount)
			{
				this.token = token;
				this.pivotFields = pivotFields;
				this.columnCount = columnCount;
			}

			public override Cell Invoke(int rowIndex)
			{
				decimal? minimum = null;
				for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
				{
					// Checked on every cell, so a cancelled query stops inside a row by throwing
					// OperationCanceledException.
					token.ThrowIfCancellationRequested();
					Cell cell = pivotFields[columnIndex][rowIndex];
					if (cell.IsNumber)
					{
						decimal value = ((Cell.Number)cell).Item;
						// Keeps the current minimum only when it is strictly smaller; otherwise
						// value is taken, which on a tie gives the same number.
						minimum = (minimum.HasValue && minimum.Value < value) ? minimum.Value : value;
					}
				}

				if (minimum.HasValue)
				{
					return Cell.NewNumber(minimum.Value);
				}

				return Cell.Nothing;
			}
		}

		/// <summary>
		/// Row-total cell for Max, mirroring RowMinSelector. Example: row cells [4, Text, 9] give
		/// 4, then 9, so the result is Number 9; an all-text row gives Nothing.
		/// </summary>
		[Serializable]
		internal sealed class RowMaxSelector : FSharpFunc<int, Cell>
		{
			public CancellationToken token;

			public Field[] pivotFields;

			public int columnCount;

			[DebuggerNonUserCode]
			internal RowMaxSelector(CancellationToken token, Field[] pivotFields, int columnCount)
			{
				this.token = token;
				this.pivotFields = pivotFields;
				this.columnCount = columnCount;
			}

			public override Cell Invoke(int rowIndex)
			{
				decimal? maximum = null;
				for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
				{
					token.ThrowIfCancellationRequested();
					Cell cell = pivotFields[columnIndex][rowIndex];
					if (cell.IsNumber)
					{
						decimal value = ((Cell.Number)cell).Item;
						// Keeps the current maximum when it is greater than or equal to value;
						// otherwise value replaces it.
						maximum = (maximum.HasValue && !(maximum.Value < value)) ? maximum.Value : value;
					}
				}

				if (maximum.HasValue)
				{
					return Cell.NewNumber(maximum.Value);
				}

				return Cell.Nothing;
			}
		}

		/// <summary>
		/// Row-total cell for First: the row's cell from data field 0, ignoring the other fields;
		/// it holds no token and never checks cancellation.
		/// </summary>
		[Serializable]
		internal sealed class FirstFieldCellSelector : FSharpFunc<int, Cell>
		{
			public Field[] pivotFields;

			[DebuggerNonUserCode]
			internal FirstFieldCellSelector(Field[] pivotFields)
			{
				this.pivotFields = pivotFields;
			}

			public override Cell Invoke(int rowIndex)
			{
				return pivotFields[0][rowIndex];
			}
		}

		/// <summary>
		/// Fold step for ComputeFieldsGradient: the merged max is the larger of the maxima that are
		/// present and the merged min is the smaller of the minima, each side computed
		/// independently; a None side is ignored, and two Nones stay None. Example: (Some 5, Some
		/// 1) with (Some 3, Some -2) gives (Some 5, Some -2).
		/// </summary>
		[Serializable]
		internal sealed class GradientRangeMerger : OptimizedClosures.FSharpFunc<GradientInfo, GradientInfo, GradientInfo>
		{
			[DebuggerNonUserCode]
			internal GradientRangeMerger()
			{
			}

			internal static readonly GradientRangeMerger Instance = new GradientRangeMerger();

			public override GradientInfo Invoke(GradientInfo previous, GradientInfo current)
			{
				FSharpOption<decimal> maximum;
				if (previous.maxValue != null && current.maxValue != null)
				{
					decimal previousMax = previous.maxValue.Value;
					decimal currentMax = current.maxValue.Value;
					maximum = FSharpOption<decimal>.Some(previousMax < currentMax ? currentMax : previousMax);
				}
				else if (previous.maxValue != null)
				{
					maximum = previous.maxValue;
				}
				else
				{
					maximum = current.maxValue;
				}

				FSharpOption<decimal> minimum;
				if (previous.minValue != null && current.minValue != null)
				{
					decimal previousMin = previous.minValue.Value;
					decimal currentMin = current.minValue.Value;
					minimum = FSharpOption<decimal>.Some(previousMin < currentMin ? previousMin : currentMin);
				}
				else if (previous.minValue != null)
				{
					minimum = previous.minValue;
				}
				else
				{
					minimum = current.minValue;
				}

				return new GradientInfo(maximum, minimum);
			}
		}

		/// <summary>
		/// Format callback for RunAggregate in PreparePivot's metric-only layout; it ignores the
		/// ColumnFormat and returns the aggregated field unchanged.
		/// </summary>
		[Serializable]
		internal sealed class FieldPassThrough : OptimizedClosures.FSharpFunc<ColumnFormat, Field, Field>
		{
			[DebuggerNonUserCode]
			internal FieldPassThrough()
			{
			}

			internal static readonly FieldPassThrough Instance = new FieldPassThrough();

			public override Field Invoke(ColumnFormat format, Field field)
			{
				return field;
			}
		}

		[Serializable]
		internal sealed partial class GroupCellLoader : FSharpFunc<int, Cell>
		{
			public CancellationToken token;

			/// <summary>
			/// Data fields indexed by field and then row; BuildColumnTotalFields invokes the loader
			/// once per data field index to get that field's total.
			/// </summary>
			public Field[] pivotFields;

			/// <summary>
			/// Number of rows in each data field (DatasetModule.length), as passed by
			/// BuildColumnTotalFields.
			/// </summary>
			public int columnLength;

			[DebuggerNonUserCode]
			internal GroupCellLoader(CancellationToken token, Field[] pivotFields, int columnLength)
			{
				this.token = token;
				this.pivotFields = pivotFields;
				this.columnLength = columnLength;
			}
		}

		/// <summary>
		/// Column-total cell for Min: for one data field index, it scans rows 0 to columnLength - 1
		/// for the smallest number, skipping non-number cells; a field without numbers yields
		/// Nothing.
		/// </summary>
		[Serializable]
		internal sealed class ColumnMinSelector : FSharpFunc<int, Cell>
		{
			public CancellationToken token;

			public Field[] pivotFields;

			public int columnLength;

			[DebuggerNonUserCode]
			internal ColumnMinSelector(CancellationToken token, Field[] pivotFields, int columnLength)
			{
				this.token = token;
				this.pivotFields = pivotFields;
				this.columnLength = columnLength;
			}

			public override Cell Invoke(int fieldIndex)
			{
				decimal? minimum = null;
				for (int rowIndex = 0; rowIndex < columnLength; rowIndex++)
				{
					// Checked on every row so cancelling stops a long column scan.
					token.ThrowIfCancellationRequested();
					Cell cell = pivotFields[fieldIndex][rowIndex];
					if (cell.IsNumber)
					{
						decimal value = ((Cell.Number)cell).Item;
						minimum = (minimum.HasValue && minimum.Value < value) ? minimum.Value : value;
					}
				}

				if (minimum.HasValue)
				{
					return Cell.NewNumber(minimum.Value);
				}

				return Cell.Nothing;
			}
		}

		/// <summary>
		/// Column-total cell for Max, mirroring ColumnMinSelector: the largest number in the
		/// field's rows, or Nothing when there is none.
		/// </summary>
		[Serializable]
		internal sealed class ColumnMaxSelector : FSharpFunc<int, Cell>
		{
			public CancellationToken token;

			public Field[] pivotFields;

			public int columnLength;

			[DebuggerNonUserCode]
			internal ColumnMaxSelector(CancellationToken token, Field[] pivotFields, int columnLength)
			{
				this.token = token;
				this.pivotFields = pivotFields;
				this.columnLength = columnLength;
			}

			public override Cell Invoke(int fieldIndex)
			{
				decimal? maximum = null;
				for (int rowIndex = 0; rowIndex < columnLength; rowIndex++)
				{
					token.ThrowIfCancellationRequested();
					Cell cell = pivotFields[fieldIndex][rowIndex];
					if (cell.IsNumber)
					{
						decimal value = ((Cell.Number)cell).Item;
						maximum = (maximum.HasValue && !(maximum.Value < value)) ? maximum.Value : value;
					}
				}

				if (maximum.HasValue)
				{
					return Cell.NewNumber(maximum.Value);
				}

				return Cell.Nothing;
			}
		}

		/// <summary>
		/// Column-total cell for First: the field's row 0 cell, which is the first row of the
		/// pivot's current, possibly row-sorted, order.
		/// </summary>
		[Serializable]
		internal sealed class FirstCellSelector : FSharpFunc<int, Cell>
		{
			public CancellationToken token;

			public Field[] pivotFields;

			[DebuggerNonUserCode]
			internal FirstCellSelector(CancellationToken token, Field[] pivotFields)
			{
				this.token = token;
				this.pivotFields = pivotFields;
			}

			public override Cell Invoke(int fieldIndex)
			{
				token.ThrowIfCancellationRequested();
				return pivotFields[fieldIndex][0];
			}
		}

		/// <summary>
		/// Format callback that BuildColumnTotalFields passes to RunAggregate; it returns each
		/// aggregated field as produced.
		/// </summary>
		[Serializable]
		internal sealed class FieldIdentity : OptimizedClosures.FSharpFunc<ColumnFormat, Field, Field>
		{
			[DebuggerNonUserCode]
			internal FieldIdentity()
			{
			}

			internal static readonly FieldIdentity Instance = new FieldIdentity();

			public override Field Invoke(ColumnFormat format, Field field)
			{
				return field;
			}
		}

		/// <summary>
		/// Passed to FieldModule.mapToArray so a field's cells are collected into a Cell array
		/// without being transformed.
		/// </summary>
		[Serializable]
		internal sealed class CellIdentity : FSharpFunc<Cell, Cell>
		{
			[DebuggerNonUserCode]
			internal CellIdentity()
			{
			}

			internal static readonly CellIdentity Instance = new CellIdentity();

			public override Cell Invoke(Cell cell)
			{
				return cell;
			}
		}

		/// <summary>
		/// Turns the column-total cell at index i into a one-row constant field named after data
		/// field i, so the totals line up by position and name with the data fields.
		/// </summary>
		[Serializable]
		internal sealed class PivotFieldNamer : OptimizedClosures.FSharpFunc<int, Cell, Field>
		{
			public Field[] pivotFields;

			[DebuggerNonUserCode]
			internal PivotFieldNamer(Field[] pivotFields)
			{
				this.pivotFields = pivotFields;
			}

			public override Field Invoke(int index, Cell cell)
			{
				return new Field(pivotFields[index].Name, new ConstantColumn(1, cell));
			}
		}

		/// <summary>
		/// Produces (name, field) pairs for the dictionary Execute uses to look up group fields by
		/// name.
		/// </summary>
		[Serializable]
		internal sealed class FieldNameTuple : FSharpFunc<Field, Tuple<string, Field>>
		{
			[DebuggerNonUserCode]
			internal FieldNameTuple()
			{
			}

			internal static readonly FieldNameTuple Instance = new FieldNameTuple();

			public override Tuple<string, Field> Invoke(Field field)
			{
				return new Tuple<string, Field>(field.Name, field);
			}
		}

		/// <summary>
		/// Matches a field by ordinal name equality; PreparePivot uses it to find the selected
		/// field whose slot the pivot label field takes.
		/// </summary>
		[Serializable]
		internal sealed class FieldNameMatcher : FSharpFunc<Field, bool>
		{
			public Field labelField;

			[DebuggerNonUserCode]
			internal FieldNameMatcher(Field labelField)
			{
				this.labelField = labelField;
			}

			public override bool Invoke(Field field)
			{
				return string.Equals(field.Name, labelField.Name);
			}
		}

		/// <summary>
		/// Fold step over cells that keeps Some(max, min) of the numbers seen, with Item1 as max
		/// and Item2 as min. A non-number cell returns the range unchanged, and the first number
		/// starts it as (value, value). Example: [3, Text, 7, -2] goes None, (3,3), (3,3), (7,3),
		/// (7,-2).
		/// </summary>
		[Serializable]
		internal sealed class GradientRangeAccumulator : OptimizedClosures.FSharpFunc<FSharpOption<Tuple<decimal, decimal>>, Cell, FSharpOption<Tuple<decimal, decimal>>>
		{
			[DebuggerNonUserCode]
			internal GradientRangeAccumulator()
			{
			}

			internal static readonly GradientRangeAccumulator Instance = new GradientRangeAccumulator();

			public override FSharpOption<Tuple<decimal, decimal>> Invoke(FSharpOption<Tuple<decimal, decimal>> range, Cell cell)
			{
				if (cell.IsNumber)
				{
					decimal value = ((Cell.Number)cell).Item;
					if (range != null)
					{
						decimal currentMax = range.Value.Item1;
						decimal currentMin = range.Value.Item2;
						decimal maximum = (currentMax < value) ? value : currentMax;
						decimal minimum = (currentMin < value) ? currentMin : value;
						return FSharpOption<Tuple<decimal, decimal>>.Some(new Tuple<decimal, decimal>(maximum, minimum));
					}

					return FSharpOption<Tuple<decimal, decimal>>.Some(new Tuple<decimal, decimal>(value, value));
				}

				return range;
			}
		}

		/// <summary>
		/// Adds the totals row: for field i of the assembled table it combines that field's column
		/// with the one-cell column at index i of columnTotals. Both arrays must be equally long
		/// and in the same order; Execute builds them as labels, data totals and optional corner,
		/// matching group, data and row-total fields.
		/// </summary>
		[Serializable]
		internal sealed class TotalsColumnAdder : OptimizedClosures.FSharpFunc<int, Field, Field>
		{
			public CancellationToken token;

			public Field[] columnTotals;

			[DebuggerNonUserCode]
			internal TotalsColumnAdder(CancellationToken token, Field[] columnTotals)
			{
				this.token = token;
				this.columnTotals = columnTotals;
			}

			public override Field Invoke(int index, Field field)
			{
				Field total = columnTotals[index];
				ColumnBase column = ColumnCombinator.addColumns(token, field.Column, total.Column);
				return new Field(field, column);
			}
		}

		/// <summary>
		/// Finds among the selected fields the one named by RowsSort.FieldName, so PreparePivot can
		/// reuse it instead of reading it again from the input.
		/// </summary>
		[Serializable]
		internal sealed class RowSortMatcher : FSharpFunc<Field, bool>
		{
			public RowsSort rowSorting;

			[DebuggerNonUserCode]
			internal RowSortMatcher(RowsSort rowSorting)
			{
				this.rowSorting = rowSorting;
			}

			public override bool Invoke(Field field)
			{
				return string.Equals(field.Name, rowSorting.FieldName);
			}
		}

		/// <summary>
		/// Numeric range of a cross table's data cells: Max and Min are each None when no number
		/// was found.
		/// </summary>
		[Serializable]
		[CompilationMapping(SourceConstructFlags.RecordType)]
		public sealed class GradientInfo : IEquatable<GradientInfo>, IStructuralEquatable, IComparable<GradientInfo>, IComparable, IStructuralComparable
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal FSharpOption<decimal> maxValue;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal FSharpOption<decimal> minValue;

			public GradientInfo(FSharpOption<decimal> max, FSharpOption<decimal> min)
			{
				maxValue = max;
				minValue = min;
			}

			[CompilationMapping(SourceConstructFlags.Field, 0)]
			public FSharpOption<decimal> Max
			{
				[DebuggerNonUserCode]
				get
				{
					return maxValue;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 1)]
			public FSharpOption<decimal> Min
			{
				[DebuggerNonUserCode]
				get
				{
					return minValue;
				}
			}

			public override string ToString()
			{
				return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GradientInfo, string>>(new PrintfFormat<FSharpFunc<GradientInfo, string>, Unit, string, string, GradientInfo>("%+A")).Invoke(this);
			}

			/// <summary>
			/// Orders by Max and uses Min only on a tie; with F# option comparison a None sorts
			/// before any Some, and a null argument makes this instance the larger.
			/// </summary>
			public int CompareTo(GradientInfo obj)
			{
				if (obj == null)
				{
					return 1;
				}

				int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, maxValue, obj.maxValue);
				if (result != 0)
				{
					return result;
				}

				return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, minValue, obj.minValue);
			}

			public int CompareTo(object obj)
			{
				return CompareTo((GradientInfo)obj);
			}

			/// <summary>
			/// Same ordering as CompareTo(GradientInfo), but with the supplied comparer; a
			/// non-GradientInfo argument makes the cast throw.
			/// </summary>
			public int CompareTo(object obj, IComparer comp)
			{
				GradientInfo gradientInfo = (GradientInfo)obj;
				if (gradientInfo == null)
				{
					return 1;
				}

				int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, maxValue, gradientInfo.maxValue);
				if (result != 0)
				{
					return result;
				}

				return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, minValue, gradientInfo.minValue);
			}

			/// <summary>
			/// Combines Min and then Max with the same shift-and-add step as PivotResult's hash.
			/// </summary>
			public int GetHashCode(IEqualityComparer comp)
			{
				int num = 0;
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, minValue) + ((num << 6) + (num >> 2)));
				return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, maxValue) + ((num << 6) + (num >> 2)));
			}

			public sealed override int GetHashCode()
			{
				return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
			}

			/// <summary>
			/// Both options must match under comp; a null argument is unequal.
			/// </summary>
			public bool Equals(GradientInfo obj, IEqualityComparer comp)
			{
				if (obj == null)
				{
					return false;
				}

				return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, maxValue, obj.maxValue)
					&& LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, minValue, obj.minValue);
			}

			public bool Equals(object obj, IEqualityComparer comp)
			{
				GradientInfo gradientInfo = obj as GradientInfo;
				if (gradientInfo != null)
				{
					return Equals(gradientInfo, comp);
				}

				return false;
			}

			public bool Equals(GradientInfo obj)
			{
				if (obj == null)
				{
					return false;
				}

				return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(maxValue, obj.maxValue)
					&& LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(minValue, obj.minValue);
			}

			public sealed override bool Equals(object obj)
			{
				GradientInfo gradientInfo = obj as GradientInfo;
				if (gradientInfo != null)
				{
					return Equals(gradientInfo);
				}

				return false;
			}
		}

		/// <summary>
		/// Per-metric worker for CalculateGradientInfos: it builds the pivot for one config and
		/// reduces its data fields to a GradientInfo. It runs on parallel threads and shares only
		/// the token with its siblings.
		/// </summary>
		[Serializable]
		internal sealed class GradientInfoMapper : FSharpFunc<CrossTableConfig, GradientInfo>
		{
			public CancellationToken token;

			[DebuggerNonUserCode]
			internal GradientInfoMapper(CancellationToken token)
			{
				this.token = token;
			}

			public override GradientInfo Invoke(CrossTableConfig config)
			{
				PivotResult pivotResult = CrossTable.PreparePivotForGradient(token, config);
				return CrossTable.ComputeFieldsGradient(pivotResult.dataFields);
			}
		}

		/// <summary>
		/// Output of Execute: the finished table fields (groups, data, optional total column and
		/// total row) together with the gradient of the data fields alone.
		/// </summary>
		[Serializable]
		[CompilationMapping(SourceConstructFlags.RecordType)]
		public sealed class CrossTableResult : IEquatable<CrossTableResult>, IStructuralEquatable
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal GradientInfo gradientInfo;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal Field[] resultFields;

			/// <summary>
			/// Constains results for a cross table query
			/// </summary>
			/// <param name="gradient">Gradient information</param>
			/// <param name="dataset">Dataset</param>
			public CrossTableResult(GradientInfo gradient, Field[] dataset)
			{
				gradientInfo = gradient;
				resultFields = dataset;
			}

			[CompilationMapping(SourceConstructFlags.Field, 0)]
			public GradientInfo Gradient
			{
				[DebuggerNonUserCode]
				get
				{
					return gradientInfo;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 1)]
			public Field[] Dataset
			{
				[DebuggerNonUserCode]
				get
				{
					return resultFields;
				}
			}

			public override string ToString()
			{
				return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CrossTableResult, string>>(new PrintfFormat<FSharpFunc<CrossTableResult, string>, Unit, string, string, CrossTableResult>("%+A")).Invoke(this);
			}

			public int GetHashCode(IEqualityComparer comp)
			{
				int num = 0;
				// Combines the dataset's structural hash with the gradient's hash through the same
				// shift-and-add step as the other records.
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, resultFields) + ((num << 6) + (num >> 2)));
				return -1640531527 + (gradientInfo.GetHashCode(comp) + ((num << 6) + (num >> 2)));
			}

			public sealed override int GetHashCode()
			{
				return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
			}

			public bool Equals(CrossTableResult obj, IEqualityComparer comp)
			{
				if (obj == null)
				{
					return false;
				}

				// The gradient is compared first, with GradientInfo's own comparer-based Equals,
				// and the field arrays only when it matches.
				if (gradientInfo.Equals(obj.gradientInfo, comp))
				{
					return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, resultFields, obj.resultFields);
				}

				return false;
			}

			public bool Equals(object obj, IEqualityComparer comp)
			{
				CrossTableResult crossTableResult = obj as CrossTableResult;
				if (crossTableResult != null)
				{
					return Equals(crossTableResult, comp);
				}

				return false;
			}

			public bool Equals(CrossTableResult obj)
			{
				if (obj == null)
				{
					return false;
				}

				if (gradientInfo.Equals(obj.gradientInfo))
				{
					return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(resultFields, obj.resultFields);
				}

				return false;
			}

			public sealed override bool Equals(object obj)
			{
				CrossTableResult crossTableResult = obj as CrossTableResult;
				if (crossTableResult != null)
				{
					return Equals(crossTableResult);
				}

				return false;
			}
		}

		/// <summary>
		/// Actual cross table calculation
		/// </summary>
		/// <param name="config">Configuration</param>
		/// <param name="token">A cancelation token</param>
		/// <returns>a crosstable result</returns>
		public static CrossTableResult Execute(CrossTableConfig config, CancellationToken token)
		{
			CrossTableConfig crossTableConfig;
			// Both totals builders read config.Metric.Value, so without a metric the config is
			// rebuilt with its two trailing flags set to false while the other settings are kept.
			if (config.Metric == null)
			{
				crossTableConfig = new CrossTableConfig(config.InputDataset, config.TableRowColumns, config.TableColumn, config.Metric, config.ColumnsSorting, config.RowsSorting, false, false);
			}
			else
			{
				crossTableConfig = config;
			}

			PivotResult pivotResult = PreparePivot(crossTableConfig, token);
			// A name lookup over the pivot's group fields, so they can be put back into
			// TableRowColumns order.
			IDictionary<string, Field> groupsByName = ExtraTopLevelOperators.CreateDictionary<string, Field>(SeqModule.Map<Field, Tuple<string, Field>>(FieldNameTuple.Instance, pivotResult.groupedFields));
			string[] tableRowColumns = crossTableConfig.TableRowColumns;
			if (tableRowColumns == null)
			{
				throw new ArgumentNullException("values");
			}

			// A name in TableRowColumns that is missing from the group fields makes the dictionary
			// lookup throw.
			Field[] orderedGroups = new Field[tableRowColumns.Length];
			for (int i = 0; i < orderedGroups.Length; i++)
			{
				orderedGroups[i] = groupsByName[tableRowColumns[i]];
			}

			Field[] groupFields;
			// With a totals row but no row columns there would be no field to hold the "--Total--"
			// label. A single unnamed empty column, as long as the data fields, stands in for it.
			if (crossTableConfig.AddRowWithColumnTotals && orderedGroups.Length == 0)
			{
				groupFields = new Field[1]
				{
					new Field("", ConstantColumn.createEmpty(DatasetModule.length(pivotResult.dataFields)))
				};
			}
			else
			{
				groupFields = orderedGroups;
			}

			// The same pivot, now carrying the reordered group fields; the totals builders take
			// their data, sort vectors and groups from here.
			PivotResult groupedResult = new PivotResult(pivotResult.columnSortVector, pivotResult.rowSortVector, groupFields, pivotResult.dataFields, pivotResult.originalFields, pivotResult.rowGroups);

			FSharpOption<Field> rowTotalField;
			// The row-total column is built first because the totals row adds a corner cell only
			// when that column exists.
			if (crossTableConfig.AddColumnWithRowTotals)
			{
				rowTotalField = FSharpOption<Field>.Some(BuildRowTotalField(token, crossTableConfig, groupedResult));
			}
			else
			{
				rowTotalField = null;
			}

			FSharpOption<Field[]> bottomRowFields;
			if (crossTableConfig.AddRowWithColumnTotals)
			{
				// One one-row field per data field, in data field order.
				Field[] columnTotals = BuildColumnTotalFields(token, crossTableConfig, groupedResult);
				Field[] totals;
				if (rowTotalField != null)
				{
					// Corner cell of the totals row under the row-total column: an empty one-row
					// field.
					Field cornerField = new Field("--Total--", ConstantColumn.createEmpty(1));
					totals = ArrayModule.Concat<Field>(new Field[][] { columnTotals, new Field[] { cornerField } });
				}
				else
				{
					totals = columnTotals;
				}

				// Bottom-row cells in final column order: group labels, then data totals, then the
				// optional corner.
				Field[] labels = ArrayModule.MapIndexed<Field, Field>(TotalLabelAppender.Instance, groupFields);
				bottomRowFields = FSharpOption<Field[]>.Some(ArrayModule.Append<Field>(labels, totals));
			}
			else
			{
				bottomRowFields = null;
			}

			// Final column order: group fields, data fields, then the optional row-total column.
			// Example: 2 row columns, 3 pivot values and both totals give 6 fields, and
			// bottomRowFields also has 2 + 3 + 1 = 6 entries.
			Field[][] parts = new Field[3][];
			parts[0] = groupFields;
			parts[1] = groupedResult.dataFields;
			if (rowTotalField != null)
			{
				parts[2] = new Field[1] { rowTotalField.Value };
			}
			else
			{
				parts[2] = Array.Empty<Field>();
			}

			Field[] allFields = ArrayModule.Concat<Field>(parts);
			Field[] dataset;
			if (bottomRowFields != null)
			{
				// Index i of the bottom row is joined onto column i of allFields, which is why
				// both arrays are assembled in the same order.
				dataset = ArrayModule.MapIndexed<Field, Field>(new TotalsColumnAdder(token, bottomRowFields.Value), allFields);
			}
			else
			{
				dataset = allFields;
			}

			// The gradient covers only the pivot's data fields; labels, the total column and the
			// total row do not widen the range.
			return new CrossTableResult(ComputeFieldsGradient(groupedResult.dataFields), dataset);
		}

		/// <summary>
		/// Calculates gradient informations
		/// </summary>
		/// <param name="ds">the dataset</param>
		/// <param name="metric">The metric</param>
		/// <param name="tableColumn">The tablecolumn</param>
		/// <param name="tableRowColumns">The rowcolumn</param>
		/// <param name="token">A cancelation token</param>
		/// <returns>GradientInfo for a single metric</returns>
		public static GradientInfo CalculateSingleGradientInfo(IDataset ds, Metric metric, FSharpOption<string> tableColumn, string[] tableRowColumns, CancellationToken token)
		{
			// A config with no sorting and no totals, since only the data fields' range is needed.
			CrossTableConfig config = new CrossTableConfig(ds, tableRowColumns, tableColumn, FSharpOption<Metric>.Some(metric), null, null, false, false);
			PivotResult pivotResult = PreparePivotResult(token, config);
			return ComputeFieldsGradient(pivotResult.dataFields);
		}

		/// <summary>
		/// Calculates gradient informations
		/// </summary>
		/// <param name="ds">the dataset</param>
		/// <param name="metrics">The metrics</param>
		/// <param name="tableColumn">The tablecolumn</param>
		/// <param name="tableRowColumns">The rowcolumn</param>
		/// <param name="token">A cancelation token</param>
		/// <returns>GradientInfo for each metric</returns>
		public static GradientInfo[] CalculateGradientInfos(IDataset ds, Metric[] metrics, FSharpOption<string> tableColumn, string[] tableRowColumns, CancellationToken token)
		{
			if (metrics == null)
			{
				throw new ArgumentNullException("metrics");
			}

			// One config per metric, sharing the dataset, pivot column and row columns.
			CrossTableConfig[] configs = new CrossTableConfig[metrics.Length];
			for (int i = 0; i < configs.Length; i++)
			{
				configs[i] = new CrossTableConfig(ds, tableRowColumns, tableColumn, FSharpOption<Metric>.Some(metrics[i]), null, null, false, false);
			}

			// Array.Parallel.map keeps results in the same order as metrics, so result i belongs
			// to metrics[i].
			return ArrayModule.Parallel.Map<CrossTableConfig, GradientInfo>(new GradientInfoMapper(token), configs);
		}

		internal static PivotResult PreparePivotResult(CancellationToken token, CrossTableConfig config)
		{
			// Pass-through to PreparePivot with its two arguments swapped.
			return PreparePivot(config, token);
		}

		internal static PivotResult PreparePivotForGradient(CancellationToken token, CrossTableConfig config)
		{
			// Pass-through to PreparePivot with its two arguments swapped.
			return PreparePivot(config, token);
		}

		internal static GradientInfo ComputeFieldGradient(Field field)
		{
			// A constant column has one value for every row, so its range is that value when it is
			// a number and (None, None) otherwise.
			ColumnBase column = field.Column;
			ConstantColumn constantColumn = column as ConstantColumn;
			if (constantColumn != null)
			{
				Cell constant = constantColumn.Constant;
				FSharpOption<decimal> value;
				if (constant.IsNumber)
				{
					value = FSharpOption<decimal>.Some(((Cell.Number)constant).Item);
				}
				else
				{
					value = null;
				}

				return new GradientInfo(value, value);
			}

			CompressedColumn compressedColumn = column as CompressedColumn;
			// Besides constant columns, only compressed columns are handled; any other column type
			// goes to Helper.systemfail.
			if (compressedColumn == null)
			{
				return Helper.systemfail<GradientInfo>("Wrong");
			}

			Cell[] cells;
			// Only the distinct vocabulary values are scanned, not every row, since max and min do
			// not depend on how often a value repeats.
			if (compressedColumn.HasNothing)
			{
				cells = compressedColumn.Vocabulary;
			}
			else
			{
				// When HasNothing is false the first vocabulary entry is left out. Example: 4
				// entries mean entries 1 to 3 are scanned; Math.Max keeps the length at 0 for an
				// empty vocabulary.
				Cell[] vocabulary = compressedColumn.Vocabulary;
				int length = Math.Max(vocabulary.Length - 1, 0);
				cells = new Cell[length];
				for (int i = 0; i < length; i++)
				{
					cells[i] = vocabulary[i + 1];
				}
			}

			// The fold starts from None, so a column without numbers ends with (None, None).
			FSharpOption<Tuple<decimal, decimal>> range = SeqModule.Fold<Cell, FSharpOption<Tuple<decimal, decimal>>>(GradientRangeAccumulator.Instance, null, cells);
			FSharpOption<decimal> maximum = range != null ? FSharpOption<decimal>.Some(range.Value.Item1) : null;
			FSharpOption<decimal> minimum = range != null ? FSharpOption<decimal>.Some(range.Value.Item2) : null;
			return new GradientInfo(maximum, minimum);
		}

		/// <summary>
		/// Computes one range per field and merges them with GradientRangeMerger, starting from
		/// (None, None); an empty array therefore gives (None, None), and a null array throws.
		/// </summary>
		internal static GradientInfo ComputeFieldsGradient<TField>(TField[] fields) where TField : Field
		{
			if (fields == null)
			{
				throw new ArgumentNullException("arrayValue");
			}

			GradientInfo[] gradients = new GradientInfo[fields.Length];
			for (int i = 0; i < gradients.Length; i++)
			{
				gradients[i] = ComputeFieldGradient(fields[i]);
			}

			return ArrayModule.Fold<GradientInfo, GradientInfo>(GradientRangeMerger.Instance, new GradientInfo(null, null), gradients);
		}

		[CompilationArgumentCounts(new int[] { 1, 1, 1 })]
		internal static Field BuildRowTotalField(CancellationToken token, CrossTableConfig config, PivotResult pivotResult)
		{
			Field[] dataFields = pivotResult.dataFields;
			Field[] originalFields = pivotResult.originalFields;
			FSharpOption<int[]> rowSortVector = pivotResult.rowSortVector;
			// rowCount is the number of rows in the data fields and columnCount the number of
			// fields; each total cell reduces one row across all fields.
			int rowCount = DatasetModule.length(dataFields);
			int columnCount = dataFields.Length;
			// Fails when Metric is None, which is why Execute clears the totals flags for configs
			// without a metric.
			Metric metric = config.Metric.Value;
			ColumnBase column;
			switch (metric.Aggregation.Tag)
			{
				case MetricAggregation.Tags.Min:
					// Per-row cells are built in parallel and then compressed into one column.
					column = Compression.compressCells(token, ArrayModule.Parallel.Initialize<Cell>(rowCount, new RowMinSelector(token, dataFields, columnCount)));
					break;
				case MetricAggregation.Tags.Max:
					column = Compression.compressCells(token, ArrayModule.Parallel.Initialize<Cell>(rowCount, new RowMaxSelector(token, dataFields, columnCount)));
					break;
				case MetricAggregation.Tags.First:
					column = Compression.compressCells(token, ArrayModule.Parallel.Initialize<Cell>(rowCount, new FirstFieldCellSelector(dataFields)));
					break;
				case MetricAggregation.Tags.Average:
				// Average and Median are recomputed from the original metric column over each
				// row's input rows, because an average or median of the per-column results
				// generally differs from one taken over all source rows.
				case MetricAggregation.Tags.Median:
					{
						Aggregate.AggregateColumn aggregateColumn = new Aggregate.AggregateColumn(metric.ColumnName, metric.Aggregation.ToAggregationMode());
						Field metricField = DatasetModule.TrySelectField(metric.ColumnName, originalFields);
						int[][] groups;
						// The pivot's rowGroups are used when present; otherwise the input rows
						// are regrouped by TableRowColumns over the original fields.
						if (pivotResult.rowGroups != null)
						{
							groups = pivotResult.rowGroups.Value;
						}
						else
						{
							Field[] rowFields = DatasetModule.TrySelectFields(config.TableRowColumns, originalFields);
							groups = RowGrouping.groupColumns(DatasetModule.length(rowFields), token, FieldModule.selectCompressedColumns(rowFields));
						}

						Field aggregatedField = Aggregate.buildAggregateField(token, aggregateColumn, metricField, groups);
						// The aggregated field follows rowGroups, which stay in unsorted order,
						// while the data fields may have been row-sorted; rowSortVector reorders
						// it so each total sits on its row.
						if (rowSortVector != null)
						{
							column = ArrayModule.Head<Field>(DatasetModule.Build(token, rowSortVector.Value, new Field[1] { aggregatedField })).Column;
						}
						else
						{
							column = aggregatedField.Column;
						}
					}
					break;
				case MetricAggregation.Tags.Sum:
				case MetricAggregation.Tags.Count:
				default:
					// Sum, Count and any other aggregation tag go through PivotCellLoader, one
					// cell per row.
					column = Compression.compressCells(token, ArrayModule.Parallel.Initialize<Cell>(rowCount, new PivotCellLoader(token, dataFields, columnCount)));
					break;
			}

			return new Field("--Total--", column);
		}

		[CompilationArgumentCounts(new int[] { 1, 1, 1 })]
		internal static Field[] BuildColumnTotalFields(CancellationToken token, CrossTableConfig config, PivotResult pivotResult)
		{
			Field[] dataFields = pivotResult.dataFields;
			Field[] originalFields = pivotResult.originalFields;
			FSharpOption<int[]> columnSortVector = pivotResult.columnSortVector;
			int rowCount = DatasetModule.length(dataFields);
			int columnCount = dataFields.Length;
			// Applied last to wrap each total cell as a one-row field named after its data field.
			PivotFieldNamer fieldNamer = new PivotFieldNamer(dataFields);
			Metric metric = config.Metric.Value;
			Cell[] totals;
			switch (metric.Aggregation.Tag)
			{
				case MetricAggregation.Tags.Min:
					// One cell per data field, computed in parallel over rowCount rows each.
					totals = ArrayModule.Parallel.Initialize<Cell>(columnCount, new ColumnMinSelector(token, dataFields, rowCount));
					break;
				case MetricAggregation.Tags.Max:
					totals = ArrayModule.Parallel.Initialize<Cell>(columnCount, new ColumnMaxSelector(token, dataFields, rowCount));
					break;
				case MetricAggregation.Tags.First:
					totals = ArrayModule.Parallel.Initialize<Cell>(columnCount, new FirstCellSelector(token, dataFields));
					break;
				case MetricAggregation.Tags.Average:
				case MetricAggregation.Tags.Median:
					{
						Aggregate.AggregateColumn aggregateColumn = new Aggregate.AggregateColumn(metric.ColumnName, metric.Aggregation.ToAggregationMode());
						// Average and Median totals per pivot value are recomputed from all input
						// rows, for the same reason as in BuildRowTotalField.
						Dataset dataset = new Dataset(originalFields);
						string[] groupColumns;
						// The rows are grouped only by the pivot column; with no pivot column the
						// empty grouping yields a single total over the whole input.
						if (config.TableColumn != null)
						{
							groupColumns = new string[1] { config.TableColumn.Value };
						}
						else
						{
							groupColumns = Array.Empty<string>();
						}

						Tuple<int[][], Field[]> aggregated = Aggregate.RunAggregate(dataset, new Aggregate.AggregateColumn[1] { aggregateColumn }, groupColumns, token, FieldIdentity.Instance, false);
						Field aggregatedField = DatasetModule.TrySelectField(metric.ColumnName, aggregated.Item2);
						Field totalField;
						// The aggregated groups are reordered with columnSortVector, the vector
						// that ordered the pivoted data fields, so total i belongs to data field
						// i.
						if (columnSortVector != null)
						{
							totalField = ArrayModule.Head<Field>(DatasetModule.Build(token, columnSortVector.Value, new Field[1] { aggregatedField }));
						}
						else
						{
							totalField = aggregatedField;
						}

						totals = FieldModule.mapToArray<Cell>(CellIdentity.Instance, token, totalField);
					}
					break;
				case MetricAggregation.Tags.Sum:
				case MetricAggregation.Tags.Count:
				default:
					// Sum, Count and any other aggregation tag go through GroupCellLoader, one
					// cell per data field.
					totals = ArrayModule.Parallel.Initialize<Cell>(columnCount, new GroupCellLoader(token, dataFields, rowCount));
					break;
			}

			return ArrayModule.MapIndexed<Cell, Field>(fieldNamer, totals);
		}

		[CompilationArgumentCounts(new int[] { 1, 1 })]
		internal static PivotResult PreparePivot(CrossTableConfig config, CancellationToken token)
		{
			// Selects only the needed columns, in this order: row columns, then the pivot column,
			// then the metric column.
			List<string> columnNames = new List<string>(config.TableRowColumns);
			if (config.TableColumn != null)
			{
				columnNames.Add(config.TableColumn.Value);
			}

			if (config.Metric != null)
			{
				columnNames.Add(config.Metric.Value.ColumnName);
			}

			Field[] selectedFields = config.InputDataset.SelectFields(token, columnNames.ToArray());
			// The row-key fields are taken by name out of the selection, for pivoting, grouping
			// and deduplication.
			Field[] rowFields = DatasetModule.TrySelectFields(config.TableRowColumns, selectedFields);
			int inputLength = config.InputDataset.Length;
			string[] tableRowColumns = config.TableRowColumns;
			FSharpOption<string> tableColumn = config.TableColumn;
			FSharpOption<Metric> metric = config.Metric;

			FSharpOption<int[]> columnSortVector;
			FSharpOption<int[][]> groups;
			Field[] groupFields;
			Field[] dataFields;
			// The layout is chosen here: pivot column with metric, metric only, pivot column only,
			// no columns at all, or row columns only.
			if (tableColumn != null && metric != null)
			{
				string pivotColumnName = tableColumn.Value;
				Metric metricValue = metric.Value;
				FSharpOption<SortOrderEx> pivotSorting;
				if (config.ColumnsSorting != null)
				{
					// Only the direction of ColumnsSorting is handed to pivoting, as ascending or
					// descending.
					pivotSorting = FSharpOption<SortOrderEx>.Some(config.ColumnsSorting.Value.IsDescending ? SortOrderEx.Descending : SortOrderEx.Ascending);
				}
				else
				{
					pivotSorting = null;
				}

				PivotingConfig pivotingConfig = new PivotingConfig(
					FSharpOption<MetricAggregation>.Some(metricValue.Aggregation),
					inputLength,
					rowFields,
					DatasetModule.TrySelectField(metricValue.ColumnName, selectedFields),
					DatasetModule.TrySelectField(pivotColumnName, selectedFields),
					pivotSorting,
					true);
				Tuple<FSharpOption<int[]>, int[][], Field[], Field[], FSharpOption<Field>> pivoted = Pivoting.Execute(pivotingConfig, token);
				FSharpOption<Field> labelField = pivoted.Item5;
				// When pivoting returns a label field, it takes the slot of the selected field
				// with the same name, so totals and row sorting, which read selectedFields, use
				// it.
				if (labelField != null)
				{
					FSharpOption<int> labelIndex = ArrayModule.TryFindIndex<Field>(new FieldNameMatcher(labelField.Value), selectedFields);
					if (labelIndex != null)
					{
						selectedFields[labelIndex.Value] = labelField.Value;
					}
				}

				// Pivoting's outputs are read by position: column sort vector, row groups, group
				// fields, data fields, label field.
				columnSortVector = pivoted.Item1;
				groups = FSharpOption<int[][]>.Some(pivoted.Item2);
				groupFields = pivoted.Item3;
				dataFields = pivoted.Item4;
			}
			else if (metric != null)
			{
				// Metric only: one result row per distinct row-key combination, with the metric
				// aggregated into a single data field; RunAggregate's groups become rowGroups.
				Metric metricValue = metric.Value;
				Dataset dataset = new Dataset(selectedFields);
				Aggregate.AggregateColumn aggregateColumn = new Aggregate.AggregateColumn(metricValue.ColumnName, metricValue.Aggregation.ToAggregationMode());
				Tuple<int[][], Field[]> aggregated = Aggregate.RunAggregate(dataset, new Aggregate.AggregateColumn[1] { aggregateColumn }, tableRowColumns, token, FieldPassThrough.Instance, true);
				columnSortVector = null;
				groups = FSharpOption<int[][]>.Some(aggregated.Item1);
				groupFields = DatasetModule.SelectFields(tableRowColumns, aggregated.Item2);
				dataFields = new Field[1] { DatasetModule.SelectField(metricValue.ColumnName, aggregated.Item2) };
			}
			else if (tableColumn != null)
			{
				// Pivot column only: with no metric there are no values to spread, so each
				// distinct pivot value becomes an empty column over the distinct row combinations,
				// giving just the table layout.
				string pivotColumnName = tableColumn.Value;
				Field[] distinctRows = Deduplicate.AllColumns(token, new Dataset(rowFields));
				int distinctCount = DatasetModule.length(distinctRows);
				Field pivotField = DatasetModule.TrySelectField(pivotColumnName, selectedFields);
				Cell[] uniqueValues = pivotField.GetUniqueValues(token);
				if (uniqueValues == null)
				{
					throw new ArgumentNullException("array");
				}

				Tuple<Cell, Field>[] valueColumns = new Tuple<Cell, Field>[uniqueValues.Length];
				for (int i = 0; i < valueColumns.Length; i++)
				{
					Cell value = uniqueValues[i];
					valueColumns[i] = new Tuple<Cell, Field>(value, new Field(value.ToString(), ConstantColumn.createEmpty(distinctCount)));
				}

				FSharpOption<int[]> sortVector = null;
				Tuple<Cell, Field>[] orderedColumns = valueColumns;
				// The columns are reordered by their pivot values and the vector is kept as
				// columnSortVector. Example: values [B, A] sorted ascending put A's column before
				// B's.
				if (config.ColumnsSorting != null)
				{
					int[] vector = Sorting.GetSortVectorForArray<Cell>(token, config.ColumnsSorting.Value, uniqueValues);
					orderedColumns = Sorting.SortArrayWithVector<Tuple<Cell, Field>>(vector, valueColumns);
					sortVector = FSharpOption<int[]>.Some(vector);
				}

				if (orderedColumns == null)
				{
					throw new ArgumentNullException("values");
				}

				Field[] columnFields = new Field[orderedColumns.Length];
				for (int i = 0; i < columnFields.Length; i++)
				{
					columnFields[i] = orderedColumns[i].Item2;
				}

				columnSortVector = sortVector;
				groups = null;
				groupFields = distinctRows;
				dataFields = columnFields;
			}
			else if (tableRowColumns != null && tableRowColumns.Length == 0)
			{
				// No row columns, pivot column or metric: an empty table whose rowGroups is an
				// empty array rather than None.
				columnSortVector = null;
				groups = FSharpOption<int[][]>.Some(Array.Empty<int[]>());
				groupFields = Array.Empty<Field>();
				dataFields = Array.Empty<Field>();
			}
			else
			{
				// Row columns only: the distinct row combinations, with no data fields and no
				// groups.
				columnSortVector = null;
				groups = null;
				groupFields = Deduplicate.AllColumns(token, new Dataset(rowFields));
				dataFields = Array.Empty<Field>();
			}

			// The row count is taken from whichever side has rows, so layouts without data fields
			// still count group rows. Sorting is skipped for 0 or 1 rows, which have nothing to
			// reorder.
			int rowCount = Math.Max(DatasetModule.length(groupFields), DatasetModule.length(dataFields));
			FSharpOption<int[]> rowSortVector = null;
			Field[] sortedGroupFields = groupFields;
			Field[] sortedDataFields = dataFields;
			FSharpOption<int[][]> resultGroups = groups;
			if (config.RowsSorting != null && rowCount > 1)
			{
				RowsSort rowSorting = config.RowsSorting.Value;
				int[][] rowGroups;
				// Each result row needs its input-row group to compute a sort key; layouts without
				// groups regroup the input by the row fields.
				if (groups != null)
				{
					rowGroups = groups.Value;
				}
				else
				{
					rowGroups = RowGrouping.groupColumns(config.InputDataset.Length, token, FieldModule.selectCompressedColumns(rowFields));
				}

				// Each result row gets one sort key: the RowsSort field aggregated over that row's
				// input rows with RowsSort's own aggregation.
				Aggregate.AggregateColumn sortAggregate = new Aggregate.AggregateColumn(rowSorting.FieldName, rowSorting.Aggregation.ToAggregationMode());
				FSharpOption<Field> matchingField = ArrayModule.TryFind<Field>(new RowSortMatcher(rowSorting), selectedFields);
				Field sortSource;
				// A selected field with the sort name is reused; otherwise that field is read from
				// the input dataset.
				if (matchingField != null)
				{
					sortSource = matchingField.Value;
				}
				else
				{
					sortSource = DatasetModule.TrySelectField(rowSorting.FieldName, config.InputDataset.SelectFields(token, new string[1] { rowSorting.FieldName }));
				}

				Field sortField = Aggregate.buildAggregateField(token, sortAggregate, sortSource, rowGroups);
				CompressedColumn sortColumn = sortField.Column as CompressedColumn;
				// Rows are reordered only when the aggregated key is a compressed column;
				// otherwise the fields keep their order and rowSortVector stays None.
				if (sortColumn != null)
				{
					Sorting.SortField[] sortFields = new Sorting.SortField[1]
					{
						new Sorting.SortField(sortColumn, rowSorting.SortOrder)
					};
					int[] vector = Sorting.GetSortVector(token, sortFields);
					// The same vector reorders group and data fields so their rows stay aligned.
					sortedGroupFields = DatasetModule.Build(token, vector, groupFields);
					sortedDataFields = DatasetModule.Build(token, vector, dataFields);
					rowSortVector = FSharpOption<int[]>.Some(vector);
				}

				// The groups are stored in their unsorted order even after sorting, which is why
				// consumers pair them with rowSortVector.
				resultGroups = FSharpOption<int[][]>.Some(rowGroups);
			}

			// originalFields receives selectedFields, including any label-field replacement made
			// during pivoting.
			return new PivotResult(columnSortVector, rowSortVector, sortedGroupFields, sortedDataFields, selectedFields, resultGroups);
		}
	}
}
