/*
 * Look-back periods for log searches; each value's Description attribute holds its display text.
 */
using System.ComponentModel;

namespace Morph.Server.Monitor
{
    internal enum LogSearchPeriod
    {
        [DescriptionAttribute("30 days")]
        Days30,

        [DescriptionAttribute("60 days")]
        Days60,

        [DescriptionAttribute("90 days")]
        Days90
    }
}
