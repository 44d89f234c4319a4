using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Morph.DataDrivers.Text
{
	/// <summary>
	/// A stream parser in multi-line mode; quoted values may span physical lines up to
	/// maxLineLength.
	/// </summary>
	public class DelimitedTextParser : DelimitedTextParserBase, IDisposable
	{
		private DelimitedTextParser(FileStreamLike streamLike, char[] separator, bool ignoreQuoting, CancellationToken token) : base(false, separator, ignoreQuoting, false, token)
		{
			if (streamLike == null)
				throw new ArgumentNullException("AAArfHsVInd_PpApuQZ0Xzw5qXrnyFynMFMg0Ki6Rg-cuMIH1CsZozWbpVhxaBrARvA8HoGSye5TcTiU4OySxM8bD");

			_stream = streamLike;
		}

		public void Dispose()
		{
			_stream.Dispose();
		}

		#region Static members

		public static DelimitedTextParser ParseFile(string fileName, Encoding encoding, char[] separator, bool ignoreQuoting, CancellationToken token)
		{
			FileStreamLike streamLike = FileStreamLike.Create(fileName, encoding, token);
			try
			{
				return new DelimitedTextParser(streamLike, separator, ignoreQuoting, token);
			}
			catch
			{
				streamLike.Dispose();
				throw;
			}
		}

		public static DelimitedTextParser ParseText(string text, char[] separator, bool ignoreQuoting, CancellationToken token)
		{
			return new DelimitedTextParser(FileStreamLike.Create(text, token), separator, ignoreQuoting, token);
		}

		#endregion

		public bool EndOfStream { get { return _stream.EndOfStream(); } }


		protected override string _ReadLine(int maxLineLength, out string currentLineBreak)
		{
			bool isMaxLengthExceed;
			return _stream.ReadLine(maxLineLength, out currentLineBreak, out isMaxLengthExceed);
		}

		#region Skips lines and headers parsing

		/// <summary>
		/// Skips lines
		/// </summary>
		/// <param name="count">Count of lines</param>
		/// <param name="maxLineLength">Maximum length of line.</param>
		public void SkipLines(int count, int maxLineLength)
		{
			if (count < 0)
				throw new ArgumentException("AAADwpaMWYnqH-XLiuTbOofkWMARu74+E42gZlL1Mn-dBrH5zGXMkyvyLFuUdOAWl09NK6lhAp4MtynL0ewp-xU*f", "count");

			if (count == 0)
				return;

			string line0;

			string currentLineBreak, currentLine;
			bool isMaxLengthExeeded;
			do
			{
				line0 = _stream.ReadLine(maxLineLength, out currentLineBreak, out isMaxLengthExeeded);

				// Handling multiline headers.
				if ((!_ignoreQuoting) && isMaxLengthExeeded)
				{
					int remainingStringStart;
					_ParseLine(ref line0, ref currentLineBreak, maxLineLength, 0, out remainingStringStart);
				}

				count--;
			}
			while (count > 0 && line0 != null);
		}

		/// <summary>
		/// Reads multiple lines and returns them as a single string.
		/// </summary>
		/// <param name="count">Number of lines to read.</param>
		/// <param name="maxLineLength">Max length for a line.</param>
		/// <returns>A string containing read multiple lines with their original line breaks.</returns>
		public string ReadLines(int count, int maxLineLength)
		{
			if (count < 0)
				throw new ArgumentException("AAADwpaMWYnqH-XLiuTbOofkWMARu74+E42gZlL1Mn-dBrH5zGXMkyvyLFuUdOAWl09NK6lhAp4MtynL0ewp-xU*f", "count");

			StringBuilder result = new StringBuilder();
			string line;
			// The line breaks are kept so that ReadLines returns the original text of up to count
			// lines.
			while (count-- > 0 && (line = ReadLineWithLineBreak(maxLineLength)) != null)
				result.Append(line);

			return result.ToString();
		}

		/// <summary>
		/// Reads the current line and moves pointer to the next one.
		/// </summary>
		/// <param name="maxLineLength">Maximum length of the line to return.</param>
		/// <returns>A string containing  read line without line break, or null if the line reading cannot fetch more lines.</returns>
		public string ReadLine(int maxLineLength)
		{
			string currentLine, currentLineBreak;
			bool isMaxLengthExceeded;

			string line0 = _stream.ReadLine(maxLineLength, out currentLine, out isMaxLengthExceeded);
			
			// Handling multiline lines.
			if ((!_ignoreQuoting) && isMaxLengthExceeded)
			{
				int remainingStringStart;
				_ParseLine(ref line0, ref currentLine, maxLineLength, 0, out remainingStringStart);
			}

			return line0;
		}

		/// <summary>
		/// Used for reading a text with line breaks, for example, if reading lines is neccessary.
		/// </summary>
		/// <param name="maxLineLength">Maximum allowed line length. If reaching the limit, a MaxStringLengthExceeded exception is raised.</param>
		/// <returns>A string containing read line with line break at the end.</returns>
		public string ReadLineWithLineBreak(int maxLineLength)
		{
			string currentLine, currentLineBreak;
			bool isMaxLengthExceeded;

			var line0 = _stream.ReadLine(maxLineLength, out currentLine, out isMaxLengthExceeded);

			// Handling multiline lines.
			if ((!_ignoreQuoting) && isMaxLengthExceeded)
			{
				int remainingStringStart;
				_ParseLine(ref line0, ref currentLine, maxLineLength, 0, out remainingStringStart);
			}

			// At end of stream the line is null and null is returned, so ReadLines stops there.
			return line0 == null ? null : line0 + currentLine;
		}

		/// <summary>
		/// Skips lines and parses the following line as headers.
		/// </summary>
		/// <param name="skipLines">Count of lines to skip before reading headers.</param>
		/// <param name="maxLineLength">Maximum length of a line.</param>
		/// <returns>Parsed headers.</returns>
		public List<string> SkipLinesAndParseHeaders(int skipLines, int maxLineLength)
		{
			SkipLines(skipLines, maxLineLength);
			return ParseLine(maxLineLength);
		}

		/// <summary>
		/// Skips lines and parses the following line as headers.
		/// </summary>
		/// <param name="skipLines">Count of lines to skip before reading headers.</param>
		/// <param name="maxLineLength">Maximum length of a line.</param>
		/// <param name="parsedHeadersLine">Parsed original headers line.</param>
		/// <returns>Parsed headers.</returns>
		public List<string> SkipLinesAndParseHeaders(int skipLines, int maxLineLength, out string parsedHeadersLine)
		{
			SkipLines(skipLines, maxLineLength);
			return ParseLine(maxLineLength, out parsedHeadersLine);
		}

		#endregion

		#region Parsing lines

		/// <summary>
		/// Parses a single line from the current stream position.
		/// </summary>
		/// <param name="maxLineLength">Maximum length of a line. An exception is arisen if it is exceeded.</param>
		/// <returns>Parsed values.</returns>
		public List<string> ParseLine(int maxLineLength)
		{
			string currentLine, currentLineBreak;
			bool isMaxLengthExeeded;

			currentLine = _stream.ReadLine(maxLineLength, out currentLineBreak, out isMaxLengthExeeded);

			int remainingStringStart;
			List<string> result = _ParseLine(ref currentLine, ref currentLineBreak, maxLineLength, 0, out remainingStringStart);
			return result;
		}

		/// <summary>
		/// Parses a single line from the current stream position.
		/// </summary>
		/// <param name="maxLineLength">Maximum length of a line. An exception is arisen if it is exceeded.</param>
		/// <param name="parsedLine">A parsed line.</param>
		/// <returns>Parsed values.</returns>
		public List<string> ParseLine(int maxLineLength, out string parsedLine)
		{
			string currentLineBreak;
			bool isMaxLengthExeeded;
			parsedLine = _stream.ReadLine(maxLineLength, out currentLineBreak, out isMaxLengthExeeded);

			int remainingStringStart;
			List<string> result = _ParseLine(ref parsedLine, ref currentLineBreak, maxLineLength, 0, out remainingStringStart);
			return result;
		}

		/// <summary>
		/// Parses a single line from the current stream position.
		/// </summary>
		/// <param name="maxLineLength">Maximum length of a line. An exception is arisen if it is exceeded.</param>
		/// <param name="numberOfValues">Number of values to parse, if not all values are required.</param>
		/// <param name="remainingString">The remaining portion of the line.</param>
		/// <returns>Parsed values.</returns>
		public List<string> ParseLine(int maxLineLength, int numberOfValues, out string remainingString)
		{
			string currentLine, currentLineBreak;
			bool isMaxLengthExeeded;

			currentLine = _stream.ReadLine(maxLineLength, out currentLineBreak, out isMaxLengthExeeded);

			int remainingStringStart;
			List<string> result = _ParseLine(ref currentLine, ref currentLineBreak, maxLineLength, numberOfValues, out remainingStringStart);
			remainingString = null;

			// remainingString uses the joined line, which may cover several physical lines.
			if (remainingStringStart > 0 && remainingStringStart < currentLine.Length)
				remainingString = currentLine.Substring(remainingStringStart);

			return result;
		}

		#endregion

		#region Private members
		private FileStreamLike _stream;
		#endregion
	}
}
