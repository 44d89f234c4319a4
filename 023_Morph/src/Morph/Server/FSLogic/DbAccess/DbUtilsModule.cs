using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;

namespace Morph.Server.FSLogic.DbAccess
{
    /// <summary>
    /// Conversions the stores' mappers share: optional times kept as Unix milliseconds.
    /// </summary>
    public static class DbUtilsModule
    {
        /// <summary>An optional Unix-millisecond time as an optional UTC date; None stays None.</summary>
        public static FSharpOption<DateTime> mapDateUnixEpochOption(FSharpOption<long> value) =>
            value == null ? FSharpOption<DateTime>.None : FSharpOption<DateTime>.Some(DateTimeUtil.FromUnixTimestampMilliseconds(value.Value));

        /// <summary>An optional date as UTC (as the stores read their LastUpdated times); None stays None.</summary>
        public static FSharpOption<DateTime> mapDateOption(FSharpOption<DateTime> value) =>
            value == null ? FSharpOption<DateTime>.None : FSharpOption<DateTime>.Some(value.Value.ToUniversalTime());
    }
}
