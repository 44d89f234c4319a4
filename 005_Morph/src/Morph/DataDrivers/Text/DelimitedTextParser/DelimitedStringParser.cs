/*
 * Parses delimited values out of strings passed in directly, in single-line mode, so a quoted
 * value never continues onto another line and a null string throws. The list returned is the
 * parser's shared value list, which the next call on the same instance clears and refills.
 */
using System.Collections.Generic;
using System.Threading;

namespace Morph.DataDrivers.Text.DelimitedTextParser;

public class DelimitedStringParser : DelimitedTextParserBase
{
	public DelimitedStringParser(bool isSeparatorLineBreak, char[] separator, bool ignoreQuoting, CancellationToken token)
		: base(isSeparatorLineBreak, separator, ignoreQuoting, singleLineMode: true, token)
	{
	}

	/// <summary>
	/// Not reached: in single-line mode a quoted value ends at the end of the string instead of
	/// requesting more input.
	/// </summary>
	protected override string _ReadLine(int maxLineLength, out string lineBreak)
	{
		lineBreak = null;
		return null;
	}

	public static List<string> ParseString(string str, bool isSeparatorLineBreak, char[] separator, bool ignoreQuoting, CancellationToken token)
	{
		return new DelimitedStringParser(isSeparatorLineBreak, separator, ignoreQuoting, token).ParseLine(str);
	}

	public List<string> ParseLine(string str)
	{
		string currentLineBreak = null;
		int remainingStringStart;
		return _ParseLine(ref str, ref currentLineBreak, 0, 0, out remainingStringStart)?.Values;
	}

	/// <summary>
	/// numberOfValues 0 means no limit and leaves remainingString null; otherwise the tail starts
	/// just after the separator that ended the last kept field, so "x;y;z" with 2 leaves "z".
	/// </summary>
	public List<string> ParseLine(string str, int numberOfValues, out string remainingString)
	{
		string currentLineBreak = null;
		int remainingStringStart;
		List<string> values = _ParseLine(ref str, ref currentLineBreak, 0, numberOfValues, out remainingStringStart)?.Values;
		remainingString = null;
		if (remainingStringStart > 0 && remainingStringStart < str.Length)
		{
			remainingString = str.Substring(remainingStringStart);
		}
		return values;
	}
}
