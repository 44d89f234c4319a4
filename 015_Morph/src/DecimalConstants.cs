// Moved unchanged out of VerificationChecks.cs (which stays out of the build); RepeatIndexing reads it.
using System;
using Microsoft.FSharp.Core;

internal static class DecimalConstants
{
  internal static readonly FSharpFunc<decimal, bool> DecimalPredicate = RepeatIndexing.DecimalPredicate.Instance;
  internal static readonly decimal DecimalLimit = Convert.ToDecimal(268435446);
  internal static int ReservedCount;
}
