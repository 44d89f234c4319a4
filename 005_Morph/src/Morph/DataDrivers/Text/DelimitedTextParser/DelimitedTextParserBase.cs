/*
 * Implements a character-level state machine that splits one record into fields, handling a
 * multi-character separator or line-break separators, double-quote quoting with doubled quotes as
 * literal quotes, and trimming of unquoted spaces. Subclasses supply lines: in multi-line mode a
 * quoted value left open at the end of a line pulls more text through _ReadLine and is joined with
 * the original line break, while in single-line mode it just ends. Parser state, value lists and
 * builders live on the instance and are reused by every call, so one instance parses one record at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Localization;

namespace Morph.DataDrivers.Text.DelimitedTextParser;

public abstract partial class DelimitedTextParserBase
{
	/// <summary>
	/// Kind of the character at the current position; Escaper is a double quote that opens or
	/// closes a quoted value.
	/// </summary>
	private enum TokenKind
	{
		NotFound,
		TextData,
		Escaper,
		Separator,
		NonEscapedSpace,
		EndOfLine
	}

	private readonly bool _isSeparatorLineBreak;

	private readonly char[] _separator;

	protected readonly bool _ignoreQuoting;

	protected readonly bool _singleLineMode;

	/// <summary>
	/// Carries EOL or EOF from the last parse; EOF makes every later _ParseLine return null.
	/// </summary>
	private ParserState _parserState;

	/// <summary>
	/// Reused across calls and returned inside ParsedLine; protected so a subclass can swap in new
	/// lists.
	/// </summary>
	protected List<string> _valuesList;

	protected List<bool> _isQuotedFlagsList;

	/// <summary>
	/// Accumulates a record that spans several physical lines; cleared at the start of each parse.
	/// </summary>
	private StringBuilder _multilineStringBuilder;

	/// <summary>
	/// Characters of the field currently being read.
	/// </summary>
	private StringBuilder _parsedStringBuilder;

	protected string _errorMessage;

	private readonly CancellationToken _cancellationToken;

	public string ErrorMessage => _errorMessage;

	/// <summary>
	/// With a custom separator it must be non-null and free of CR and LF, which mark line ends;
	/// with line-break separation, single-line mode is required and the separator must be null.
	/// </summary>
	protected DelimitedTextParserBase(bool isSeparatorLineBreak, char[] separator, bool ignoreQuoting, bool singleLineMode, CancellationToken token)
	{
		if (!isSeparatorLineBreak)
		{
			if (separator == null)
			{
				throw new ArgumentNullException("separator");
			}
			if (Array.IndexOf(separator, '\r') >= 0 || Array.IndexOf(separator, '\n') >= 0)
			{
				throw new Exception(Translate("Separator cannot contain any line breaks."));
			}
		}
		else
		{
			if (!singleLineMode)
			{
				throw new ArgumentException("If isSeparatorLineBreak is true, singleLineMode must be true.");
			}
			if (separator != null)
			{
				throw new ArgumentException("If isSeparatorLineBreak is true, separator must be null.");
			}
		}
		_isSeparatorLineBreak = isSeparatorLineBreak;
		_separator = separator;
		_ignoreQuoting = ignoreQuoting;
		_singleLineMode = singleLineMode;
		_parserState = ParserState.NotStarted;
		_valuesList = new List<string>(25);
		_isQuotedFlagsList = new List<bool>(25);
		_multilineStringBuilder = new StringBuilder(1024);
		_parsedStringBuilder = new StringBuilder(1024);
		_errorMessage = string.Empty;
		_cancellationToken = token;
	}

	protected abstract string _ReadLine(int maxLineLength, out string lineBreak);

	/// <summary>
	/// Returns the fields of currentLine, or null when the line is null outside single-line mode or
	/// the parser already hit EOF. Zero for maxLineLength or numberOfValues means no limit. Leading
	/// and trailing unquoted spaces are dropped and inner runs kept: with separator "," the line "
	/// a  b ,c" gives "a  b" and "c". An empty or all-space line gives no fields, while "a," gives
	/// "a" and an empty string.
	/// </summary>
	protected ParsedLine _ParseLine(ref string currentLine, ref string currentLineBreak, int maxLineLength, int numberOfValues, out int remainingStringStart)
	{
		if (maxLineLength == 0)
		{
			maxLineLength = 1073741823;
		}
		if (numberOfValues == 0)
		{
			numberOfValues = int.MaxValue;
		}
		remainingStringStart = -1;
		_errorMessage = string.Empty;
		if (_parserState == ParserState.EOF)
		{
			return null;
		}
		if (currentLine == null)
		{
			if (_singleLineMode)
			{
				throw new ArgumentNullException("currentLine", "If singleLineMode is true, currentLine cannot be null.");
			}
			_parserState = ParserState.EOF;
			return null;
		}
		_multilineStringBuilder.Clear();
		_valuesList.Clear();
		_isQuotedFlagsList.Clear();
		_parsedStringBuilder.Clear();
		ParserState parsingState = ParserState.NotStarted;
		// Counts pending spaces seen inside a value; they are written out only if more text
		// follows them.
		int texStarted = 0;
		int num = _separator?.Length ?? 0;
		// Scan position, incremented at the top of each pass.
		int num2 = -1;
		int index = 0;
		bool isValueCompleted = false;
		bool isQuotedFlagForField = false;
		while (parsingState != ParserState.EOL && parsingState != ParserState.EOF)
		{
			if (_cancellationToken.IsCancellationRequested)
			{
				throw new OperationCanceledException(_cancellationToken);
			}
			num2++;
			char c = '\0';
			TokenKind tokenKind = TokenKind.NotFound;
			isValueCompleted = false;
			if (num2 >= currentLine.Length)
			{
				tokenKind = TokenKind.EndOfLine;
			}
			else
			{
				c = currentLine[num2];
				// Separators are recognised only outside quotes; a partial match of a
				// multi-character separator leaves the character to the rules below.
				if (num > 0 && c == _separator[0] && parsingState != ParserState.ValueInQuotes)
				{
					bool isSeparatorMatched = true;
					if (num > 1)
					{
						for (int i = 1; i < num; i++)
						{
							int position = num2 + i;
							if (position >= currentLine.Length || currentLine[position] != _separator[i])
							{
								isSeparatorMatched = false;
								break;
							}
						}
					}
					if (isSeparatorMatched)
					{
						tokenKind = TokenKind.Separator;
						if (num > 1)
						{
							// Skip the rest of the separator: with "::" found at index 1 of
							// "a::b", the position moves to 2 and the next pass reads "b".
							num2 += num - 1;
						}
					}
				}
				if (_isSeparatorLineBreak && parsingState != ParserState.ValueInQuotes && (c == '\n' || c == '\r'))
				{
					int nextPosition = num2 + 1;
					// A CR LF pair counts as one separator, so no empty field appears between
					// them.
					if (c == '\r' && nextPosition < currentLine.Length && currentLine[nextPosition] == '\n')
					{
						num2++;
					}
					tokenKind = TokenKind.Separator;
				}
				if (tokenKind == TokenKind.NotFound)
				{
					// Outside quotes, a quote opens a value only at the start of a field, after
					// any leading spaces, and only when quoting is honoured; anywhere else it is
					// plain text, as in ab"c.
					if (c == '"')
					{
						if (parsingState == ParserState.ValueInQuotes)
						{
							int nextPosition = num2 + 1;
							// Inside quotes a doubled quote is one literal quote and both
							// characters are consumed; a single quote closes the value.
							if (nextPosition < currentLine.Length && currentLine[nextPosition] == '"')
							{
								tokenKind = TokenKind.TextData;
								num2++;
							}
							else
							{
								tokenKind = TokenKind.Escaper;
							}
						}
						else if (!_ignoreQuoting && (parsingState == ParserState.NotStarted || parsingState == ParserState.ValueStarting))
						{
							tokenKind = TokenKind.Escaper;
						}
						else
						{
							tokenKind = TokenKind.TextData;
						}
					}
					else if (c == ' ' && parsingState != ParserState.ValueInQuotes && (num > 0 || _isSeparatorLineBreak))
					{
						// Unquoted spaces get this handling only when some separator exists; with
						// an empty separator array they are plain text.
						tokenKind = TokenKind.NonEscapedSpace;
					}
					else
					{
						// In multi-line mode a raw CR or LF outside quotes is rejected; in
						// single-line mode it is plain text unless line breaks are the separator.
						if (parsingState != ParserState.ValueInQuotes && !_singleLineMode && (c == '\r' || c == '\n'))
						{
							throw new Exception("Unexpected line break.");
						}
						tokenKind = TokenKind.TextData;
					}
				}
			}
			switch (tokenKind)
			{
			case TokenKind.TextData:
			{
				if (parsingState == ParserState.NotStarted || parsingState == ParserState.ValueStarting)
				{
					parsingState = ParserState.Data;
				}
				else if (parsingState == ParserState.WhiteSpaceSekvenceInData)
				{
					// Once the field limit is reached nothing more is collected; scanning
					// continues only to follow quotes to the end of the record.
					if (remainingStringStart < 0)
					{
						_parsedStringBuilder.Append(' ', texStarted);
					}
					parsingState = ParserState.Data;
					texStarted = 0;
				}
				if (remainingStringStart < 0)
				{
					_parsedStringBuilder.Append(c);
				}
				break;
			}
			case TokenKind.Separator:
				isValueCompleted = true;
				parsingState = ParserState.ValueStarting;
				break;
			case TokenKind.EndOfLine:
				if (parsingState == ParserState.ValueInQuotes)
				{
					// Quoted value still open: in single-line mode, or when the line already has
					// maxLineLength characters, the value ends here with what was read.
					if (_singleLineMode || currentLine.Length == maxLineLength)
					{
						isValueCompleted = parsingState != ParserState.NotStarted;
						parsingState = ParserState.EOL;
						break;
					}
					// Otherwise the next physical line is joined on; stepping the position back
					// makes the next pass revisit the same index, which now holds the first
					// character of the joined line break, so the break becomes part of the value.
					var (text, text2) = __ReadNextPartOfLongLine(maxLineLength, currentLine, currentLineBreak);
					if (text == null)
					{
						// No more input: the partial value is kept and the EOF state makes the
						// following call return null.
						isValueCompleted = parsingState != ParserState.NotStarted;
						parsingState = ParserState.EOF;
					}
					else
					{
						currentLine = text;
						currentLineBreak = text2;
						num2--;
					}
				}
				else
				{
					// An empty line leaves the state NotStarted, so no field is added; after a
					// trailing separator the state is ValueStarting and an empty last field is
					// added.
					isValueCompleted = parsingState != ParserState.NotStarted;
					parsingState = ParserState.EOL;
				}
				break;
			case TokenKind.Escaper:
				if (parsingState == ParserState.NotStarted || parsingState == ParserState.ValueStarting)
				{
					parsingState = ParserState.ValueInQuotes;
					isQuotedFlagForField = true;
				}
				else if (parsingState == ParserState.ValueInQuotes)
				{
					// After the closing quote the state is Data, so text right after it, as in
					// "ab"c, is appended to the same value.
					parsingState = ParserState.Data;
				}
				break;
			case TokenKind.NonEscapedSpace:
				// Spaces before any text of a field are ignored, which trims leading spaces.
				if (parsingState != ParserState.NotStarted && parsingState != ParserState.ValueStarting)
				{
					if (parsingState != ParserState.WhiteSpaceSekvenceInData)
					{
						parsingState = ParserState.WhiteSpaceSekvenceInData;
						texStarted = 0;
					}
					texStarted++;
				}
				break;
			default:
				throw new SystemException("Bad CharType value: " + tokenKind.ToString());
			}
			// A field is stored only while under the limit; the field that reaches it records
			// where the unparsed tail starts, just past the separator.
			if (isValueCompleted && index < numberOfValues)
			{
				_AddField(isQuotedFlagForField);
				isQuotedFlagForField = false;
				index++;
				if (index == numberOfValues)
				{
					remainingStringStart = num2 + 1;
				}
			}
		}
		// Keeps EOL or EOF for the next call; the returned lists are the shared ones that the next
		// parse clears.
		_parserState = parsingState;
		return new ParsedLine
		{
			Values = _valuesList,
			IsQuotedFlags = _isQuotedFlagsList,
			ParsingError = _errorMessage
		};
	}

	/// <summary>
	/// Returns the record text so far joined with the next line, plus that line's break, or two
	/// nulls at end of input; the length sum is taken as long so an oversized total throws
	/// MaxStringLengthExceeded instead of overflowing.
	/// </summary>
	private (string, string) __ReadNextPartOfLongLine(int maxLineLength, string currentLine, string currentLineBreak)
	{
		if (maxLineLength == 0)
		{
			maxLineLength = 1073741823;
		}
		string text = _ReadLine(maxLineLength, out var lineBreak);
		if (text == null)
		{
			return (null, null);
		}
		if ((long)currentLine.Length + (long)currentLineBreak.Length + text.Length > maxLineLength)
		{
			throw new MaxStringLengthExceeded(maxLineLength);
		}
		// Only the first continuation seeds the builder with the original line; on later ones
		// currentLine is already the builder's text. For example 'a,"b', a CRLF, then 'c"' join
		// into one record whose second value is b, CRLF, c.
		if (_multilineStringBuilder.Length == 0)
		{
			_multilineStringBuilder.Append(currentLine);
		}
		_multilineStringBuilder.Append(currentLineBreak);
		_multilineStringBuilder.Append(text);
		return (_multilineStringBuilder.ToString(), lineBreak);
	}

	/// <summary>
	/// Stores the current field text with its quoted flag and clears the builder for the next
	/// field.
	/// </summary>
	private void _AddField(bool isQuotedFlag)
	{
		_valuesList.Add(_parsedStringBuilder.ToString());
		_isQuotedFlagsList.Add(isQuotedFlag);
		_parsedStringBuilder.Clear();
	}

	private string Translate(string message)
	{
		return Localizer.Localize(this, message);
	}
}
