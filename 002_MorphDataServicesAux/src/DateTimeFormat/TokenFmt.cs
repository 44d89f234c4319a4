namespace Morph.DataServices.Aux.DateTimeFormat;

/// <summary>
/// The format pieces a token may still stand for, one bit each. Bits 0-2 are the years, 0-10 the
/// date pieces, 11-14 the hours and 25-31 the minutes, seconds and zones (the masks of
/// DateTimeFormatDetector rest on this layout). Within a group the two-digit form has the lower
/// bit, so that SelectAnySetFlag prefers it.
/// </summary>
[Flags]
public enum TokenFmt : long
{
    None = 0,
    Invalid = 0,

    F_yy = 1L << 0,
    F_y = 1L << 1,
    F_yyyy = 1L << 2,
    F_MM = 1L << 3,
    F_M = 1L << 4,
    F_MMM = 1L << 5,
    F_MMMM = 1L << 6,
    F_dd = 1L << 7,
    F_d = 1L << 8,
    F_ddd = 1L << 9,
    F_dddd = 1L << 10,

    F_HH = 1L << 11,
    F_hh = 1L << 12,
    F_H = 1L << 13,
    F_h = 1L << 14,

    S_Slash = 1L << 15,
    S_Dash = 1L << 16,
    S_Plus = 1L << 17,
    S_Dot = 1L << 18,
    S_Col = 1L << 19,
    S_Space = 1L << 20,
    S_T = 1L << 21,
    S_Comma = 1L << 22,
    S_CommaSpace = 1L << 23,
    F_tt = 1L << 24,

    F_mm = 1L << 25,
    F_ss = 1L << 26,
    F_z = 1L << 27,
    F_zz = 1L << 28,
    F_zzz = 1L << 29,

    F_f = 1L << 32,
    F_ff = 1L << 33,
    F_fff = 1L << 34,
    F_ffff = 1L << 35,
    F_fffff = 1L << 36,
    F_ffffff = 1L << 37,
    F_fffffff = 1L << 38,

    F_yyyyMM = 1L << 39,
    F_yyyyMMdd = 1L << 40,
    F_yyyyMMddHH = 1L << 41,
    F_yyyyMMddHHmm = 1L << 42,
    F_yyyyMMddHHmmss = 1L << 43,

    /// <summary>The 24-hour hour pieces.</summary>
    TimeHour24 = F_HH | F_H,
    /// <summary>Every day piece, numeric or named.</summary>
    Day = F_dd | F_d | F_ddd | F_dddd,
    /// <summary>Every month piece, numeric or named.</summary>
    Month = F_MM | F_M | F_MMM | F_MMMM
}
