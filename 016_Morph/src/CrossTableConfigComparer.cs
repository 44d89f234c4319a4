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
	/// Folds the eight fields in from tc down to sv. Each step is num = -1640531527 + (fieldHash +
	/// (num &lt;&lt; 6) + (num &gt;&gt; 2)), and int overflow wraps. It reads the same fields as
	/// AreEqual, so equal configs hash alike.
	/// </summary>
	[DebuggerNonUserCode]
	[SpecialName]
	[CompilerGenerated]
	internal static int ComputeHashCode(IEqualityComparer a, CrossTableConfig b, Unit Z) {
		int num = 0;
		// With num at 0 and tc true, this gives -1640531527 + 1 = -1640531526.
		num = -1640531527 + ((b.tc ? 1 : 0) + ((num << 6) + (num >> 2)));
		num = -1640531527 + ((b.tb ? 1 : 0) + ((num << 6) + (num >> 2)));
		num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<RowsSort>>(a, b.ta) + ((num << 6) + (num >> 2)));
		num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<SortOrder>>(a, b.sz) + ((num << 6) + (num >> 2)));
		num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Metric>>(a, b.sy) + ((num << 6) + (num >> 2)));
		num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(a, b.sx) + ((num << 6) + (num >> 2)));
		num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string[]>(a, b.sw) + ((num << 6) + (num >> 2)));
		return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IDataset>(a, b.sv) + ((num << 6) + (num >> 2)));
	}

	/// <summary>
	/// Checks sv through tc in turn and stops at the first difference. A null b gives false.
	/// </summary>
	[DebuggerNonUserCode]
	[SpecialName]
	[CompilerGenerated]
	internal static bool AreEqual(CrossTableConfig a, CrossTableConfig b, IEqualityComparer c, Unit d) {
		if (b == null)
		{
			return false;
		}
		if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(c, a.sv, b.sv))
		{
			return false;
		}
		if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(c, a.sw, b.sw))
		{
			return false;
		}
		if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(c, a.sx, b.sx))
		{
			return false;
		}
		if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(c, a.sy, b.sy))
		{
			return false;
		}
		if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(c, a.sz, b.sz))
		{
			return false;
		}
		if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(c, a.ta, b.ta))
		{
			return false;
		}
		// The two bools are compared directly, without the comparer.
		if (a.tb != b.tb)
		{
			return false;
		}
		if (a.tc != b.tc)
		{
			return false;
		}
		return true;
	}
}
