/*
 * Holds two compiled regexes that match characters outside an allowed class, the characters for
 * codes 0 to 31, and a character hash set filled in the static constructor.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

internal static class SanitizerPatterns
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly Regex SanitizePatternOne = new Regex("[^\\x09\\x0A\\x0D\\x20-\\uD7FF\\uE000-\\uFFFD\\u10000-\\u1FFFF]", RegexOptions.Compiled);

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly Regex SanitizePatternTwo = new Regex("[^\\x20-\\uD7FF\\uE000-\\uFFFD\\u10000-\\u1FFFF]", RegexOptions.Compiled);

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly HashSet<char> ControlCharacterSet;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly IEnumerable<char> ControlCharacters = SeqModule.Map<int, char>(Sanitizer.IntToCharFunc.Instance, Operators.OperatorIntrinsics.RangeInt32(0, 1, 31));

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly IEnumerable<char> ExtraCharacters = Sanitizer.ControlCharSequence;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static int SanitizeCounter;

  static SanitizerPatterns()
	{
    // This runs after the field initializers. The HashSet drops any duplicate characters from the
    // cast sequence.
    SanitizerPatterns.ControlCharacterSet = new HashSet<char>(SeqModule.Cast<char>(Sanitizer.AlternateCharSequence));
  }
}
