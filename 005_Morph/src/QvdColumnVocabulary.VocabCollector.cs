using System;
using Morph.DataServices.Aux.DateTimeFormat;
using Morph.FSContracts;

/// <summary>
/// The other half of the vocabulary's dual-value sampler: the column format picked from the texts
/// of the dual symbols whose numbers lie in the date serial range (QVD stores a date or time as a
/// dual: its serial number and the text Qlik showed for it).
/// </summary>
internal sealed partial class QvdColumnVocabulary
{
  private sealed partial class VocabCollector
  {
    private const TokenFmt NumMonth = TokenFmt.F_MM | TokenFmt.F_M;
    private const TokenFmt NamedMonth = TokenFmt.F_MMM | TokenFmt.F_MMMM;
    private const TokenFmt NumDay = TokenFmt.F_dd | TokenFmt.F_d;

    /// <summary>
    /// The model's date formats (016 Formatter.GetNumberFormatString) as token shapes, in the order
    /// they are tried: a sample whose leading tokens fit a shape gets that format.
    /// </summary>
    private static readonly (ColumnFormat Format, TokenFmt[] Shape)[] DateShapes =
    {
      // yyyy-MM-dd
      (ColumnFormat.DateYYYYMMDD_DashSeparated, new[] { TokenFmt.F_yyyy, TokenFmt.S_Dash, NumMonth, TokenFmt.S_Dash, NumDay }),
      // yyyy/MM/dd
      (ColumnFormat.DateYYYYMMDD, new[] { TokenFmt.F_yyyy, TokenFmt.S_Slash, NumMonth, TokenFmt.S_Slash, NumDay }),
      // dd-MMM-yyyy
      (ColumnFormat.DateDDMMMYYYY, new[] { NumDay, TokenFmt.S_Dash, NamedMonth, TokenFmt.S_Dash, TokenFmt.F_yyyy }),
      // dd/MM/yyyy
      (ColumnFormat.DateDDMMYYYY, new[] { NumDay, TokenFmt.S_Slash, NumMonth, TokenFmt.S_Slash, TokenFmt.F_yyyy }),
      // M/d/yy
      (ColumnFormat.DateMDYY, new[] { NumMonth, TokenFmt.S_Slash, NumDay, TokenFmt.S_Slash, TokenFmt.F_yy }),
    };

    /// <summary>
    /// The format of the column: no format when no dual symbol in the date serial range was
    /// sampled, or when their texts read as no date (a time alone, a formatted number). A date
    /// with a time part (in its text, or a fraction in its number) takes the model's date and time
    /// format, with AM/PM when the text has it; a date alone takes the model's date format whose
    /// shape its text has, or dd-MMM-yyyy (the date format of 016 TypeDetector) when none fits.
    /// </summary>
    internal ColumnFormat GetHighlightedFormat()
    {
      if (collectedValues.Count == 0)
        return ColumnFormat.NoFormat;
      var state = DateTimeFormatDetector.DetectPossibleFormats(collectedValues.ToArray(), false);
      if (state.Status == FormatDetectionResult.Fail || state.RawTokens == null || state.RawTokens.Length == 0)
        return ColumnFormat.NoFormat;
      var parsed = Array.ConvertAll(state.RawTokens, t => t.Format);
      var (hasTime, hasDate) = ClassifyTokens(parsed);
      if (!hasDate)
        return ColumnFormat.NoFormat;
      bool hasAmPm = Array.Exists(parsed, f => (f & TokenFmt.F_tt) != 0);
      if (hasTime || hasAmPm || isFloat)
        return hasAmPm ? ColumnFormat.DateDDMMMYYYYHMMSSAMPM : ColumnFormat.DateDDMMMYYYYHHMMSS;
      foreach (var (format, shape) in DateShapes)
      {
        if (IsSubsetOf(parsed, shape))
          return format;
      }
      return ColumnFormat.DateDDMMMYYYY;
    }
  }
}
