/*
 * Infers a .NET custom date/time format string from sample strings. The first sample is tokenized,
 * and NarrowDownPasses gives each token a bit set of candidate specifiers based on its kind,
 * value, length and neighbours. IntersectWithOtherSamples tokenizes every other sample the same
 * way and ANDs their candidate sets position by position into the first sample's tokens, which are
 * changed in place. FormatStringGenerator then reads the surviving sets as a date followed by a
 * time, or a time followed by a date, and builds the format string. DetectFormat finally confirms
 * that string with DateTime.TryParseExact on up to 20 samples.
 */
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.DateTimeFormat;

public static partial class DateTimeFormatDetector
{
    /// <summary>
    /// Unions of flag values that group specifiers by role, so a whole class can be tested with a
    /// single AND; AnySep is what HasAnyNonSeparatorTokenLeft tests remaining entries against.
    /// </summary>
    public const TokenFmt AnySep = TokenFmt.S_Comma | TokenFmt.S_Slash | TokenFmt.S_Dash | TokenFmt.S_Dot | TokenFmt.S_Col | TokenFmt.S_Space | TokenFmt.S_Plus | TokenFmt.S_CommaSpace;
    public const TokenFmt AnySepExCol = TokenFmt.S_Comma | TokenFmt.S_Slash | TokenFmt.S_Dash | TokenFmt.S_Dot | TokenFmt.S_Space | TokenFmt.S_Plus | TokenFmt.S_CommaSpace;
    public const TokenFmt AnyYear = TokenFmt.F_yy | TokenFmt.F_y | TokenFmt.F_yyyy;
    public const TokenFmt AnyMonth = TokenFmt.F_M | TokenFmt.F_MM | TokenFmt.F_MMM | TokenFmt.F_MMMM;
    public const TokenFmt AnyNumDay = TokenFmt.F_d | TokenFmt.F_dd;
    public const TokenFmt AnyHour = TokenFmt.F_HH | TokenFmt.F_hh | TokenFmt.F_h | TokenFmt.F_H;
    public const TokenFmt AnyMinutes = TokenFmt.F_mm;
    public const TokenFmt AnySeconds = TokenFmt.F_ss;
    public const TokenFmt AnyNumTail = TokenFmt.F_f | TokenFmt.F_ff | TokenFmt.F_fff | TokenFmt.F_ffff | TokenFmt.F_fffff | TokenFmt.F_ffffff | TokenFmt.F_fffffff;
    
    const TokenFmt NotAYearMask = ~(TokenFmt)0x7;

    /// <summary>
    /// In NarrowDownPasses, numeric tokens after an ISO 'T' token are ANDed with NotADate, and
    /// numeric tokens before it are ANDed with NotATimeMask.
    /// </summary>
    const TokenFmt NotADate = ~(TokenFmt)0x7FF;
    
    const TokenFmt NotATimeMask = ~(TokenFmt)0xFE007800;
    
    
    /// <summary>
    /// Returns Success only if detection succeeds and the detected format also parses each checked
    /// sample.
    /// </summary>
    public static FormatDetectionResult DetectFormat(string[] samples, bool strict,
        out string resultFmt)
    {
        // Gives the out parameter a defined value on the early return below.
        resultFmt = string.Empty;

        if (samples is null || samples.Length == 0)
        {
            return FormatDetectionResult.Fail;
        }

        var state = DetectPossibleFormats(samples, strict);
        // Assigned before the status check, so a FailAmbiguous result still hands the caller the
        // candidate format; on Fail it is whatever LikelyFormat holds, which is empty for
        // ResultFail.
        resultFmt = state.LikelyFormat;

        switch (state.Status)
        {
            case FormatDetectionResult.Fail:
                return FormatDetectionResult.Fail;
            case FormatDetectionResult.FailAmbiguous:
                return FormatDetectionResult.FailAmbiguous;
        }

        // Double check up to 20 samples to ensure this specific format actually works for them
        var provider = System.Globalization.CultureInfo.InvariantCulture;
        // Checks at most the first 20 samples, and any single failure downgrades the whole result
        // to Fail. The whitespace styles match the trimming done before tokenizing. This is the
        // only check that other samples receive on the single-token path of DetectPossibleFormats.
        for (var i = 0; i < samples.Length && i < 20; i++)
        {
            if (!DateTime.TryParseExact(samples[i], resultFmt, provider, System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite, out _))
            {
                return FormatDetectionResult.Fail;
            }
        }

        return FormatDetectionResult.Success;
    }

    /// <summary>
    /// Produces the candidate format and its status without the TryParseExact confirmation; strict
    /// is passed on as the ambiguity check.
    /// </summary>
    public static FormatDetectionState DetectPossibleFormats(string[] samples, bool strict)
    {
        if (samples is null || samples.Length == 0)
        {
            return FormatDetectionState.ResultFail;
        }

        var firstSampleOrig = samples[0];
        // Trimming here matches the whitespace styles used in DetectFormat's confirmation parse.
        var firstSample = firstSampleOrig.AsSpan().Trim();
        // Samples longer than 50 characters after trimming are rejected outright.
        if (firstSample.Length > DateUtils.MaxValidLen)
        {
            return FormatDetectionState.ResultFail;
        }

        var listTokens = new List<Token>(16);
        DateTokenizer.TryTokenize(firstSample, listTokens);
        
        var tokens = listTokens.ToArray();
        // An empty token list cannot describe any format.
        if (tokens.Length == 0)
        {
            return FormatDetectionState.ResultFail;
        }

        // A lone token must be a pure digit run, and its length alone picks a compact year-first
        // format; for example, an 8-digit run gives "yyyyMMdd". This path skips NarrowDownPasses
        // and IntersectWithOtherSamples, so the other samples are not consulted here.
        if (tokens.Length == 1)
        {
            var result = string.Empty;
            var onlyToken = tokens[0];
            if (onlyToken.Kind != TokenFlag.Digit && onlyToken.Kind != TokenFlag.DigitZeroLeading)
            {
                return FormatDetectionState.ResultFail;
            }

            switch (onlyToken.Length)
            {
                case 4:
                    result = "yyyy";
                    break;
                case 6:
                    result = "yyyyMM";
                    break;
                case 8:
                    result = "yyyyMMdd";
                    break;
                case 10:
                    result = "yyyyMMddHH";
                    break;
                case 12:
                    result = "yyyyMMddHHmm";
                    break;
                case 14:
                    result = "yyyyMMddHHmmss";
                    break;
            }

            // Lengths without a case, such as 5 or 7 digits, leave result empty and fail.
            if (!String.IsNullOrEmpty(result))
            {
                return new FormatDetectionState
                {
                    RawTokens = tokens,
                    LikelyFormat = result,
                    Status = FormatDetectionResult.Success
                };
            }

            return FormatDetectionState.ResultFail;
        }

        // Fills in the Format of every token of the first sample in place.
        if (!NarrowDownPasses(firstSample, tokens))
        {
            return FormatDetectionState.ResultFail;
        }

        // Each later sample must tokenize to the same count. Its candidates are ANDed into tokens,
        // so only specifiers that fit all samples remain.
        if (!IntersectWithOtherSamples(samples, tokens))
        {
            return FormatDetectionState.ResultFail;
        }

        _ = tokens.Select(x => x.Format).ToArray().AsSpan().TokensToFormat();

        // The generator keeps a reference to tokens and reads their narrowed Format values.
        var formatter = new FormatStringGenerator(tokens);
        var str = "";
        // With strict false the ambiguity probe is skipped, so the status is Success or Fail. str
        // stays empty when the status is Fail.
        var returnRes = formatter.TryProduceFormat(strict, out str);
        
        
        return new FormatDetectionState
        {
            RawTokens = tokens,
            LikelyFormat = str,
            Status = returnRes
        };
    }

    public struct FormatDetectionState
    {
        public Token[] RawTokens;
        public string LikelyFormat;
        public FormatDetectionResult Status;

        /// <summary>
        /// RawTokens is left null here, so callers must check Status before reading tokens.
        /// </summary>
        public static FormatDetectionState ResultFail = new FormatDetectionState
        {
            LikelyFormat = String.Empty,
            Status = FormatDetectionResult.Fail
        };
    }

    /// <summary>
    /// Returning false for an out-of-range index lets callers probe i - 1, i + 1 or i + 2 at either
    /// end of the array without their own bounds test.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static bool CheckTokenSafe(Token[] tokens, int i, TokenFlag expectedFlag)
    {
        if (i < 0 || i >= tokens.Length)
        {
            return false;
        }

        return tokens[i].Kind == expectedFlag;
    }

    /// <summary>
    /// Runs three passes over the tokens. The first fixes the Format of every non-numeric token and
    /// records sample-wide facts. The second ORs candidates onto numeric tokens from their length,
    /// value and neighbouring colons. The third removes candidates using the recorded facts. The
    /// result is false for an Invalid token, a second ISO 'T', a digit run that does not fit in an
    /// int, or a fraction longer than seven digits.
    /// </summary>
    private static bool NarrowDownPasses(ReadOnlySpan<char> strAsSpan, Token[] tokens)
    {
        bool hasMonth = false;
        bool hasAmPm = false;
        int ISOSeparatorIndex = -1;

        for (var i = 0; i < tokens.Length; i++)
        {
            ref var current = ref tokens[i];

            // Collected before any numeric token is examined, so a month name or AM/PM marker
            // affects the numbers wherever it appears in the sample.
            hasMonth |= current.Kind == TokenFlag.String_Month || current.Kind == TokenFlag.String_Month3;
            hasAmPm |= current.Kind == TokenFlag.String_AM_PM;

            switch (current.Kind)
            {
                case TokenFlag.Invalid:
                    return false;
                case TokenFlag.SepCol:
                    current.Format = TokenFmt.S_Col;
                    continue;
                case TokenFlag.SepDot:
                    current.Format = TokenFmt.S_Dot;
                    continue;
                case TokenFlag.String_Day_3:
                    current.Format = TokenFmt.F_ddd;
                    continue;
                case TokenFlag.String_Day:
                    current.Format = TokenFmt.F_dddd;
                    continue;
                case TokenFlag.String_Month3:
                    current.Format = TokenFmt.F_MMM;
                    // Any three-character month token beginning with 'M', such as "May" or "Mar",
                    // also keeps the full-month option, because the name table lists "May" only as
                    // a three-letter month.
                    if (strAsSpan[current.Start] == 'M' && current.Length == 3)
                    {
                        current.Format |= TokenFmt.F_MMMM;
                    }

                    continue;
                case TokenFlag.String_Month:
                    current.Format = TokenFmt.F_MMMM;
                    continue;
                case TokenFlag.String_AM_PM:
                    // not yet known if we'll have H or hh
                    current.Format = TokenFmt.F_tt;
                    continue;
                // S_T can only be one
                case TokenFlag.SepSlash:
                    current.Format = TokenFmt.S_Slash;
                    continue;
                case TokenFlag.SepDash:
                    current.Format = TokenFmt.S_Dash;
                    continue;
                case TokenFlag.SepSpace:
                    current.Format = TokenFmt.S_Space;
                    continue;
                case TokenFlag.SepPlus:
                    current.Format = TokenFmt.S_Plus;
                    continue;
                case TokenFlag.SepComma:
                    current.Format = TokenFmt.S_Comma;
                    continue;
                case TokenFlag.SepCommaSpace:
                    current.Format = TokenFmt.S_CommaSpace;
                    continue;
                case TokenFlag.ISO_T:
                    // A second 'T' in one sample rejects the sample.
                    if (ISOSeparatorIndex >= 0)
                    {
                        return false;
                    }

                    ISOSeparatorIndex = i;
                    current.Format = TokenFmt.S_T;
                    break;
            }
        }

        for (var i = 0; i < tokens.Length; i++)
        {
            ref var current = ref tokens[i];
            if (current.Kind != TokenFlag.Digit && current.Kind != TokenFlag.DigitZeroLeading)
            {
                continue;
            }
            var numTokenLen = current.Length;
            // If the digits overflow int, TryParse fails and the whole sample is rejected.
            if (!int.TryParse(strAsSpan.Slice(current.Start, current.Length).ToString(), out var numericToken))
            {
                return false;
            }

            // Plausible ranges are day 1-31, month 1-12, hour 0-23 and minute or second 0-59. The
            // 1-12 range also gates the 12-hour specifiers.
            var mightBeADay = numericToken is > 0 and <= 31;
            // can be 12, weird but ok
            var mightBeAMonth = numericToken is > 0 and <= 12;
            var within24Range = numericToken < 24;
            var within60Range = numericToken < 60;
            var nextTokenIsColon = CheckTokenSafe(tokens, i + 1, TokenFlag.SepCol);
            var prevTokenIsColon = CheckTokenSafe(tokens, i - 1, TokenFlag.SepCol);
            // A value under 60 with a colon on either side is treated as part of a time.
            var followingTokenIsColon = within60Range && (prevTokenIsColon || nextTokenIsColon);
            // A leading zero removes the unpadded single-letter specifiers (d, M, H, h) from the
            // candidates.
            var isDigitZeroLeading = TokenFlag.DigitZeroLeading == current.Kind;

            // Lengths 3 and above only add year-based candidates. Lengths with no case, such as 5
            // or 9, add nothing, and IntersectWithOtherSamples later rejects a token left with no
            // candidates.
            switch (numTokenLen)
            {
                case 14:
                    current.Format |= TokenFmt.F_yyyyMMddHHmmss;
                    break;
                case 12:
                    current.Format |= TokenFmt.F_yyyyMMddHHmm;
                    break;
                case 10:
                    current.Format |= TokenFmt.F_yyyyMMddHH;
                    break;
                case 8:
                    current.Format |= TokenFmt.F_yyyyMMdd;
                    break;
                case 6:
                    current.Format |= TokenFmt.F_yyyyMM;
                    break;
                case 4:

                    current.Format |= TokenFmt.F_yyyy;
                    break;
                case 3:
                    current.Format |= TokenFmt.F_y;
                    break;
                
                // For example, "07" followed by a colon gets MM, dd, HH, hh, yy and y. It gets no
                // M, d, H or h because of its leading zero.
                case 2:
                    current.Format |= 
                        (!hasMonth && mightBeAMonth ? TokenFmt.F_MM : 0) |
                        (!hasMonth && mightBeAMonth && !isDigitZeroLeading ? TokenFmt.F_M : 0) |
                        (mightBeADay ? TokenFmt.F_dd : 0 ) | 
                        (mightBeADay && !isDigitZeroLeading ? TokenFmt.F_d : 0);

                    if (followingTokenIsColon)
                    {
                        current.Format |= 
                            (nextTokenIsColon && within24Range ? TokenFmt.F_HH : 0) |
                            (nextTokenIsColon && mightBeAMonth ?TokenFmt.F_hh : 0) |
                            (prevTokenIsColon && within60Range ? TokenFmt.F_mm : 0) |
                            (prevTokenIsColon && !nextTokenIsColon && within60Range ? TokenFmt.F_ss : 0);
                            
                        if (!isDigitZeroLeading)
                        {
                            current.Format |= 
                                (nextTokenIsColon && within24Range ? TokenFmt.F_H : 0) |
                                (nextTokenIsColon && mightBeAMonth ? TokenFmt.F_h : 0);
                        }
                    }

                    // Every two-digit token may also be a year, whatever its value.
                    current.Format |= TokenFmt.F_yy | TokenFmt.F_y;
                    
                    break;
                // A single digit can be a month, a day, or an hour before a colon. It gets no
                // minute or second candidates even after a colon.
                case 1:
                    current.Format |= 
                        (mightBeAMonth ? TokenFmt.F_M : 0) |
                        (mightBeADay && !isDigitZeroLeading ? TokenFmt.F_d : 0);
                    
                    if (followingTokenIsColon)
                    {
                        current.Format |=
                            (nextTokenIsColon && within24Range ? TokenFmt.F_H : 0) |
                            (nextTokenIsColon && mightBeAMonth ? TokenFmt.F_h : 0);
                    }

                    break;
            }
                
            // seconds are likely to have decimal points after them
            if ((current.Format & TokenFmt.F_ss) != 0)
            {
                var nextTokenIsDot = CheckTokenSafe(tokens, i + 1, TokenFlag.SepDot) && (
                        CheckTokenSafe(tokens, i + 2, TokenFlag.Digit) || 
                        CheckTokenSafe(tokens, i + 2, TokenFlag.DigitZeroLeading)
                    );

                if (nextTokenIsDot)
                {
                    // This plain assignment replaces whatever Format the fraction token had.
                    // Because the token lies ahead of the loop index, it still receives its own
                    // length-based candidates later.
                    ref var numericTokenNextLength = ref tokens[i + 2];
                    switch (numericTokenNextLength.Length)
                    {
                        case 1:
                            numericTokenNextLength.Format = TokenFmt.F_f;
                            break;
                        case 2:
                            numericTokenNextLength.Format = TokenFmt.F_ff;
                            break;
                        case 3:
                            numericTokenNextLength.Format = TokenFmt.F_fff;
                            break;
                        case 4:
                            numericTokenNextLength.Format = TokenFmt.F_ffff;
                            break;
                        case 5:
                            numericTokenNextLength.Format = TokenFmt.F_fffff;
                            break;
                        case 6:
                            numericTokenNextLength.Format = TokenFmt.F_ffffff;
                            break;
                        case 7:
                            numericTokenNextLength.Format = TokenFmt.F_fffffff;
                            break;
                        default:
                            return false;
                    }
                }
            }
        }

        // from now on, we just eliminate possibilities that we can

        // remove 24-hour formats from all numeric inputs if there is AM/PM
        // remove numeric month from all numeric inputs if there is a month name
        // if there's an ISO separator, then:
        // a value up to that token cannot be the time
        // a value from that token on cannot be the date
        for (var i = 0; i < tokens.Length; i++)
        {
            ref var current = ref tokens[i];
            if (current.Kind != TokenFlag.Digit && current.Kind != TokenFlag.DigitZeroLeading)
            {
                continue;
            }

            if (hasAmPm)
            {
                current.Format &= ~(TokenFmt.F_HH | TokenFmt.F_H);
            }

            if (hasMonth)
            {
                current.Format &= ~(TokenFmt.F_M | TokenFmt.F_MM);
            }

            // This applies only when a 'T' was found after at least one other token. For a 'T' at
            // index 5, numeric tokens 0-4 are masked as non-time and tokens 6 onward as non-date.
            if (ISOSeparatorIndex > 0)
            {
                if (ISOSeparatorIndex >= i)
                {
                    current.Format &= NotATimeMask;
                }

                if (ISOSeparatorIndex <= i)
                {
                    current.Format &= NotADate;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// For each sample after the first, this trims, length-checks and tokenizes the sample, then
    /// narrows the tokens independently. It ANDs each position's candidates into the first sample's
    /// tokens. For example, "05/03" yields MM, dd, yy and y at position 0, and "13/03" yields dd,
    /// d, yy and y, which leaves dd, yy and y.
    /// </summary>
    internal static bool IntersectWithOtherSamples(string[] sample, Token[] tokens)
    {
        var buf = new List<Token>(16);
        // This array is reused across samples. It is fully overwritten each time, because the
        // count check guarantees buf fills it.
        var bufArray = new Token[tokens.Length];

        for (var i = 1; i < sample.Length; i++)
        {
            buf.Clear();
            var sam = sample[i].AsSpan().Trim();

            if (sam.Length > DateUtils.MaxValidLen)
            {
                return false;
            }


            DateTokenizer.TryTokenize(sam, buf);
            // Only the token count is compared, not the kinds. Mismatched kinds at a position show
            // up only through the Format AND below.
            if (buf.Count != tokens.Length)
            {
                return false;
            }

            buf.CopyTo(0, bufArray, 0, buf.Count);

            if (!NarrowDownPasses(sam, bufArray))
            {
                return false;
            }

            for (var k = 0; k < bufArray.Length; k++)
            {
                tokens[k].Format &= bufArray[k].Format;
                if (tokens[k].Format == TokenFmt.None)
                {
                    return false;
                }
            }
        }

        // This check covers the case of a single sample, where the loop above never runs. For
        // example, a 5-digit run in the first sample would otherwise pass with no candidates.
        for (var k = 0; k < tokens.Length; k++)
        {
            if (tokens[k].Format == TokenFmt.None)
            {
                return false;
            }
        }

        return true;
    }

    internal partial class FormatStringGenerator
    {
        /// <summary>
        /// This holds the caller's array itself, so the narrowed Format values are read directly
        /// from it.
        /// </summary>
        private Token[] _originalTokens;

        /// <summary>
        /// Holds the index of the last ISO_T token, or -1 when there is none.
        /// </summary>
        int _ISOSeparatorIndex = -1;

        /// <summary>
        /// ISO mode needs the 'T' to come after at least one token, which matches the &gt; 0 test
        /// in NarrowDownPasses.
        /// </summary>
        bool IsISO
        {
            get
            {
                return _ISOSeparatorIndex > 0;
            }
        }

        internal FormatStringGenerator(Token[] tokens)
        {
            _originalTokens = tokens;
            for (int i = 0; i < _originalTokens.Length; i++)
            {
                if (_originalTokens[i].Kind == TokenFlag.ISO_T)
                {
                    _ISOSeparatorIndex = i;
                }
            }
        }

        internal FormatDetectionResult TryProduceFormat(bool failIfAmbiguous, out string formatString)
        {
            formatString = string.Empty;
            // Copies the flags so ParseFormat can slice and edit its span without touching the
            // tokens.
            var tokenFmts = _originalTokens.Select(x => x.Format).ToArray();

            var result = ParseFormat((Span<TokenFmt>)tokenFmts, failIfAmbiguous, out var ambiguous);
            if (result == null)
            {
                return FormatDetectionResult.Fail;
            }

            // Each position's intersected set is reduced by SelectAnySetFlag, and any position
            // that comes out as None fails the whole result.
            var resultFinal = result.Select(x => x.SelectAnySetFlag()).ToArray().AsSpan();
            bool noneAreZeros = true;
            for (int i = 0; i < resultFinal.Length; i++)
            {
                noneAreZeros &= resultFinal[i] != TokenFmt.None;
            }

            if (!noneAreZeros)
            {
                return FormatDetectionResult.Fail;
            }
            
            formatString = resultFinal.TokensToFormat();

            // ambiguous can only be true when failIfAmbiguous was set. Even then formatString has
            // already been filled in for the caller.
            if (!ambiguous) return FormatDetectionResult.Success;
            
            return FormatDetectionResult.FailAmbiguous;
        }

        /// <summary>
        /// Requires a date first. One separator may follow, and a time is attempted only if entries
        /// remain. After that, the leftover check must pass.
        /// </summary>
        private bool TryParseDateThenTime(ref Span<TokenFmt> tokenFmtSpan, List<TokenFmt> selectedFormat)
        {
            if (TryParseDate(ref tokenFmtSpan, selectedFormat))
            {
                tokenFmtSpan = SkipSeparator(tokenFmtSpan, selectedFormat);
                if (tokenFmtSpan.Length > 0 && !TryParseTime(ref tokenFmtSpan, selectedFormat))
                {
                    return false;
                }

                if (HasAnyNonSeparatorTokenLeft(tokenFmtSpan))
                {
                    return false;
                }
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Consumes at most one leading separator entry and appends only its separator bits. 'T'
        /// counts as a separator only in ISO mode.
        /// </summary>
        private Span<TokenFmt> SkipSeparator(Span<TokenFmt> span, List<TokenFmt> fmtList)
        {
            TokenFmt skipTokens = TokenFmt.S_Comma | TokenFmt.S_Dash | TokenFmt.S_Slash | TokenFmt.S_Col | TokenFmt.S_Dot
                                  | TokenFmt.S_Space | TokenFmt.S_CommaSpace | TokenFmt.S_Plus |
                                  (IsISO ? TokenFmt.S_T : TokenFmt.None);
            if (span.Length > 0 && (span[0] & skipTokens) != 0)
            {
                fmtList.Add(span[0] & skipTokens);
                return span.Slice(1);
            }

            return span;
        }


        /// <summary>
        /// Returns true as soon as any remaining entry carries a bit from AnySep. S_T is not part
        /// of AnySep.
        /// </summary>
        private static bool HasAnyNonSeparatorTokenLeft(Span<TokenFmt> span)
        {
            for (int i = 0; i < span.Length; i++)
            {
                if ((span[i] & AnySep) != 0)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Tries date-then-time first, and when asked, probes whether a different reading of
        /// positions 0 or 2 would also parse. If date-then-time fails, it tries time, one
        /// separator, then a required date, except in ISO mode.
        /// </summary>
        private List<TokenFmt>? ParseFormat(Span<TokenFmt> tokenFmtOrig, bool checkAmbiguety, out bool ambiguous)
        {
            var currentFormat = new List<TokenFmt>(12);
            var tokenFmtCurrent = tokenFmtOrig;
            ambiguous = false;

            /*
             * Attempt to parse the string assuming that the date is at the start
             */
            if (TryParseDateThenTime(ref tokenFmtCurrent, currentFormat))
            {
                // The probe needs at least three chosen and three input entries, so that positions
                // 0 and 2 both exist.
                if (checkAmbiguety && currentFormat.Count >= 3 && tokenFmtOrig.Length >= 3)
                {
                    // Check ambiguety for 1/3 during the generator stage because it can be more reliable here
                    var newArr = new List<TokenFmt>(12);
                    var tokenFmtOrigClone = tokenFmtOrig.ToArray();
                    var localSpan = tokenFmtOrigClone.AsSpan();

                    // These are the candidates at position 0 that the first parse did not choose.
                    // If the position restricted to only those still parses, the sample has two
                    // readings.
                    var didModifyDay1 = localSpan[0] & ~currentFormat[0];
                    if (didModifyDay1 != TokenFmt.None)
                    {
                        var zero = localSpan[0];
                        localSpan[0] = didModifyDay1;
                        if (TryParseDateThenTime(ref localSpan, newArr))
                        {
                            ambiguous = true;
                        }

                        // Restores position 0 in the clone before the second probe. The span
                        // itself is reset on the next statement, because the probe may advance it
                        // through ref.
                        tokenFmtOrigClone[0] = zero;
                    }

                    // "day" could also be "month"
                    localSpan = tokenFmtOrigClone;
                    // Runs the same probe on position 2, which is the token after the first
                    // separator, with position 0 back at its full set.
                    var didModifyDay2 = localSpan[2] & ~currentFormat[2];
                    if (didModifyDay2 != TokenFmt.None)
                    {
                        localSpan[2] = didModifyDay2;

                        if (TryParseDateThenTime(ref localSpan, newArr))
                        {
                            ambiguous = true;
                        }
                    }
                }

                return currentFormat;
            }

            /*
             * Attempt to parse the string assuming that the time is at the start
             */
            if (IsISO)
            {
                // ISO must be in the start
                return null;
            }

            // Drops the partial output left by the failed date-first attempt.
            currentFormat.Clear();
            tokenFmtCurrent = tokenFmtOrig;
            if (TryParseTime(ref tokenFmtCurrent, currentFormat))
            {
                tokenFmtCurrent = SkipSeparator(tokenFmtCurrent, currentFormat);
                if (TryParseDate(ref tokenFmtCurrent, currentFormat))
                {
                    if (HasAnyNonSeparatorTokenLeft(tokenFmtCurrent))
                    {
                        return null;
                    }

                    return currentFormat;
                }
            }

            return null;
        }

        /// <summary>
        /// This is all or nothing: every position is checked before anything is appended, so a
        /// failed match leaves currentFormat unchanged. A success appends the intersections, which
        /// may still hold several bits each.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static bool Match(Span<TokenFmt> source, Span<TokenFmt> testAgainst, List<TokenFmt> currentFormat)
        {
            if (source.Length < testAgainst.Length)
            {
                return false;
            }

            for (int i = 0; i < testAgainst.Length; i++)
            {
                if ((source[i] & testAgainst[i]) == TokenFmt.None)
                {
                    return false;
                }
            }

            for (int i = 0; i < testAgainst.Length; i++)
            {
                var intersect = source[i] & testAgainst[i];
                currentFormat.Add(intersect);
            }

            return true;
        }

        /// <summary>
        /// ORs every flag into one; for example, Add(None, [F_d, F_dd]) gives F_d | F_dd.
        /// </summary>
        static TokenFmt Add(TokenFmt flag, Span<TokenFmt> flagsToAdd)
        {
            for (int i = 0; i < flagsToAdd.Length; i++)
            {
                flag = flag | flagsToAdd[i];
            }

            return flag;
        }

        /// <summary>
        /// Uses the same overlap test as Match. On success it appends the single targetForma,
        /// preceded by S_Space when skippedSpace is set. On failure nothing is appended.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static bool MatchTimezone(Span<TokenFmt> tokenFmt, Span<TokenFmt> other, List<TokenFmt> currentFormat, bool skippedSpace, TokenFmt targetForma)
        {
            if (tokenFmt.Length < other.Length)
            {
                return false;
            }

            for (var i = 0; i < other.Length; i++)
            {
                if ((tokenFmt[i] & other[i]) == TokenFmt.None)
                {
                    return false;
                }
            }

            if (skippedSpace)
            {
                currentFormat.Add(TokenFmt.S_Space);
            }

            currentFormat.Add(targetForma);
            return true;
        }
    }
}
