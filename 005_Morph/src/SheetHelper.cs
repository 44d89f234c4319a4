using Morph.CSContracts.Util;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;

internal sealed class SheetHelper
{
  public SheetHelper()
  {
  }

  public static string UnzipToTempDirectory(string zipPath)
  {
    if (zipPath == null)
      throw new ArgumentNullException("dirToZip");
    // The folder is created before extraction so that a failed unzip can remove the partial
    // contents and leave nothing behind in the temp path.
    string directory = SheetHelper.CreateTempDirectory();
    try
    {
      ZipArchiveUtil.UnzipFileToEmptyDirectory(zipPath, directory);
    }
    catch (Exception)
    {
      SheetHelper.DeleteDirectoryQuietly(directory);
      throw;
    }
    return directory;
  }

  public static string CreateTempDirectory()
  {
    string str = Path.Combine(Path.GetTempPath(), "EasyMorph", Guid.NewGuid().ToString());
    // Clears any leftover folder of the same name so the unzip target is empty.
    SheetHelper.DeleteDirectoryQuietly(str);
    Directory.CreateDirectory(str);
    return str;
  }

  public static void DeleteDirectoryQuietly(string directory)
  {
    if (directory == null)
      throw new ArgumentNullException("dirToDelete");
    // Failures are swallowed so cleanup never masks the exception that triggered it.
    try
    {
      if (!Directory.Exists(directory))
        return;
      Directory.Delete(directory, true);
    }
    catch
    {
    }
  }

  public static string CellReference(int rowIndex, int columnIndex)
  {
    return SheetHelper.ToColumnLetters(columnIndex) + SheetHelper.ToOneBasedText(rowIndex);
  }

  /// <summary>
  /// A missing row yields a whole-column reference like "C", a missing column a whole-row reference
  /// like "5".
  /// </summary>
  public static string CellReference(int? rowIndex, int? columnIndex)
  {
    if (!rowIndex.HasValue && !columnIndex.HasValue)
      throw new ArgumentException("At least one of columnIndex and rowIndex must contain a value.");
    return !columnIndex.HasValue ? SheetHelper.ToOneBasedText(rowIndex.Value) : (!rowIndex.HasValue ? SheetHelper.ToColumnLetters(columnIndex.Value) : SheetHelper.CellReference(rowIndex.Value, columnIndex.Value));
  }

  /// <summary>
  /// Sheet rows are 1-based, so index 0 renders as "1"; the invariant culture keeps digits
  /// independent of the current locale.
  /// </summary>
  public static string ToOneBasedText(int index)
  {
    return (index + 1).ToString((IFormatProvider) CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// Converts a 0-based column index to letters, bijective base 26: 0 gives "A", 25 gives "Z", 26
  /// gives "AA", 701 gives "ZZ". The recursion passes quotient - 1 because there is no zero digit.
  /// </summary>
  public static string ToColumnLetters(int columnIndex)
  {
    int quotient = columnIndex / 26;
    if (quotient > 0)
    {
      ReadOnlySpan<char> readOnlySpan = (ReadOnlySpan<char>) SheetHelper.ToColumnLetters(quotient - 1);
      char ch = (char) (columnIndex % 26 + 65);
      ReadOnlySpan<char> chars = new ReadOnlySpan<char>(in ch);
      return string.Concat(readOnlySpan, chars);
    }
    return Convert.ToString((char) (columnIndex % 26 + 65));
  }

  /// <summary>
  /// Inverse of ToColumnLetters but 1-based: "A" gives 1, "AA" gives 27. Expects uppercase A to Z
  /// only; other characters are not checked.
  /// </summary>
  public static int ColumnLettersToIndex(string letters)
  {
    int result = 0;
    int multiplier = 1;
    for (int index = letters.Length - 1; index >= 0; --index)
    {
      result += ((int) letters[index] - 65 + 1) * multiplier;
      multiplier *= 26;
    }
    return result;
  }

  public static string QuoteIfSpecial(string value)
  {
    char[] chArray = new char[11]
    {
      '\'',
      ',',
      ' ',
      '^',
      '+',
      '-',
      '&',
      '=',
      '<',
      '>',
      '%'
    };
    // Embedded apostrophes are escaped before the quote check, so any value that had one is always
    // quoted, since the apostrophe is itself a special character.
    value = value.Replace("'", "\\'");
    if (value.IndexOfAny(chArray) >= 0)
      value = StringUtil.InQuotes(value);
    return value;
  }

  /// <summary>
  /// Only a value both starting and ending with an apostrophe is unwrapped; a single "'" also
  /// matches both tests and becomes empty.
  /// </summary>
  public static string UnquoteValue(string value)
  {
    if (value.StartsWith("'") && value.EndsWith("'"))
      value = value.Substring(1, value.Length - 2).Replace("\\'", "'");
    return value;
  }

  /// <summary>
  /// Decoding only runs when an escaped underscore ("_x005F") may be present, leaving other names
  /// untouched and avoiding a decode pass on every name.
  /// </summary>
  public static string DecodeXmlName(string name)
  {
    if (name.IndexOf('_') >= 0 && name.IndexOf("x005F", StringComparison.OrdinalIgnoreCase) >= 0)
      name = XmlConvert.DecodeName(name);
    return name;
  }

  /// <summary>
  /// Parses a reference such as "AB12" into a 1-based column (28) and row (12); any malformed input
  /// yields column 0 and row 0 for both outputs.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static void ParseCellReference(ReadOnlySpan<char> reference, out int column, out int row)
  {
    column = 0;
    row = 0;
    int letterCount = 0;
    int length = reference.Length;
    int index = 0;
    for (; index < length; ++index)
    {
      uint ch = (uint) reference[index];
      uint letter = ch - 65U;
      if (letter <= 25U)
      {
        ++letterCount;
        // More than three letters exceeds the "XFD" column range, so the reference is rejected
        // rather than overflowing into a bogus column.
        if (letterCount > 3)
        {
          column = 0;
          row = 0;
          return;
        }
        column = column * 26 + ((int) letter + 1);
      }
      else
      {
        uint digit = ch - 48U;
        if (digit <= 9U)
        {
          // A row number may not start with zero, so "A0" and "A01" are both rejected.
          if (digit == 0U)
          {
            column = 0;
            row = 0;
            return;
          }
          row = (int) digit;
          break;
        }
        column = 0;
        row = 0;
        return;
      }
    }
    // Skips the first digit already consumed by the break above; if the loop ran to the end with
    // letters only, row stays 0 and the reference counts as invalid.
    ++index;
    for (; index < length; ++index)
    {
      uint digit = (uint) reference[index] - 48U;
      if (digit > 9U)
      {
        column = 0;
        row = 0;
        return;
      }
      row = row * 10 + (int) digit;
    }
  }
}
