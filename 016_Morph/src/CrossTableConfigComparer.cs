using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.CrossTableConfig;
using Morph.FSContracts.SortTypes;

[Serializable]
internal static class CrossTableConfigComparer {
	/// <summary>
	/// Folds the eight fields in from _addColumnWithRowTotals down to _inputDataset. Each step is num = -1640531527 + (fieldHash +
	/// (num &lt;&lt; 6) + (num &gt;&gt; 2)), and int overflow wraps. It reads the same fields as
	/// AreEqual, so equal configs hash alike.
	/// </summary>
	[DebuggerNonUserCode]
	[SpecialName]
	[CompilerGenerated]
	internal static int ComputeHashCode(IEqualityComparer a, CrossTableConfig b, Unit Z) {
		int num = 0;
		// With num at 0 and _addColumnWithRowTotals true, this gives -1640531527 + 1 = -1640531526.
		num = -1640531527 + ((b._addColumnWithRowTotals ? 1 : 0) + ((num << 6) + (num >> 2)));
		num = -1640531527 + ((b._addRowWithColumnTotals ? 1 : 0) + ((num << 6) + (num >> 2)));
		num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<RowsSort>>(a, b._rowsSorting) + ((num << 6) + (num >> 2)));
		num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<SortOrder>>(a, b._columnsSorting) + ((num << 6) + (num >> 2)));
		num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Metric>>(a, b._metric) + ((num << 6) + (num >> 2)));
		num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(a, b._tableColumn) + ((num << 6) + (num >> 2)));
		num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string[]>(a, b._tableRowColumns) + ((num << 6) + (num >> 2)));
		return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IDataset>(a, b._inputDataset) + ((num << 6) + (num >> 2)));
	}

	/// <summary>
	/// Checks _inputDataset through _addColumnWithRowTotals in turn and stops at the first difference. A null b gives false.
	/// </summary>
	[DebuggerNonUserCode]
	[SpecialName]
	[CompilerGenerated]
	internal static bool AreEqual(CrossTableConfig a, CrossTableConfig b, IEqualityComparer c, Unit d) {
		if (b == null)
		{
			return false;
		}
		if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(c, a._inputDataset, b._inputDataset))
		{
			return false;
		}
		if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(c, a._tableRowColumns, b._tableRowColumns))
		{
			return false;
		}
		if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(c, a._tableColumn, b._tableColumn))
		{
			return false;
		}
		if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(c, a._metric, b._metric))
		{
			return false;
		}
		if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(c, a._columnsSorting, b._columnsSorting))
		{
			return false;
		}
		if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(c, a._rowsSorting, b._rowsSorting))
		{
			return false;
		}
		// The two bools are compared directly, without the comparer.
		if (a._addRowWithColumnTotals != b._addRowWithColumnTotals)
		{
			return false;
		}
		if (a._addColumnWithRowTotals != b._addColumnWithRowTotals)
		{
			return false;
		}
		return true;
	}
}
