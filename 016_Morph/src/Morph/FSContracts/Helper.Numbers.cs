using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    public static partial class Helper
    {
        /// <summary>Days from 0001-01-01 to the OLE Automation epoch 1899-12-30: the smallest date number is its negative.</summary>
        public static decimal timeDiffForOACaseDates => 657435m;

        /// <summary>The date number of the last moment of 9999-12-31, the largest date a number can stand for.</summary>
        public static decimal maxDate => (decimal)DateTime.MaxValue.ToOADate();

        /// <summary>True for a number that stands for a date (an OLE Automation date from 0001-01-01 to 9999-12-31).</summary>
        public static bool isOADate(decimal x) => x > -timeDiffForOACaseDates && x <= maxDate;

        /// <summary>True when the number can be shown as a date.</summary>
        public static bool canBeDate(decimal x) => isOADate(x);

        /// <summary>The date the number stands for, or None when it is no date number.</summary>
        public static FSharpOption<DateTime> getAsDate(decimal x) =>
            isOADate(x) ? FSharpOption<DateTime>.Some(DateTime.FromOADate((double)x)) : null;

        /// <summary>The number as a long when it is whole and fits, else None.</summary>
        public static FSharpOption<long> getAsWhole(decimal x) =>
            isIntegral(x) && x >= long.MinValue && x <= long.MaxValue ? FSharpOption<long>.Some((long)x) : null;

        /// <summary>The number as an int when it is whole and fits, else None.</summary>
        public static FSharpOption<int> TryToInt(decimal x) =>
            isIntegral(x) && x >= int.MinValue && x <= int.MaxValue ? FSharpOption<int>.Some((int)x) : null;

        /// <summary>The number as an int when it is whole and fits, else None (as TryToInt).</summary>
        public static FSharpOption<int> DecimalToInt(decimal x) => TryToInt(x);
    }
}
