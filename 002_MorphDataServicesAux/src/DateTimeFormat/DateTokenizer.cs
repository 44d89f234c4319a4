/*
 * Splits date or time text into typed tokens, and turns a sequence of format tokens back into a
 * .NET custom format string. TryTokenize makes a single pass over the characters. Each run of
 * digits or letters becomes one token, and each separator closes the run and adds its own
 * one-character token. Letter runs are resolved through DateUtils.StrToToken, so only words in
 * that table are accepted. Extensions works on TokenFmt values: it narrows each token to one
 * overlapping flag and maps that flag to its specifier text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Morph.DataServices.Aux.DateTimeFormat;

internal static class Extensions
{
    /// <summary>
    /// Filled once from Enum.GetValues, which orders values by unsigned magnitude, so
    /// SelectAnySetFlag always tests them in that fixed order.
    /// </summary>
    private static TokenFmt[] _values = Enum.GetValues(typeof(TokenFmt)).Cast<TokenFmt>().ToArray();
    /// <summary>
    /// Returns the bits the input shares with the first value in _values that overlaps it, which
    /// narrows a value carrying several flags down to that one overlap. Invalid is returned when no
    /// value overlaps.
    /// </summary>
    internal static TokenFmt SelectAnySetFlag(this TokenFmt format)
    {
        foreach (var flag in _values)
        {
            if ((format & flag) != 0)
                return format & flag;
        }
        return TokenFmt.Invalid;
    }

    /// <summary>
    /// Concatenates each token's specifier, for example F_yyyy, S_Dash, F_MM gives yyyy-MM. A
    /// single token with no overlapping flag makes the whole result empty rather than a partial
    /// format.
    /// </summary>
    internal static string TokensToFormat(this Span<TokenFmt> tokens)
    {
        StringBuilder sb = new StringBuilder(200);
        for (int i = 0; i < tokens.Length; ++i)
        {
            var t = tokens[i].SelectAnySetFlag();
            if (t != TokenFmt.Invalid)
                sb.Append(GetFormatString(t));
            else
                return string.Empty;
        }
        return sb.ToString();
    }

    /// <summary>
    /// Any value without a case here throws ArgumentException, and TokensToFormat does not catch
    /// it.
    /// </summary>
    internal static string GetFormatString(this TokenFmt format)
    {
        return format switch
        {
            TokenFmt.F_y => "y",
            TokenFmt.F_yy => "yy",
            TokenFmt.F_yyyy => "yyyy",
            TokenFmt.F_M => "M",
            TokenFmt.F_MM => "MM",
            TokenFmt.F_MMM => "MMM",
            TokenFmt.F_MMMM => "MMMM",
            TokenFmt.F_d => "d",
            TokenFmt.F_dd => "dd",
            TokenFmt.F_ddd => "ddd",
            TokenFmt.F_dddd => "dddd",
            TokenFmt.F_HH => "HH",
            TokenFmt.F_hh => "hh",
            TokenFmt.F_H => "H",
            TokenFmt.F_h => "h",
            TokenFmt.F_mm => "mm",
            TokenFmt.F_ss => "ss",
            TokenFmt.F_tt => "tt",
            TokenFmt.F_z => "z",
            TokenFmt.F_zz => "zz",
            TokenFmt.F_zzz => "zzz",
            TokenFmt.S_Slash => "/",
            TokenFmt.S_Dash => "-",
            TokenFmt.S_Plus => "+",
            TokenFmt.S_Dot => ".",
            TokenFmt.S_Col => ":",
            TokenFmt.S_Space => " ",
            TokenFmt.S_T => "T",
            TokenFmt.S_Comma => ",",
            TokenFmt.S_CommaSpace => ", ",
            TokenFmt.F_f => "f",
            TokenFmt.F_ff => "ff",
            TokenFmt.F_fff => "fff",
            TokenFmt.F_ffff => "ffff",
            TokenFmt.F_fffff => "fffff",
            TokenFmt.F_ffffff => "ffffff",
            TokenFmt.F_fffffff => "fffffff",
            TokenFmt.F_yyyyMM => "yyyyMM",
            TokenFmt.F_yyyyMMdd => "yyyyMMdd",
            TokenFmt.F_yyyyMMddHH => "yyyyMMddHH",
            TokenFmt.F_yyyyMMddHHmm => "yyyyMMddHHmm",
            TokenFmt.F_yyyyMMddHHmmss => "yyyyMMddHHmmss",
            _ => throw new ArgumentException("Invalid format", nameof(format)),
        };
    }
}

internal static class DateTokenizer
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool CharToTokenSeparator(char ch, out TokenFlag tf)
    {
        tf = TokenFlag.Invalid;
        switch (ch)
        {
            case '/': tf = TokenFlag.SepSlash; return true;
            case '-': tf = TokenFlag.SepDash; return true;
            case '+': tf = TokenFlag.SepPlus; return true;
            case '.': tf = TokenFlag.SepDot; return true;
            case ' ': tf = TokenFlag.SepSpace; return true;
            case ',': tf = TokenFlag.SepComma; return true;
            default:
                return false;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void InsertTokenAndSeparator(List<Token> tokens, ref Token cur, int i, TokenFlag sep)
    {
        tokens.Add(cur);
        cur = new Token { Kind = sep, Start = i, End = i + 1 };
        tokens.Add(cur);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsDigitFast(uint val) => val - '0' <= 9;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsLetterFast(char ch) => (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z');

    /// <summary>
    /// Clears tokens first, then returns false at the first character it cannot place, leaving any
    /// tokens already added in the list. Empty input and input ending in a separator return true,
    /// because the Start state has nothing pending.
    /// </summary>
    internal static bool TryTokenize(ReadOnlySpan<char> span, List<Token> tokens)
    {
        tokens.Clear();
        int cntDigits = 0;
        int cntLetters = 0;
        var cur = new Token();
        var state = TokenizerState.Start;
        bool hasT = false; // for handling T patterns in ISO
        bool hasSigned = false; // for handling signed numbers
        for (int i = 0; i < span.Length; ++i)
        {
            char prev = i > 0 ? span[i - 1] : (char)0;
            char ch = span[i];
            bool isDigit = IsDigitFast(ch);
            bool isLetter = IsLetterFast(ch);
            cntDigits = isDigit ? cntDigits + 1 : 0;
            cntLetters = isLetter ? cntLetters + 1 : 0;
            // Keeping End at the current index means the open run's End sits on the separator's
            // position when that separator is reached. After the loop, End is bumped by one so the
            // last run covers its final character.
            cur.End = i;
            switch (state)
            {
            case TokenizerState.Start:
            {
                // The character that opens a run belongs to it, so a digit or letter here is
                // consumed rather than read again.
                cur = new Token { Start = i, End = i }; // ensure fresh token
                if (isLetter)
                {
                    hasSigned = false;
                    state = TokenizerState.Letters;
                }
                else if (isDigit)
                {
                    hasSigned = false;
                    state = TokenizerState.Digits;
                    cur.Kind = ch == '0' ? TokenFlag.DigitZeroLeading : TokenFlag.Digit;
                }
                else
                {
                    bool isSep = CharToTokenSeparator(ch, out var sepFlag);
                    // In Start, a separator normally means two separators in a row, as in 12//3,
                    // and fails. The exceptions are a sign right after a space, as in 12 -05, and
                    // a space right after a comma.
                    bool isSignBeforeDigits = isSep && prev == ' ' && (ch == '-' || ch == '+');
                    bool isCommaAfterSpace = isSep && prev == ',' && sepFlag == TokenFlag.SepSpace;
                    // hasSigned allows only one such exception between runs and is cleared when
                    // the next letter or digit run starts. So 5, -3 fails at the '-'.
                    if (!hasSigned && (isSignBeforeDigits || isCommaAfterSpace))
                    {
                        // Exception - preceding sign or comma followed by space
                        hasSigned = true;
                        cur = new Token { Kind = sepFlag, Start = i, End = i + 1 };
                        if (isCommaAfterSpace)
                        {
                            // The comma token added when the previous run closed is replaced by
                            // one SepCommaSpace token, whose span covers only the space. For 5,
                            // 2020 the list becomes Digit, SepCommaSpace, Digit.
                            tokens.RemoveAt(tokens.Count - 1); // remove previous comma
                            cur.Kind = TokenFlag.SepCommaSpace;
                            tokens.Add(cur);
                        }
                        else
                            tokens.Add(cur);
                        state = TokenizerState.Start;
                    }
                    else
                    {
                        return false;
                    }
                }
                break;
            }
            case TokenizerState.Digits:
            {
                if (!isDigit)
                {
                    if (ch == 'T')
                    {
                        // A second 'T' in the same text fails, so at most one ISO date/time split
                        // is accepted.
                        if (hasT) return false;
                        InsertTokenAndSeparator(tokens, ref cur, i, TokenFlag.ISO_T);
                        state = TokenizerState.Start;
                        hasT = true;
                    }
                    else if (ch == ':')
                    {
                        InsertTokenAndSeparator(tokens, ref cur, i, TokenFlag.SepCol);
                        state = TokenizerState.Start;
                    }
                    else if (CharToTokenSeparator(ch, out var sep))
                    {
                        InsertTokenAndSeparator(tokens, ref cur, i, sep);
                        state = TokenizerState.Start;
                    }
                    else
                        return false;
                }
                break;
            }
            case TokenizerState.Letters:
            {
                if (!isLetter)
                {
                    if (ch == ':')
                        return false; // ':' after letters not allowed
                    else if (CharToTokenSeparator(ch, out var sep)) // MMM, dd, etc
                    {
                        // A letter run closed by a separator is accepted only if its text is a key
                        // of DateUtils.StrToToken. The run takes the mapped kind; otherwise the
                        // whole parse fails.
                        string curSt = span.Slice(cur.Start, cur.Length).ToString();
                        if (DateUtils.StrToToken.TryGetValue(curSt, out var tk))
                            cur.Kind = tk;
                        else
                            return false;
                        InsertTokenAndSeparator(tokens, ref cur, i, sep);
                        state = TokenizerState.Start;
                    }
                }
                break;
            }
            default:
                return false;
            }
        }
        if (state == TokenizerState.Invalid)
            return false;
        else if (state != TokenizerState.Invalid && state != TokenizerState.Start)
        {
            // Makes End exclusive for the pending run, matching the End = i + 1 of separator
            // tokens.
            cur.End += 1;
            if (state == TokenizerState.Letters)
            {
                // update and dump final letter token (e.g. din, yyyy)
                var curSt = span.Slice(cur.Start, cur.Length).ToString();
                if (DateUtils.StrToToken.TryGetValue(curSt, out var tk))
                    cur.Kind = tk;
                else
                    return false;
            }
            tokens.Add(cur);
        }

        return true;
    }
}
