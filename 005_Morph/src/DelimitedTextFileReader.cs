/// <summary>
/// Reads lines from a delimited text file and splits each into a list of field strings. OpenFile
/// pairs a file-backed TextSpanReader with a BufferedDelimitedTextParser and passes both to the
/// base line reader. ReadLines and ReadLinesWithContent first call TryReadLines with the seek and
/// buffer sizes, then read one line and parse it into a fresh list. ReadLinesInto skips that step
/// and reuses a list the caller supplies.
/// </summary>
internal sealed class DelimitedTextFileReader : DelimitedLineReader
{
  public DelimitedTextFileReader(Morph.DataDrivers.Text.TextSpanReader textSpanReader, Morph.DataServices.Aux.Text.DelimitedTextParsing.BufferedDelimitedTextParser
  rowParser)
  : base(textSpanReader, rowParser)
  {
  }

  public static DelimitedTextFileReader OpenFile(string filePath, System.Text.Encoding txtFileEncoding, char[] delimiterCharactersArray, bool doRemoveWhiteSpacesAroundValues)
  {
    Morph.DataDrivers.Text.TextSpanReader textReader = Morph.DataDrivers.Text.TextSpanReader.CreateFromFile (filePath, txtFileEncoding);
    Morph.DataServices.Aux.Text.DelimitedTextParsing.BufferedDelimitedTextParser lineParser = new Morph.DataServices.Aux.Text.DelimitedTextParsing.BufferedDelimitedTextParser (delimiterCharactersArray, doRemoveWhiteSpacesAroundValues, 2147483647 / 2);
    return new DelimitedTextFileReader (textReader, lineParser);
  }

  public System.Collections.Generic.List<string> ReadLines(System.Threading.CancellationToken cancellationToken, int seekTxtFileAdjustBufferSize, int txtFileBufferSize)
  {
    System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string> (32);
    TryReadLines (cancellationToken, seekTxtFileAdjustBufferSize, txtFileBufferSize);
    string buffer = ReadLine (cancellationToken, txtFileBufferSize);
    // When ReadLine returns null, parsing is skipped and the caller gets an empty list rather than
    // null.
    if (buffer != null)
    {
      System.ReadOnlySpan<char> readOnlyBuffer = buffer;
      lineParser.ParseBufferAsSingleLineToList (ref readOnlyBuffer, values, int.MaxValue);
    }

    return values;
  }

  public System.Collections.Generic.List<string> ReadLinesWithContent(System.Threading.CancellationToken cancellationToken, out string bufferedText, int seekTxtFileAdjustBufferSize, int txtFileBufferSize)
  {
    System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string> (32);
    TryReadLines (cancellationToken, seekTxtFileAdjustBufferSize, txtFileBufferSize);
    // The raw line goes back through the out parameter along with the parsed values, so the caller
    // can keep the original text.
    bufferedText = ReadLine (cancellationToken, txtFileBufferSize);
    System.ReadOnlySpan<char> readOnlyBuffer = bufferedText;
    lineParser.ParseBufferAsSingleLineToList (ref readOnlyBuffer, values, int.MaxValue);
    return values;
  }

  public string ReadLinesInto(System.Threading.CancellationToken cancellationToken, System.Collections.Generic.List<string> values, int txtFileBufferSize)
  {
    string buffer = ReadLine (cancellationToken, txtFileBufferSize);
    // The list is cleared only when a line was read, so a null result leaves the caller's earlier
    // values in place.
    if (values != null && buffer != null)
    {
      values.Clear ();
      System.ReadOnlySpan<char> readOnlyBuffer = buffer;
      lineParser.ParseBufferAsSingleLineToList (ref readOnlyBuffer, values, int.MaxValue);
    }

    // The raw line is returned, or null when ReadLine gave null, so callers can detect the end of
    // input.
    return buffer;
  }
}
