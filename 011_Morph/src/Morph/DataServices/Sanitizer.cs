/*
 * Cleans column names, field names and file paths and makes them unique within a set. Single names
 * pass through sanitizeColumnName, which flattens line breaks, trims, replaces brackets and
 * control characters and cuts to MAX_COLUMN_NAME_LENGTH characters via sanitizeName and
 * ReplaceStopChars. Batches of names go through three passes: names already clean and unique are
 * reserved first, the rest are sanitized next, and only then are leftovers numbered through
 * deduplicateName. Numbering state is an F# map from base name to last suffix used, held in an
 * FSharpRef so successive calls share it; createFilenameDeduplicator keeps such a map and the
 * taken set inside a returned function so each call sees the paths handed out before it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.DataServices
{
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class Sanitizer
  {
    /// <summary>
    /// Upper bound on characters kept from a column name; sanitizeColumnName passes it as maxLen,
    /// so longer names are cut to their first 1024 characters.
    /// </summary>
    public static int MAX_COLUMN_NAME_LENGTH
    {
      [DebuggerNonUserCode]
      get
      {
        return 1024;
      }
    }
    /// <summary>
    /// Pattern used by deduplicateName when addSpace is false and by DeduplicateFileName; callers
    /// read a match with three groups as the whole match, the base name and a numeric suffix.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static Regex regexp
    {
      get
      {
        return SanitizerPatterns.SanitizePatternOne;
      }
    }
    /// <summary>
    /// Counterpart of regexp chosen when addSpace is true, so names numbered with the spaced
    /// separator are split into base and suffix the same way.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static Regex spaceRegexp
    {
      get
      {
        return SanitizerPatterns.SanitizePatternTwo;
      }
    }
    /// <summary>
    /// Characters sanitizeString drops outright; tab and newline are checked before this set, so
    /// they become spaces whatever it holds.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static global::System.Collections.Generic.HashSet<char> badChars
    {
      get
      {
        return SanitizerPatterns.ControlCharacterSet;
      }
    }
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static global::System.Collections.Generic.IEnumerable<char> ControlCharSequence
    {
      get
      {
        return SanitizerPatterns.ControlCharacters;
      }
    }
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static global::System.Collections.Generic.IEnumerable<char> AlternateCharSequence
    {
      get
      {
        return SanitizerPatterns.ExtraCharacters;
      }
    }
    /// <summary>
    /// Null or empty input comes back unchanged. Otherwise each character is copied in order, with
    /// tab and newline turned into a space and any member of badChars left out, so the result is
    /// never longer than the input.
    /// </summary>
    public static string sanitizeString(string t)
    {
      if (string.IsNullOrEmpty(t))
      {
        return t;
      }
      StringBuilder b = new global::System.Text.StringBuilder(t.Length);
      foreach (char c in t)
      {
        if (c == '\t' || c == '\n')
        {
          b.Append(' ');
        }
        else if (!badChars.Contains(c))
        {
          b.Append(c);
        }
      }
      return b.ToString();
    }
    /// <summary>
    /// Copies at most maxLen characters of name, putting replaceChar in place of each stop
    /// character and each control code 0–31 other than tab. With maxLen 3 and stops '[' and ']',
    /// "[ab]c" keeps indices 0 to 2 and yields replaceChar followed by "ab". Because replaceChar is
    /// a string, the result can be longer than maxLen when it has more than one character.
    /// </summary>
    internal static string ReplaceStopChars(char[] stopChars, string replaceChar, int maxLen, string name, Unit unit)
    {
      int last;
      // last is the highest index copied; a name of exactly maxLen characters takes the else
      // branch and is kept whole.
      if (name.Length > maxLen)
      {
        last = maxLen - 1;
      }
      else
      {
        last = name.Length - 1;
      }
      StringBuilder newName = new global::System.Text.StringBuilder();
      char[] chars = name.ToCharArray();
      for (int i = 0; i <= last; i++)
      {
        char c = chars[i];
        int ascii = c;
        if (stopChars == null)
        {
          throw new global::System.ArgumentNullException(FormatStringSource.awh(-1288351416));
        }

        bool found = false;
        int j = 0;
        // Linear scan that stops at the first match; found stays false when stopChars is empty.
        while (!found && j < stopChars.Length)
        {
          found = c == stopChars[j];
          j = j + 1;
        }

        if (found)
        {
          newName.Append(replaceChar);
        }
        else if (ascii >= 0 && ascii <= 31 && ascii != 9)
        {
          newName.Append(replaceChar);
        }
        else
        {
          newName.Append(c);
        }
      }
      return newName.ToString();
    }
    [CompilationArgumentCounts(new int[] {1, 1, 1, 1})]
    public static string sanitizeName(char[] stopChars, string replaceChar, int maxLen, string name)
    {
      if ((name.Length == 0))
      {
        return name;
      }
      return ReplaceStopChars(stopChars, replaceChar, maxLen, name, null);
    }
    /// <summary>
    /// null is treated as empty. Line breaks become spaces before the whitespace test and before
    /// Trim, so a name made only of line breaks gets the fixed default name, and breaks at either
    /// end are trimmed away rather than kept as spaces.
    /// </summary>
    public static string sanitizeColumnName(string originalName)
    {
      string suppliedName = originalName == null ? string.Empty : originalName;
      string name = suppliedName.Replace(FormatStringSource.awh(-1288371218), FormatStringSource.awh(-1288342491)).Replace('\n', ' ').Replace('\r', ' ');
      if (string.IsNullOrWhiteSpace(name))
      {
        return FormatStringSource.awh(-1288371305);
      }
      string trimmed = name.Trim();
      // Square brackets become the replacement string and the trimmed name is cut to
      // MAX_COLUMN_NAME_LENGTH characters.
      return sanitizeName(new char[] {'[', ']'}, FormatStringSource.awh(-1288371324), MAX_COLUMN_NAME_LENGTH, trimmed);
    }
    /// <summary>
    /// True only when sanitizeColumnName leaves the name exactly as it is; null gives false, since
    /// sanitizing returns the non-null default for it.
    /// </summary>
    public static bool isCleanName(string name)
    {
      return string.Equals(name, sanitizeColumnName(name));
    }
    [CompilationArgumentCounts(new int[] {1, 1, 1, 1})]
    public static string deduplicateName(bool addSpace, FSharpRef<FSharpMap<string, int>> baseNames, FSharpSet<string> uniqueNames, string desiredName)
    {
      Regex regex = addSpace ? spaceRegexp : regexp;
      MatchCollection matches = regex.Matches(desiredName);
      // Match.Empty has a single group, so a name with no match falls to the else branch with
      // suffix 1.
      GroupCollection groups = matches.Count == 0 ? Match.Empty.Groups : matches[0].Groups;
      string baseName;
      int suffix;
      if (groups.Count == 3)
      {
        baseName = matches[0].Groups[1].Value;
        suffix = int.Parse(groups[2].Value);
      }
      else
      {
        baseName = desiredName;
        suffix = 1;
      }
      string newName = desiredName;
      FSharpOption<int> suffixInMap = MapModule.TryFind<string, int>(baseName, baseNames.contents);
      // A base seen before resumes from its last recorded suffix instead of the one in the name.
      // With no suffix match the start is 1, so the first candidate uses 2. If the map already
      // holds 3 for the base, the first candidate uses 4. F# None is null at runtime, so None
      // tests equal to null.
      int newSuffix = suffixInMap == null ? suffix : suffixInMap.Value;
      // Each pass tries the next number; the candidate is rebuilt from baseName every time, so
      // suffixes never pile up.
      while (uniqueNames.Contains(newName))
      {
        newSuffix = newSuffix + 1;
        string separator = addSpace ? FormatStringSource.awh(-1288371316) : FormatStringSource.awh(-1288342252);
        newName = baseName + separator + newSuffix.ToString() + FormatStringSource.awh(-1288342028);
      }
      // Recorded even when the loop did not run, so a later call for the same base starts from
      // this suffix.
      baseNames.contents = baseNames.contents.Add(baseName, newSuffix);
      return newName;
    }
    [CompilationArgumentCounts(new int[] {1, 1})]
    public static string Deduplicate(IEnumerable<string> names, string desiredName)
    {
      return deduplicateName(false, new FSharpRef<FSharpMap<string, int>>(MapModule.Empty<string, int>()), new FSharpSet<string>(names), desiredName);
    }
    [CompilationArgumentCounts(new int[] {1, 1})]
    public static string DeduplicateWithSpace(IEnumerable<string> names, string desiredName)
    {
      return deduplicateName(true, new FSharpRef<FSharpMap<string, int>>(MapModule.Empty<string, int>()), new FSharpSet<string>(names), desiredName);
    }
    /// <summary>How a name taken already gets its number: "name (2)" or "name_2".</summary>
    public enum Suffix
    {
      Paren,
      Underscore
    }
    /// <summary>
    /// The desired name where no name of the list holds it (whatever their case), else the first
    /// numbered form of it (from 2 on) that none holds.
    /// </summary>
    public static string DeduplicateIgnoreCase(IEnumerable<string> names, string desiredName, Suffix suffix)
    {
      HashSet<string> taken = new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);
      string newName = desiredName;
      // Comparisons ignore case and the number is added to desiredName as given, not to a stripped
      // base. With names "Total" and "total (2)" and desiredName "TOTAL" under Paren, "TOTAL" and
      // "TOTAL (2)" are both taken, so the result is "TOTAL (3)".
      for (int n = 2; taken.Contains(newName); n++)
        newName = suffix == Suffix.Paren ? desiredName + " (" + n + ")" : desiredName + "_" + n;
      return newName;
    }
    [CompilationArgumentCounts(new int[] {1, 1})]
    public static Morph.FSContracts.Field[] sanitizeNewFieldNames(IList<Morph.FSContracts.Field> existingFields, Morph.FSContracts.Field[] fields)
    {
      FSharpSet<string> namedFields = new FSharpSet<string>(SeqModule.Map<Morph.FSContracts.Field, string>(FieldNameFunc.Instance, existingFields));
      FSharpRef<FSharpMap<string, int>> baseNames = new FSharpRef<FSharpMap<string, int>>(MapModule.Empty<string, int>());
      if (fields == null)
      {
        throw new global::System.ArgumentNullException(FormatStringSource.awh(-1288351416));
      }

      // Pass one: a clean name that no existing or earlier clean field holds is reserved at once;
      // a repeat of it is marked not unique and will be numbered.
      Tuple<Morph.FSContracts.Field, bool, bool>[] standardisedSoFar = new Tuple<Morph.FSContracts.Field, bool, bool>[fields.Length];
      for (int i = 0; i < standardisedSoFar.Length; i++)
      {
        Morph.FSContracts.Field field = fields[i];
        bool isClean = string.Equals(field.Name, sanitizeColumnName(field.Name));
        bool isOriginallyUnique = !namedFields.Contains(field.Name);
        if (isClean && isOriginallyUnique)
        {
          namedFields = namedFields.Add(field.Name);
        }
        standardisedSoFar[i] = new Tuple<Morph.FSContracts.Field, bool, bool>(field, isOriginallyUnique, isClean);
      }

      // Pass two: unclean names are sanitized and checked against every reserved name, including
      // clean names later in the array, so those keep their spelling and the sanitized name
      // yields.
      Tuple<Morph.FSContracts.Field, bool>[] standardisedFields = new Tuple<Morph.FSContracts.Field, bool>[standardisedSoFar.Length];
      for (int i = 0; i < standardisedFields.Length; i++)
      {
        Tuple<Morph.FSContracts.Field, bool, bool> entry = standardisedSoFar[i];
        Morph.FSContracts.Field field = entry.Item1;
        if (entry.Item3)
        {
          standardisedFields[i] = new Tuple<Morph.FSContracts.Field, bool>(field, entry.Item2);
        }
        else
        {
          string stdName = sanitizeColumnName(field.Name);
          bool isUnique = !namedFields.Contains(stdName);
          if (isUnique)
          {
            namedFields = namedFields.Add(stdName);
          }
          standardisedFields[i] = new Tuple<Morph.FSContracts.Field, bool>(new Morph.FSContracts.Field(stdName, field.Column, field.MetaColumn), isUnique);
        }
      }

      // Pass three: fields still not unique are numbered. namedFields is not updated here, so the
      // shared baseNames map is what stops two fields with the same base from getting the same
      // number. For three fields named "a" with no suffix the regex recognises, the first keeps
      // "a", the second gets a name built with 2 if that is free, and the third resumes from 2 and
      // gets one built with 3.
      Morph.FSContracts.Field[] result = new Morph.FSContracts.Field[standardisedFields.Length];
      for (int i = 0; i < result.Length; i++)
      {
        Tuple<Morph.FSContracts.Field, bool> entry = standardisedFields[i];
        Morph.FSContracts.Field field = entry.Item1;
        if (entry.Item2)
        {
          result[i] = field;
        }
        else
        {
          string finalName = deduplicateName(false, baseNames, namedFields, field.Name);
          result[i] = new Morph.FSContracts.Field(finalName, field.Column, field.MetaColumn);
        }
      }
      return result;
    }
    public static Morph.FSContracts.Field[] sanitizeFieldNames(Morph.FSContracts.Field[] fields)
    {
      return sanitizeNewFieldNames(new Morph.FSContracts.Field[] {}, fields);
    }
    public static IEnumerable<string> sanitizeColumnNames(IEnumerable<string> names)
    {
      FSharpSet<string> namedFields = SetModule.Empty<string>();
      FSharpRef<FSharpMap<string, int>> baseNames = new FSharpRef<FSharpMap<string, int>>(MapModule.Empty<string, int>());
      string[] allNames = ArrayModule.OfSeq<string>(names);

      Tuple<string, bool, bool>[] standardisedSoFar = new Tuple<string, bool, bool>[allNames.Length];
      for (int i = 0; i < standardisedSoFar.Length; i++)
      {
        string name = allNames[i];
        bool isClean = string.Equals(name, sanitizeColumnName(name));
        bool isOriginallyUnique = !namedFields.Contains(name);
        if (isClean && isOriginallyUnique)
        {
          namedFields = namedFields.Add(name);
        }
        standardisedSoFar[i] = new Tuple<string, bool, bool>(name, isOriginallyUnique, isClean);
      }

      Tuple<string, bool>[] standardisedNames = new Tuple<string, bool>[standardisedSoFar.Length];
      for (int i = 0; i < standardisedNames.Length; i++)
      {
        Tuple<string, bool, bool> entry = standardisedSoFar[i];
        if (entry.Item3)
        {
          standardisedNames[i] = new Tuple<string, bool>(entry.Item1, entry.Item2);
        }
        else
        {
          string stdName = sanitizeColumnName(entry.Item1);
          bool isUnique = !namedFields.Contains(stdName);
          if (isUnique)
          {
            namedFields = namedFields.Add(stdName);
          }
          standardisedNames[i] = new Tuple<string, bool>(stdName, isUnique);
        }
      }

      string[] result = new string[standardisedNames.Length];
      for (int i = 0; i < result.Length; i++)
      {
        Tuple<string, bool> entry = standardisedNames[i];
        if (entry.Item2)
        {
          result[i] = entry.Item1;
        }
        else
        {
          result[i] = deduplicateName(false, baseNames, namedFields, entry.Item1);
        }
      }
      return ArrayModule.ToSeq<string>(result);
    }
    internal static string DeduplicateFileName(FSharpRef<FSharpMap<string, int>> baseNames, FSharpSet<string> uniqueNames, string fullPath)
    {
      string fileNameWithoutExtension = global::System.IO.Path.GetFileNameWithoutExtension(fullPath);
      string extension = global::System.IO.Path.GetExtension(fullPath);
      // GetDirectoryName yields null for a root or bare name; the empty string keeps Path.Combine
      // working.
      string directory = global::System.IO.Path.GetDirectoryName(fullPath) ?? string.Empty;
      MatchCollection matches = regexp.Matches(fileNameWithoutExtension);
      GroupCollection groups = matches.Count == 0 ? Match.Empty.Groups : matches[0].Groups;
      string baseName;
      int suffix;
      if (groups.Count == 3)
      {
        baseName = matches[0].Groups[1].Value;
        suffix = int.Parse(groups[2].Value);
      }
      else
      {
        baseName = fileNameWithoutExtension;
        suffix = 1;
      }
      string key = baseName.ToLower() + extension.ToLower();
      string newFilePath = fullPath;
      FSharpOption<int> suffixInMap = MapModule.TryFind<string, int>(key, baseNames.contents);
      int newSuffix = suffixInMap == null ? suffix : suffixInMap.Value;
      // uniqueNames holds lowercased paths, so the check ignores case, while the result keeps the
      // original casing of directory, base and extension.
      while (uniqueNames.Contains(newFilePath.ToLower()))
      {
        newSuffix = newSuffix + 1;
        newFilePath = global::System.IO.Path.Combine(directory, baseName + FormatStringSource.awh(-1288342252) + newSuffix.ToString() + FormatStringSource.awh(-1288342028) + extension);
      }
      baseNames.contents = baseNames.contents.Add(key, newSuffix);
      return newFilePath;
    }
    public static FSharpFunc<string, string> createFilenameDeduplicator(IEnumerable<string> initialUniqueNames)
    {
      FSharpRef<FSharpSet<string>> uniqueNames = new FSharpRef<FSharpSet<string>>(new FSharpSet<string>(SeqModule.Map<string, string>(LowerCaseFunc.Instance, initialUniqueNames)));
      FSharpRef<FSharpMap<string, int>> baseNames = new FSharpRef<FSharpMap<string, int>>(MapModule.Empty<string, int>());
      return new UniqueFilenameFunc(uniqueNames, baseNames);
    }
    [Serializable]
    internal sealed class IntToCharFunc : FSharpFunc<int, char>
    {
      [DebuggerNonUserCode]
      internal IntToCharFunc()
      {
      }

      internal static readonly IntToCharFunc Instance = new IntToCharFunc();
      public override char Invoke(int value)
      {
        return (char)value;
      }
    }
    [Serializable]
    internal sealed class UniqueFilenameFunc : FSharpFunc<string, string>
    {
      public FSharpRef<FSharpSet<string>> uniqueNames;
      public FSharpRef<FSharpMap<string, int>> baseNames;
      [DebuggerNonUserCode]
      internal UniqueFilenameFunc(FSharpRef<FSharpSet<string>> uniqueNames, FSharpRef<FSharpMap<string, int>> baseNames)
      {
        this.uniqueNames = uniqueNames;
        this.baseNames = baseNames;
      }
      public override string Invoke(string fullPath)
      {
        string newFilePath;
        // Paths not yet taken skip DeduplicateFileName, so their base gets no entry in baseNames
        // until a clash occurs.
        if (this.uniqueNames.contents.Contains(fullPath.ToLower()))
        {
          newFilePath = Sanitizer.DeduplicateFileName(this.baseNames, this.uniqueNames.contents, fullPath);
        }
        else
        {
          newFilePath = fullPath;
        }
        // Every returned path is recorded, numbered or not, so no later call can return it again
        // in any casing.
        this.uniqueNames.contents = this.uniqueNames.contents.Add(newFilePath.ToLower());
        return newFilePath;
      }
    }
    [Serializable]
    internal sealed class FieldNameFunc : FSharpFunc<Morph.FSContracts.Field, string>
    {
      [DebuggerNonUserCode]
      internal FieldNameFunc()
      {
      }

      internal static readonly FieldNameFunc Instance = new FieldNameFunc();
      public override string Invoke(Morph.FSContracts.Field field)
      {
        return field.Name;
      }
    }
    [Serializable]
    internal sealed class LowerCaseFunc : FSharpFunc<string, string>
    {
      [DebuggerNonUserCode]
      internal LowerCaseFunc()
      {
      }

      internal static readonly LowerCaseFunc Instance = new LowerCaseFunc();
      public override string Invoke(string value)
      {
        return value.ToLower();
      }
    }
  }
}
