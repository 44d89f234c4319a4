/*
 * Orders two CompressedBitArray values field by field, returning only -1, 0 or 1, with
 * CompareChecked and Compare following the same chain. Neither method checks its arguments for
 * null, so both need non-null inputs, and the Unit parameter is not read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

[Serializable]
internal static class CompressedBitArrayComparer
{
	/// <summary>
	/// Orders by _length, then _countUL, _bitWidthUL and _mask, and the first unequal field decides. Compare below gives
	/// the same result for any pair.
	/// </summary>
	[SpecialName]
	[CompilerGenerated]
	internal static int CompareChecked(CompressedBitArray a, CompressedBitArray b, Unit d)
	{
		_ = LanguagePrimitives.GenericComparer;
		int first = a._length;
		int second = b._length;
		// Subtracting two comparison flags gives the sign without the overflow that a - b could
		// cause; for lengths 5 and 3 this is 1 - 0 = 1, and for 3 and 5 it is 0 - 1 = -1.
		int num3 = ((first > second) ? 1 : 0) - ((first < second) ? 1 : 0);
		if (num3 < 0)
		{
			return num3;
		}
		if (num3 > 0)
		{
			return num3;
		}
		_ = LanguagePrimitives.GenericComparer;
		// The ulong fields compare as unsigned, so a value above long.MaxValue still ranks above a
		// small one.
		ulong num = a._countUL;
		ulong num2 = b._countUL;
		int num4 = ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
		if (num4 < 0)
		{
			return num4;
		}
		if (num4 > 0)
		{
			return num4;
		}
		_ = LanguagePrimitives.GenericComparer;
		num = a._bitWidthUL;
		num2 = b._bitWidthUL;
		int num5 = ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
		if (num5 < 0)
		{
			return num5;
		}
		if (num5 > 0)
		{
			return num5;
		}
		_ = LanguagePrimitives.GenericComparer;
		num = a._mask;
		num2 = b._mask;
		// The last field returns its sign directly, so a pair with all four fields equal gives 0.
		return ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
	}

	[SpecialName]
	[CompilerGenerated]
	internal static int Compare(CompressedBitArray a, CompressedBitArray b, Unit Z)
	{
		int first = a._length;
		int second = b._length;
		int num3 = ((first > second) ? 1 : 0) - ((first < second) ? 1 : 0);
		if (num3 < 0)
		{
			return num3;
		}
		if (num3 > 0)
		{
			return num3;
		}
		ulong num = a._countUL;
		ulong num2 = b._countUL;
		int num4 = ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
		if (num4 < 0)
		{
			return num4;
		}
		if (num4 > 0)
		{
			return num4;
		}
		num = a._bitWidthUL;
		num2 = b._bitWidthUL;
		int num5 = ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
		if (num5 < 0)
		{
			return num5;
		}
		if (num5 > 0)
		{
			return num5;
		}
		num = a._mask;
		num2 = b._mask;
		return ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
	}
}
