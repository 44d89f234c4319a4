/*
 * Maps one field of the first cross-merge input to its output column, repeating each source row
 * copies times in a row, so a column a, b with copies 3 becomes a a a b b b.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

[Serializable]
internal sealed class ColumnRepeater : FSharpFunc<Field, Field>
{
	public int repeats;

	public int copies;

	public CancellationToken cancellation;

	public int targetCode;

	[DebuggerNonUserCode]
	internal ColumnRepeater(int repeats, int copies, CancellationToken cancellation, int targetCode)
	{
		this.repeats = repeats;
		this.copies = copies;
		this.cancellation = cancellation;
		this.targetCode = targetCode;
	}

	/// <summary>
	/// Constant columns only get the new length targetCode, compressed columns are rebuilt by
	/// FieldOps.RepeatColumn from their first repeats rows, and any other column kind fails.
	/// </summary>
	public override Field Invoke(Field field)
	{
		ColumnBase column = field.Column;
		if (column is ConstantColumn)
		{
			ConstantColumn constantColumn = (ConstantColumn)column;
			return new Field(field, new ConstantColumn(targetCode, constantColumn.Constant));
		}
		if (column is CompressedColumn)
		{
			CompressedColumn compressedColumn = (CompressedColumn)column;
			return FieldOps.RepeatColumn(repeats, copies, cancellation, targetCode, field, compressedColumn, null);
		}
		return Helper.systemfail<Field>(StringLookup.LookupString(-1667707438));
	}
}
