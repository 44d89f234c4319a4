/*
 * Parses delimited values from one string already held in memory. It runs the base state machine
 * in single-line mode, so a quoted value still open at the end of the string is closed there
 * rather than pulling in more text.
 */
using System.Collections.Generic;
using System.Threading;

namespace Morph.DataDrivers.Text
{
	public class DelimitedLineParser : DelimitedTextParserBase
	{
		#region Constructors

		public DelimitedLineParser(
			bool isSeparatorLineBreak,
			char[] separator,
			bool ignoreQuoting,
			CancellationToken token
		) : base(isSeparatorLineBreak, separator, ignoreQuoting, true, token)
		{
		}

		#endregion

		/// <summary>
		/// Single-line mode never asks for further lines, so this only satisfies the abstract
		/// member.
		/// </summary>
		protected override string _ReadLine(int maxLineLength, out string lineBreak)
		{
			lineBreak = null;
			return null;
		}

		#region Static members

		public static List<string> ParseLine(string line, bool isSeparatorLineBreak, char[] separator, bool ignoreQuoting, CancellationToken token)
		{
			DelimitedLineParser parser = new DelimitedLineParser(isSeparatorLineBreak, separator, ignoreQuoting, token);
			return parser.ParseLine(line);
		}

		#endregion

		#region Public methods

		public List<string> ParseLine(string line)
		{
			string currentLineBreak = null;
			int remainingStringStart;
			return _ParseLine(ref line, ref currentLineBreak, 0, 0, out remainingStringStart);
		}

		/// <summary>
		/// Parsing stops counting after numberOfValues values, and zero means all of them. The rest
		/// of the string after the last consumed separator is returned. For "a,b,c" with two
		/// values, b ends at the comma at index 3, so the remaining string starts at index 4 and is
		/// "c". The result is a and b.
		/// </summary>
		public List<string> ParseLine(string line, int numberOfValues, out string remainingString)
		{
			string currentLineBreak = null;
			int remainingStringStart;
			List<string> result = _ParseLine(ref line, ref currentLineBreak, 0, numberOfValues, out remainingStringStart);
			remainingString = null;

			if (remainingStringStart > 0 && remainingStringStart < line.Length)
				remainingString = line.Substring(remainingStringStart);

			return result;
		}

		#endregion
	}
}
