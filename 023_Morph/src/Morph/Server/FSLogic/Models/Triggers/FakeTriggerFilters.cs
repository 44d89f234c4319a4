/*
 * Defines serializable poller and listener trigger filters, each holding one optional string
 * value, and decides when two filters match: only when both are the same concrete filter type and
 * their raw values are equal under F# generic structural equality.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.FSLogic.Models.Triggers
{
	[Serializable]
	public sealed partial class FakePollerFilter : PollerFilterBase
	{
		internal FilterOptionalStringValue preconditionString1;

		public override bool IsTheSameAs(PollerFilterBase another)
		{
			// Any other filter type derived from the same base gives false.
			if (another is FakePollerFilter fakePollerFilter)
			{
				return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(preconditionString1.rawValue, fakePollerFilter.preconditionString1.rawValue);
			}
			return false;
		}
	}
}

namespace Morph.Server.FSLogic.Models.Triggers.TriggerFilters
{
	[Serializable]
	public sealed partial class FakeListenerFilter : ListenerFilterBase
	{
		internal FilterOptionalStringValue preconditionString1;

		public override bool IsTheSameAs(ListenerFilterBase another)
		{
			if (another is FakeListenerFilter fakeListenerFilter)
			{
				// Matches the poller filter's comparison, applied to listener filters.
				return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(preconditionString1.rawValue, fakeListenerFilter.preconditionString1.rawValue);
			}
			return false;
		}
	}
}
