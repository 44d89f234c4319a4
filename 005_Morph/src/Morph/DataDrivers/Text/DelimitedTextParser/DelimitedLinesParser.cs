/*
 * Reads delimited records from a file or a string through a LineReader and hands each physical
 * line to the parser in the base class, which can pull further lines through _ReadLine when a
 * quoted value spans line breaks. ReadLine, ReadLines and SkipLines return raw text, while the
 * ParseLine methods return ParsedLine records. The base parser's EOF state is sticky: once a null
 * line is parsed, every later ParseLine returns null. A ParsedLine from the single-record methods
 * shares the parser's value lists, which the next parse clears, so callers must copy it first;
 * ParseLines installs fresh lists to avoid this.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Morph.DataDrivers.Text.DelimitedTextParser;

public class DelimitedLinesParser : DelimitedTextParserBase, IDisposable
{
	private LineReader _rengine;

	/// <summary>
	/// Reached only through ParseFile or ParseText; the base constructor rejects a null separator
	/// or one containing CR or LF.
	/// </summary>
	private DelimitedLinesParser(LineReader rengine, char[] separator, bool ignoreQuoting, CancellationToken token)
		: base(isSeparatorLineBreak: false, separator, ignoreQuoting, singleLineMode: false, token)
	{
		if (rengine == null)
		{
			throw new ArgumentNullException("rengine");
		}
		_rengine = rengine;
	}

	public static DelimitedLinesParser ParseFile(string fileName, Encoding encoding, char[] separator, bool ignoreQuoting, CancellationToken token)
	{
		LineReader lineReader = LineReader.OpenFile(fileName, encoding, token);
		// If the constructor throws, for example on a separator containing a line break, the
		// opened reader is disposed before the exception is rethrown, so no file stays open.
		try
		{
			return new DelimitedLinesParser(lineReader, separator, ignoreQuoting, token);
		}
		catch
		{
			lineReader.Dispose();
			throw;
		}
	}

	public static DelimitedLinesParser ParseText(string text, char[] separator, bool ignoreQuoting, CancellationToken token)
	{
		return new DelimitedLinesParser(LineReader.FromString(text, token), separator, ignoreQuoting, token);
	}

	/// <summary>
	/// Releases the LineReader, and with it any file opened by ParseFile.
	/// </summary>
	public void Dispose()
	{
		_rengine.Dispose();
	}

	public bool EndOfStream => _rengine.IsAtEnd();

	/// <summary>
	/// Called by the base parser only when a quoted value is still open at the end of a line, to
	/// fetch the next physical line to join onto it.
	/// </summary>
	protected override string _ReadLine(int maxLineLength, out string currentLineBreak)
	{
		bool endOfStream;
		return _rengine.ReadLine(maxLineLength, out currentLineBreak, out endOfStream);
	}

	/// <summary>
	/// Discards up to count lines and stops early once the reader returns null; zero returns
	/// without reading and a negative count throws.
	/// </summary>
	public void SkipLines(int count, int maxLineLength)
	{
		if (count < 0)
		{
			throw new ArgumentException("count must be greater or equal to zero", "count");
		}
		if (count == 0)
		{
			return;
		}
		string text;
		do
		{
			string currentLineBreak;
			bool endOfStream;
			text = _rengine.ReadLine(maxLineLength, out currentLineBreak, out endOfStream);
			// When the reader flags end of stream and quoting is honoured, the line also goes
			// through _ParseLine, which marks the parser EOF on a null line so later ParseLine
			// calls return null; the parsed result itself is discarded.
			if (!_ignoreQuoting && endOfStream)
			{
				_ParseLine(ref text, ref currentLineBreak, maxLineLength, 0, out var _);
			}
			count--;
		}
		while (count > 0 && text != null);
	}

	/// <summary>
	/// Concatenates up to count lines, each with its own line break, stopping at end of input;
	/// count 2 over "a\r\n" and "b\n" gives "a\r\nb\n", and count 0 gives an empty string.
	/// </summary>
	public string ReadLines(int count, int maxLineLength)
	{
		if (count < 0)
		{
			throw new ArgumentException("count must be greater or equal to zero", "count");
		}
		StringBuilder stringBuilder = new StringBuilder();
		string value;
		while (count-- > 0 && (value = ReadLineWithLineBreak(maxLineLength)) != null)
		{
			stringBuilder.Append(value);
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Returns the next line without its break, or null at end; the end-of-stream step mirrors
	/// SkipLines, and because text is passed by ref, _ParseLine may replace it with a longer joined
	/// line.
	/// </summary>
	public string ReadLine(int maxLineLength)
	{
		string currentLineBreak;
		bool endOfStream;
		string text = _rengine.ReadLine(maxLineLength, out currentLineBreak, out endOfStream);
		if (!_ignoreQuoting && endOfStream)
		{
			_ParseLine(ref text, ref currentLineBreak, maxLineLength, 0, out var _);
		}
		return text;
	}

	/// <summary>
	/// Same as ReadLine but re-appends the break that ended the line; a null result stays null
	/// instead of becoming just the break.
	/// </summary>
	public string ReadLineWithLineBreak(int maxLineLength)
	{
		string currentLineBreak;
		bool endOfStream;
		string text = _rengine.ReadLine(maxLineLength, out currentLineBreak, out endOfStream);
		if (!_ignoreQuoting && endOfStream)
		{
			_ParseLine(ref text, ref currentLineBreak, maxLineLength, 0, out var _);
		}
		return text == null ? null : text + currentLineBreak;
	}

	/// <summary>
	/// Skips skipLines raw lines, then parses the next line as the header record, giving null when
	/// no line is left.
	/// </summary>
	public ParsedLine SkipLinesAndParseHeaders(int skipLines, int maxLineLength)
	{
		SkipLines(skipLines, maxLineLength);
		return ParseLine(maxLineLength);
	}

	public ParsedLine SkipLinesAndParseHeaders(int skipLines, int maxLineLength, out string parsedHeadersLine)
	{
		SkipLines(skipLines, maxLineLength);
		return ParseLine(maxLineLength, out parsedHeadersLine);
	}

	public ParsedLine ParseLine(int maxLineLength)
	{
		string currentLine = _rengine.ReadLine(maxLineLength, out var currentLineBreak, out var _);
		return _ParseLine(ref currentLine, ref currentLineBreak, maxLineLength, 0, out var _);
	}

	/// <summary>
	/// parsedLine receives the raw text; if a quoted value spanned lines, _ParseLine replaces it by
	/// ref with the joined text.
	/// </summary>
	public ParsedLine ParseLine(int maxLineLength, out string parsedLine)
	{
		parsedLine = _rengine.ReadLine(maxLineLength, out var currentLineBreak, out var _);
		return _ParseLine(ref parsedLine, ref currentLineBreak, maxLineLength, 0, out var _);
	}

	/// <summary>
	/// Parses at most numberOfValues fields and returns the unparsed tail after the separator that
	/// ended the last one; for "a,b,c" with 1 the values are ["a"] and remainingString is "b,c".
	/// When the limit is not reached, or the last kept field ends the line, remainingString is
	/// null.
	/// </summary>
	public ParsedLine ParseLine(int maxLineLength, int numberOfValues, out string remainingString)
	{
		string currentLine = _rengine.ReadLine(maxLineLength, out var currentLineBreak, out var _);
		ParsedLine result = _ParseLine(ref currentLine, ref currentLineBreak, maxLineLength, numberOfValues, out var remainingStringStart);
		remainingString = null;
		if (remainingStringStart > 0 && remainingStringStart < currentLine.Length)
		{
			remainingString = currentLine.Substring(remainingStringStart);
		}
		return result;
	}

	/// <summary>
	/// Parses up to linesNumber records, or every remaining one when linesNumber is 0.
	/// endOfTextReached is set only when a parse returns null, so a call that stops exactly at the
	/// limit reports false even if no input is left.
	/// </summary>
	public List<ParsedLine> ParseLines(int linesNumber, int maxLineLength, int numberOfValues, out bool endOfTextReached, CancellationToken cancellationToken)
	{
		if (linesNumber < 0)
		{
			throw new ArgumentException("linesNumber must be greater or equal to zero", "linesNumber");
		}
		endOfTextReached = false;
		List<ParsedLine> list = new List<ParsedLine>(linesNumber);
		int num = 0;
		string currentLine = null;
		ParsedLine parsedLine = null;
		// Initial capacity for the replacement lists: numberOfValues when given, otherwise 25.
		int capacity = ((numberOfValues > 0) ? numberOfValues : 25);
		do
		{
			cancellationToken.ThrowIfCancellationRequested();
			currentLine = _rengine.ReadLine(maxLineLength, out var currentLineBreak, out var _);
			parsedLine = _ParseLine(ref currentLine, ref currentLineBreak, maxLineLength, numberOfValues, out var _);
			if (parsedLine != null)
			{
				list.Add(parsedLine);
				num++;
				// Each stored ParsedLine holds the parser's current lists; fresh ones are
				// installed so the next _ParseLine, which clears its lists, does not overwrite
				// records already in the result.
				_valuesList = new List<string>(capacity);
				_isQuotedFlagsList = new List<bool>(capacity);
			}
			else
			{
				endOfTextReached = true;
			}
			if (linesNumber != 0 && num >= linesNumber)
			{
				break;
			}
		}
		while (!endOfTextReached);
		return list;
	}
}
