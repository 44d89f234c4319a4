/*
 * Picks the longer of two TimeSpan values; equal inputs return b.
 */
using System;

namespace Morph.Server.BusinessLogic.Helper;

public static class TimeMath
{
    public static TimeSpan Max(TimeSpan a, TimeSpan b) => a > b ? a : b;
}
