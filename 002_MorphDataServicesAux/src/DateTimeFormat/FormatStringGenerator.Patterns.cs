namespace Morph.DataServices.Aux.DateTimeFormat;

public static partial class DateTimeFormatDetector
{
    internal partial class FormatStringGenerator
    {
        const TokenFmt AnyNamedDay = TokenFmt.F_ddd | TokenFmt.F_dddd;
        const TokenFmt AnyDayNameSep = TokenFmt.S_CommaSpace | TokenFmt.S_Comma | TokenFmt.S_Space;
        const TokenFmt AnyCompoundDate = TokenFmt.F_yyyyMM | TokenFmt.F_yyyyMMdd | TokenFmt.F_yyyyMMddHH |
                                         TokenFmt.F_yyyyMMddHHmm | TokenFmt.F_yyyyMMddHHmmss;
        const TokenFmt AnySign = TokenFmt.S_Plus | TokenFmt.S_Dash;
        // Numeric pieces that may stand for the hours of a zone offset: a two-digit run always
        // keeps F_yy, a one-digit run never does.
        const TokenFmt TwoDigitNumber = TokenFmt.F_yy | TokenFmt.F_HH | TokenFmt.F_hh | TokenFmt.F_mm | TokenFmt.F_ss;
        const TokenFmt OneDigitNumber = TokenFmt.F_M | TokenFmt.F_d | TokenFmt.F_H | TokenFmt.F_h;
        const TokenFmt AnyNumber = TwoDigitNumber | OneDigitNumber | TokenFmt.F_MM | TokenFmt.F_dd;

        /// <summary>
        /// Date orders, longest first; the first that fits wins, so year-first comes before
        /// day-first, and day-first before month-first.
        /// </summary>
        static readonly TokenFmt[][] DatePatterns =
        {
            new[] { AnyYear, AnySepExCol, AnyMonth, AnySepExCol, AnyNumDay },
            new[] { AnyNumDay, AnySepExCol, AnyMonth, AnySepExCol, AnyYear },
            new[] { AnyMonth, AnySepExCol, AnyNumDay, AnySepExCol, AnyYear },
            new[] { AnyYear, AnySepExCol, AnyMonth },
            new[] { AnyMonth, AnySepExCol, AnyYear },
            new[] { AnyCompoundDate },
        };

        static readonly TokenFmt[][] TimePatterns =
        {
            new[] { AnyHour, TokenFmt.S_Col, AnyMinutes, TokenFmt.S_Col, AnySeconds, TokenFmt.S_Dot, AnyNumTail },
            new[] { AnyHour, TokenFmt.S_Col, AnyMinutes, TokenFmt.S_Col, AnySeconds },
            new[] { AnyHour, TokenFmt.S_Col, AnyMinutes },
        };

        static readonly TokenFmt[] ZoneLong = { AnySign, AnyNumber, TokenFmt.S_Col, AnyNumber };
        static readonly TokenFmt[] ZoneTwoDigits = { AnySign, TwoDigitNumber };
        static readonly TokenFmt[] ZoneOneDigit = { AnySign, OneDigitNumber };

        /// <summary>
        /// Matches a date at the start of the span: an optional day name with its separator, then
        /// the first date order that fits. On success the span is advanced past the date.
        /// </summary>
        private bool TryParseDate(ref Span<TokenFmt> tokenFmtSpan, List<TokenFmt> selectedFormat)
        {
            var span = tokenFmtSpan;
            int countBefore = selectedFormat.Count;

            Span<TokenFmt> dayName = stackalloc TokenFmt[] { AnyNamedDay, AnyDayNameSep };
            if (Match(span, dayName, selectedFormat))
            {
                span = span.Slice(dayName.Length);
            }

            foreach (var pattern in DatePatterns)
            {
                if (Match(span, pattern, selectedFormat))
                {
                    tokenFmtSpan = span.Slice(pattern.Length);
                    return true;
                }
            }

            selectedFormat.RemoveRange(countBefore, selectedFormat.Count - countBefore);
            return false;
        }

        /// <summary>
        /// Matches hours and minutes, with optional seconds and fraction, then an optional AM/PM
        /// designator and an optional zone offset, each of which may follow a space. On success
        /// the span is advanced past the time.
        /// </summary>
        private bool TryParseTime(ref Span<TokenFmt> tokenFmtSpan, List<TokenFmt> selectedFormat)
        {
            var span = tokenFmtSpan;
            bool matched = false;
            foreach (var pattern in TimePatterns)
            {
                if (Match(span, pattern, selectedFormat))
                {
                    span = span.Slice(pattern.Length);
                    matched = true;
                    break;
                }
            }

            if (!matched)
            {
                return false;
            }

            // AM/PM designator
            bool spaceFirst = span.Length > 1 && (span[0] & TokenFmt.S_Space) != 0;
            var afterSpace = spaceFirst ? span.Slice(1) : span;
            if (afterSpace.Length > 0 && (afterSpace[0] & TokenFmt.F_tt) != 0)
            {
                if (spaceFirst)
                {
                    selectedFormat.Add(TokenFmt.S_Space);
                }

                selectedFormat.Add(TokenFmt.F_tt);
                span = afterSpace.Slice(1);
            }

            // Zone offset: +05:00, +05, +5
            spaceFirst = span.Length > 1 && (span[0] & TokenFmt.S_Space) != 0;
            afterSpace = spaceFirst ? span.Slice(1) : span;
            if (MatchTimezone(afterSpace, ZoneLong, selectedFormat, spaceFirst, TokenFmt.F_zzz))
            {
                span = afterSpace.Slice(ZoneLong.Length);
            }
            else if (MatchTimezone(afterSpace, ZoneTwoDigits, selectedFormat, spaceFirst, TokenFmt.F_zz))
            {
                span = afterSpace.Slice(ZoneTwoDigits.Length);
            }
            else if (MatchTimezone(afterSpace, ZoneOneDigit, selectedFormat, spaceFirst, TokenFmt.F_z))
            {
                span = afterSpace.Slice(ZoneOneDigit.Length);
            }

            tokenFmtSpan = span;
            return true;
        }
    }
}
