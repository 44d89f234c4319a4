// The structural equality with a comparer that Equals(object, IEqualityComparer) of the
// FillHelpers grouping mode and plan (FillHelpers.cs) calls: the same case and, case by case,
// the same fields, compared with the given comparer (F# structural equality).
using System.Collections;
using Microsoft.FSharp.Core;

internal static partial class FillHelpers
{
	internal abstract partial class GroupingMode
	{
		internal bool StructuralEquals(GroupingMode that, IEqualityComparer comparer)
		{
			if (that == null)
			{
				return false;
			}
			if ((this is Grouped) != (that is Grouped))
			{
				return false;
			}
			if (this is Grouped grouped)
			{
				return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, grouped.GroupFields, ((Grouped)that).GroupFields);
			}
			return true;
		}
	}

	internal sealed partial class GroupingPlan
	{
		internal bool StructuralEquals(GroupingPlan that, IEqualityComparer comparer)
		{
			if (that == null)
			{
				return false;
			}
			return Mode.StructuralEquals(that.Mode, comparer)
				&& LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, Fields, that.Fields);
		}
	}
}
