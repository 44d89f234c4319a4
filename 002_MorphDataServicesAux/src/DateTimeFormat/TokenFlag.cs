namespace Morph.DataServices.Aux.DateTimeFormat;

/// <summary>
/// The lexical kind of a token cut from a date sample by DateTokenizer.
/// </summary>
public enum TokenFlag
{
    Invalid = 0,
    Digit,
    DigitZeroLeading,
    SepSlash,
    SepDash,
    SepPlus,
    SepDot,
    SepSpace,
    SepComma,
    SepCommaSpace,
    SepCol,
    ISO_T,
    String_AM_PM,
    String_Day_3,
    String_Day,
    String_Month3,
    String_Month
}

internal enum TokenizerState
{
    Start,
    Digits,
    Letters,
    Invalid
}
