/*
 * AppendLookupColumn takes one cell from the dataset of an action's second input. It appends that
 * cell to the first input's fields as a constant column, repeated for every row of the first
 * input. The nested FSharpFunc subclasses wrap curried printf formatters so that the error
 * messages can be built from two arguments. Boxes only holds a SmartThreadPoolTaskScheduler,
 * either directly or inside an F# ref cell.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;

[CompilationMapping(SourceConstructFlags.Module)]
internal static class LookupColumnModule
{
	/// <summary>
	/// The attribute records two curried arguments of one value each, so F# callers see context and
	/// action as separate parameters.
	/// </summary>
	[CompilationArgumentCounts(new int[]
	{
		1,
		1
	})]
	internal static Field[] AppendLookupColumn(EvaluationContext context, PeekAction action)
		{
			Dataset target = action.FirstInput.Dataset;
			Field[] fields = target.Fields;
			int rowCount = target.Length;
			Dataset source = action.SecondInput.Dataset;
			string tableName = action.SecondInput.Table.Name;
			int sourceRowCount = source.Length;
			string columnName = action.ColumnName2;
			int rowIndex;
			// UseLastRow picks the last source row. Otherwise RowNumber is 1-based: 3 gives index
			// 2, while a missing, zero or negative value throws. On an empty source, UseLastRow
			// yields -1, and the next check catches that.
			if (action.UseLastRow)
			{
				rowIndex = sourceRowCount - 1;
			}
			else
			{
				int? requestedRow = action.RowNumber.GetIntValue(context.Model.Parameters, action.FirstInput);
				if (requestedRow.HasValue && requestedRow.Value > 0)
				{
					rowIndex = requestedRow.Value - 1;
				}
				else
				{
					throw new Exception(StringLookup.LookupString(-1667718619));
				}
			}
			// This check runs before the bounds check, so an empty table reports itself by name
			// instead of failing on index -1.
			if (sourceRowCount == 0)
			{
				PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string> emptyFormat = new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667718590));
				string emptyMessage = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(emptyFormat).Invoke(tableName);
				throw new Exception(emptyMessage);
			}
			// RowNumber 5 on a 3-row source gives index 4, and 4 >= 3 throws. The message shows
			// the table name and the zero-based index, not the requested row number.
			if (rowIndex >= sourceRowCount)
			{
				PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>> rowFormat = new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>(StringLookup.LookupString(-1667718535));
				FSharpFunc<string, FSharpFunc<int, string>> rowFormatter = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(rowFormat);
				string rowMessage = FSharpFunc<string, int>.InvokeFast<string>(new CurriedStringIntFunc(rowFormatter), tableName, rowIndex);
				throw new Exception(rowMessage);
			}
			// FindField returns None (null) when the source has no such column. The error message
			// then includes both the column name and the table name.
			FSharpOption<Field> foundField = source.FindField(columnName);
			if (foundField == null)
			{
				PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>> columnFormat = new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>(StringLookup.LookupString(-1667718266));
				FSharpFunc<string, FSharpFunc<string, string>> columnFormatter = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(columnFormat);
				string columnMessage = FSharpFunc<string, string>.InvokeFast<string>(new CurriedStringStringFunc(columnFormatter), columnName, tableName);
				throw new Exception(columnMessage);
			}
			Field column = foundField.Value;
			// The new field keeps the source column's name and meta column. It holds
			// column[rowIndex] repeated rowCount times, goes through action.InvolvedField, and is
			// then appended to the target's fields.
			return DatasetModule.AppendField(action.InvolvedField(new Field(columnName, new ConstantColumn(rowCount, column[rowIndex]), column.MetaColumn)), fields);
		}

	/// <summary>
	/// Forwards each call unchanged to the wrapped second stage of a curried string-then-int
	/// formatter.
	/// </summary>
	[Serializable]
	internal sealed class BoxedIntToString : FSharpFunc<int, string>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public FSharpFunc<int, string> Wrapped;

		[DebuggerNonUserCode]
		internal BoxedIntToString(FSharpFunc<int, string> wrapped)
		{
			this.Wrapped = wrapped;
		}

		public override string Invoke(int value)
		{
			return this.Wrapped.Invoke(value);
		}
	}

	/// <summary>
	/// Applying the string argument returns the formatter's next stage wrapped in BoxedIntToString,
	/// so InvokeFast can apply the string and then the int.
	/// </summary>
	[Serializable]
	internal sealed class CurriedStringIntFunc : FSharpFunc<string, FSharpFunc<int, string>>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public FSharpFunc<string, FSharpFunc<int, string>> Wrapped;

		[DebuggerNonUserCode]
		internal CurriedStringIntFunc(FSharpFunc<string, FSharpFunc<int, string>> wrapped)
		{
			this.Wrapped = wrapped;
		}

		public override FSharpFunc<int, string> Invoke(string value)
		{
			FSharpFunc<int, string> next = this.Wrapped.Invoke(value);
			return new LookupColumnModule.BoxedIntToString(next);
		}
	}

	/// <summary>
	/// Works the same way for two string arguments: the first application returns the next stage
	/// wrapped in BoxedStringToString.
	/// </summary>
	[Serializable]
	internal sealed class CurriedStringStringFunc : FSharpFunc<string, FSharpFunc<string, string>>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public FSharpFunc<string, FSharpFunc<string, string>> Wrapped;

		[DebuggerNonUserCode]
		internal CurriedStringStringFunc(FSharpFunc<string, FSharpFunc<string, string>> wrapped)
		{
			this.Wrapped = wrapped;
		}

		public override FSharpFunc<string, string> Invoke(string value)
		{
			FSharpFunc<string, string> next = this.Wrapped.Invoke(value);
			return new LookupColumnModule.BoxedStringToString(next);
		}
	}

	/// <summary>
	/// Forwards each call unchanged to the wrapped second stage of a curried two-string formatter.
	/// </summary>
	[Serializable]
	internal sealed class BoxedStringToString : FSharpFunc<string, string>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public FSharpFunc<string, string> Wrapped;

		[DebuggerNonUserCode]
		internal BoxedStringToString(FSharpFunc<string, string> wrapped)
		{
			this.Wrapped = wrapped;
		}

		public override string Invoke(string value)
		{
			return this.Wrapped.Invoke(value);
		}
	}
}

internal static partial class Boxes
{
	[CompilationMapping(SourceConstructFlags.Closure)]
	[Serializable]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[SpecialName]
	internal sealed partial class ValueHolder
	{
		/// <summary>
		/// A public, mutable field holding the scheduler given at construction.
		/// </summary>
		public SmartThreadPoolTaskScheduler Source;

		public ValueHolder(SmartThreadPoolTaskScheduler source)
		{
			this.Source = source;
		}
	}

	[CompilationMapping(SourceConstructFlags.Closure)]
	[SpecialName]
	[Serializable]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal sealed class CellHolder
	{
		/// <summary>
		/// Holds the scheduler through an FSharpRef. Any code that shares this cell sees a
		/// scheduler stored into it later, not just the original one.
		/// </summary>
		public FSharpRef<SmartThreadPoolTaskScheduler> Cell;

		public CellHolder(FSharpRef<SmartThreadPoolTaskScheduler> cell)
		{
			this.Cell = cell;
		}
	}
}
