using System;

namespace Morph.Engine.Statistic
{
    /// <summary>
    /// The module-level values of StatisticFunctions (the compiled start-up holder): the one random
    /// generator its random pivot selection shares.
    /// </summary>
    internal static class StatisticFunctionsStartup
    {
        internal static readonly Random SharedRandom = new Random();
    }
}
