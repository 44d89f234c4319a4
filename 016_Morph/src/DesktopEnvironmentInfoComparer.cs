/*
 * Orders and hashes DesktopEnvironmentInfo values. Compare and CompareWith rank by vh, vi, vj, vk
 * and vl in that order and stop at the first nonzero result. CompareWith differs only in using its
 * caller's IComparer for vi and vk, where Compare uses the F# generic comparer. GetHash folds vl,
 * vk, vj, vi, vh and vg into one int, applying the same shift-and-add step to each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.LicensingTypes;

[Serializable]
internal static class DesktopEnvironmentInfoComparer
{
	[DebuggerNonUserCode]
	[SpecialName]
	[CompilerGenerated]
	internal static int Compare(DesktopEnvironmentInfo a, DesktopEnvironmentInfo b, Unit d)
	{
		_ = LanguagePrimitives.GenericComparer;
		// CompareOrdinal compares by char code, and its result can be any int, not just -1, 0 or
		// 1; a null string ranks below any non-null one.
		int num = string.CompareOrdinal(a.vh, b.vh);
		if (num < 0)
		{
			return num;
		}
		if (num > 0)
		{
			return num;
		}
		int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, a.vi, b.vi);
		if (num2 < 0)
		{
			return num2;
		}
		if (num2 > 0)
		{
			return num2;
		}
		_ = LanguagePrimitives.GenericComparer;
		int num3 = string.CompareOrdinal(a.vj, b.vj);
		if (num3 < 0)
		{
			return num3;
		}
		if (num3 > 0)
		{
			return num3;
		}
		int num4 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, a.vk, b.vk);
		if (num4 < 0)
		{
			return num4;
		}
		if (num4 > 0)
		{
			return num4;
		}
		_ = LanguagePrimitives.GenericComparer;
		return string.CompareOrdinal(a.vl, b.vl);
	}

	[DebuggerNonUserCode]
	[SpecialName]
	[CompilerGenerated]
	internal static int CompareWith(IComparer a, DesktopEnvironmentInfo b, DesktopEnvironmentInfo c, Unit d)
	{
		int num = string.CompareOrdinal(b.vh, c.vh);
		if (num < 0)
		{
			return num;
		}
		if (num > 0)
		{
			return num;
		}
		// The supplied comparer a is used only for vi and vk; the three string fields always
		// compare ordinally.
		int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(a, b.vi, c.vi);
		if (num2 < 0)
		{
			return num2;
		}
		if (num2 > 0)
		{
			return num2;
		}
		int num3 = string.CompareOrdinal(b.vj, c.vj);
		if (num3 < 0)
		{
			return num3;
		}
		if (num3 > 0)
		{
			return num3;
		}
		int num4 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(a, b.vk, c.vk);
		if (num4 < 0)
		{
			return num4;
		}
		if (num4 > 0)
		{
			return num4;
		}
		return string.CompareOrdinal(b.vl, c.vl);
	}

	[DebuggerNonUserCode]
	[SpecialName]
	[CompilerGenerated]
	internal static int GetHash(IEqualityComparer a, DesktopEnvironmentInfo b, Unit d)
	{
		int num = 0;
		// A null string adds 0, so with vl null the first step gives num = -1640531527 + 0 =
		// -1640531527.
		int num2 = ((b.vl == null) ? 0 : b.vl.GetHashCode());
		num = -1640531527 + (num2 + ((num << 6) + (num >> 2)));
		num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(a, b.vk) + ((num << 6) + (num >> 2)));
		int num3 = ((b.vj == null) ? 0 : b.vj.GetHashCode());
		num = -1640531527 + (num3 + ((num << 6) + (num >> 2)));
		num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(a, b.vi) + ((num << 6) + (num >> 2)));
		int num4 = ((b.vh == null) ? 0 : b.vh.GetHashCode());
		num = -1640531527 + (num4 + ((num << 6) + (num >> 2)));
		int num5 = ((b.vg == null) ? 0 : b.vg.GetHashCode());
		// vg enters last, so it is the only field added without any later shifting.
		return -1640531527 + (num5 + ((num << 6) + (num >> 2)));
	}
}
