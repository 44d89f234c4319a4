/*
 * Splits one logical line of delimited text into values with a character-by-character state
 * machine, used by both the in-memory line parser and the stream-backed parser. The separator is
 * either a fixed character sequence, possibly several characters long, or, when
 * isSeparatorLineBreak is set, any CR, LF or CRLF. A double quote at the start of a value opens an
 * escaped value. Inside it, separators and line breaks are literal, and a doubled quote stands for
 * one quote. Outside single-line mode, an escaped value still open at the end of the text pulls
 * further lines through the derived _ReadLine. The value list is reused, so each parse overwrites
 * the list returned before.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Morph.CSContracts;

namespace Morph.DataDrivers.Text
{
	public abstract class DelimitedTextParserBase
	{
		/// <summary>
		/// In ordinary separator mode, a separator is required and may not contain CR or LF. In
		/// line-break mode, single-line mode is required and the separator must be null.
		/// </summary>
		protected DelimitedTextParserBase(bool isSeparatorLineBreak, char[] separator, bool ignoreQuoting, bool singleLineMode, CancellationToken token)
		{
			if (!isSeparatorLineBreak)
			{
				if (separator == null)
					throw new ArgumentNullException("AAAk3-pNsTh=lJ$BXvjrAB5_8akXW*Oy8vzqZ8TfjOJRo_3*DUbY_Nw9Kqz4_eb?En8DIn?uKMenK8+U3");

				if (Array.IndexOf(separator, '\r') >= 0 || Array.IndexOf(separator,'\n') >= 0)
					throw new Exception("EORSSeparatorCannotContainEORS");
			}
			else
			{
				if (!singleLineMode)
					throw new ArgumentException("AAA_JESvZ2vMw?x9UEFDLvqW3JEY3Fj62UW+F-fLVGIaoK88Vavr$WkCg*GO9?-LfQMcWHG9Iok07rQ6vfMsEzd");

				if (separator != null)
					throw new ArgumentException("AAA9Y$mhH8nqbcMfqN_+Byb4YkRd-XPu$Ep2dirs7A5WdPTbmTvAKxFA4N1he7lM-kQDg1u0JFS_6o1fp5C8?Bha9");
			}

			_isSeparatorLineBreak = isSeparatorLineBreak;
			_separator = separator;
			_ignoreQuoting = ignoreQuoting;
			_singleLineMode = singleLineMode;
			_state = CsvParserState.Init;
			_result = new List<string>(25);
			_value = new StringBuilder(1024);
			_errorMessage = string.Empty;
			_token = token;
		}

		public string ErrorMessage { get { return _errorMessage; } }

		/// <summary>
		/// A maxLineLength of zero means 1073741823, and a numberOfValues of zero means no limit.
		/// Once end of stream has been recorded, every later call returns null.
		/// </summary>
		protected List<string> _ParseLine(ref string currentLine, ref string currentLineBreak, int maxLineLength, int numberOfValues, out int remainingStringStart)
		{
			if (maxLineLength == 0)
				maxLineLength = 1073741823;

			if (numberOfValues == 0)
				numberOfValues = Int32.MaxValue;

			remainingStringStart = -1;
			_errorMessage = string.Empty;

			if (_state == CsvParserState.EndOfStream)
				return null;

			// A null line in single-line mode is an error. Otherwise it marks the end of the
			// stream for good.
			if (currentLine == null)
			{
				if (_singleLineMode)
					throw new ArgumentNullException("AAAGwPE4sQFwFWKVSoA9aK2Rsvsg42_3+Gty3_CWUEYfYWjgj0HsnRVbuPQo5iGyByBHfquv-JCQZpMxj_huND-*D", "currentLine");

				_state = CsvParserState.EndOfStream;
				return null;
			}

			_result.Clear();
			_value.Clear();

			CsvParserState newState = CsvParserState.Init;
			int currentSpacesCount = 0;
			// The index starts at -1 and is advanced at the top of each pass. The pass one step
			// past the last character therefore produces EndOfLine.
			int currentIndex = -1;
			int sepLength = _separator != null ? _separator.Length : 0;
			int recognizedValues = 0;
			while (newState != CsvParserState.Finished && newState != CsvParserState.EndOfStream)
			{
				if (_token.IsCancellationRequested)
					throw new OperationCanceledException(_token);

				currentIndex++;
				char ch = '\0';
				CsvParserStateAction action = CsvParserStateAction.NotFound;
				bool valueEnded = false;
				if (currentIndex >= currentLine.Length)
				{
					action = CsvParserStateAction.EndOfLine;
				}
				else
				{
					ch = currentLine[currentIndex];

					// Separators count only outside an escaped value. For a multi-character
					// separator, every character is compared, and the index then moves onto its
					// last one. With "||" in "a||b", the match at index 1 leaves the index at 2.
					if (sepLength > 0 && ch == _separator[0] && newState != CsvParserState.EscapedData)
					{
						bool isSep = true;
						if (sepLength > 1)
						{
							for (int i = 1; i < sepLength; i++)
							{
								int newEndIndex = currentIndex + i;
								if (newEndIndex >= currentLine.Length || currentLine[newEndIndex] != _separator[i])
								{
									isSep = false;
									break;
								}
							}
						}
						if (isSep)
						{
							action = CsvParserStateAction.Separator;
							if (sepLength > 1)
								currentIndex += sepLength - 1;
						}
					}

					// CRLF is consumed as one separator by stepping over the LF.
					if (_isSeparatorLineBreak && newState != CsvParserState.EscapedData)
					{
						if (ch == '\n' || ch == '\r')
						{
							int nextIndex = currentIndex + 1;
							if (ch == '\r' && nextIndex < currentLine.Length && currentLine[nextIndex] == '\n')
								currentIndex++;

							action = CsvParserStateAction.Separator;
						}
					}

					// Setting action for the current character.
					if (action == CsvParserStateAction.NotFound)
					{
						// Inside an escaped value, "" gives one literal quote and skips the
						// second, while a single quote closes the value. Outside, a quote opens
						// escaping only at the start of a value and only when quoting is not
						// ignored; anywhere else it is plain text.
						if (ch == '"')
						{
							if (newState == CsvParserState.EscapedData)
							{
								int nextIndex = currentIndex + 1;
								if (nextIndex < currentLine.Length && currentLine[nextIndex] == '"')
								{
									action = CsvParserStateAction.TextData;
									currentIndex++;
								}
								else
								{
									action = CsvParserStateAction.Escaper;
								}
							}
							else
							{
								if (!_ignoreQuoting && (newState == CsvParserState.Init || newState == CsvParserState.Separator))
									action = CsvParserStateAction.Escaper;
								else
									action = CsvParserStateAction.TextData;
							}
						}
						else if (ch == ' ' && newState != CsvParserState.EscapedData && (sepLength > 0 || _isSeparatorLineBreak))
						{
							action = CsvParserStateAction.NonEscapedSpace;
						}
						else
						{
							// A bare CR or LF outside quotes is allowed only in single-line mode.
							if (newState != CsvParserState.EscapedData && !_singleLineMode && (ch == '\r' || ch == '\n'))
								throw new Exception("EORSLineBreaksAmbiguity");

							action = CsvParserStateAction.TextData;
						}
					}
				}

				// Spaces held back in HeadSpaces are added again when more text follows, so inner
				// spaces are kept while trailing ones are dropped. For example, "a b ,c" yields "a
				// b" and "c".
				if (action == CsvParserStateAction.TextData)
				{
					if (newState == CsvParserState.Init || newState == CsvParserState.Separator)
						newState = CsvParserState.UnescapedData;
					else if (newState == CsvParserState.HeadSpaces)
					{
						if (remainingStringStart < 0)
							_value.Append(' ', currentSpacesCount);

						newState = CsvParserState.UnescapedData;
						currentSpacesCount = 0;
					}

					// Once the value limit is reached, characters are still scanned but no longer
					// stored.
					if (remainingStringStart < 0)
						_value.Append(ch);
				}
				else if (action == CsvParserStateAction.Separator)
				{
					valueEnded = true;
					newState = CsvParserState.Separator;
				}
				else if (action == CsvParserStateAction.EndOfLine && newState == CsvParserState.EscapedData)
				{
					// In single-line mode, or once the line has reached maxLineLength, the open
					// value ends as it stands. Otherwise the next line is joined on, and the index
					// steps back so the next pass resumes at the line break, which then becomes
					// part of the escaped value.
					if (_singleLineMode || currentLine.Length == maxLineLength)
					{
						if (newState != CsvParserState.Init)
							valueEnded = true;

						newState = CsvParserState.Finished;
					}
					else
					{
						string newLineBreak;
						string newLine = ReadLine(maxLineLength, currentLine, currentLineBreak, out newLineBreak);

						// With no more input, the partial value is kept, and the state becomes
						// EndOfStream so later calls return null.
						if (newLine == null)
						{
							if (newState != CsvParserState.Init)
								valueEnded = true;

							newState = CsvParserState.EndOfStream;
						}
						else
						{
							currentLine = newLine;
							currentLineBreak = newLineBreak;
							currentIndex--;
						}
					}
				}
				else if (action == CsvParserStateAction.EndOfLine)
				{
					// An empty line ends while still in Init and yields an empty list. For "a,"
					// the Separator state adds a final empty value, giving a and "".
					if (newState != CsvParserState.Init)
						valueEnded = true;

					newState = CsvParserState.Finished;
				}
				else if (action == CsvParserStateAction.Escaper)
				{
					// After a closing quote the state is unescaped, so any text that follows is
					// appended: "ab"c yields abc.
					if (newState == CsvParserState.Init || newState == CsvParserState.Separator)
						newState = CsvParserState.EscapedData;
					else if (newState == CsvParserState.EscapedData)
						newState = CsvParserState.UnescapedData;
				}
				else if (action == CsvParserStateAction.NonEscapedSpace)
				{
					// Spaces at the start of a value, in the Init or Separator state, are dropped,
					// so a quote after them still opens escaping.
					if (newState != CsvParserState.Init && newState != CsvParserState.Separator)
					{
						if (newState != CsvParserState.HeadSpaces)
						{
							newState = CsvParserState.HeadSpaces;
							currentSpacesCount = 0;
						}
						currentSpacesCount++;
					}
				}
				else
				{
					throw new SystemException("Unknown csv parser action: " + action);
				}

				// The remaining-string start is the index just past the separator that ended the
				// last counted value. For a multi-character separator this is past its last
				// character.
				if (valueEnded && recognizedValues < numberOfValues)
				{
					_FinishValue();
					recognizedValues++;

					if (recognizedValues == numberOfValues)
						remainingStringStart = currentIndex + 1;
				}
			}
			// Only Finished or EndOfStream can be stored here, and only EndOfStream is checked on
			// later calls.
			_state = newState;
			return _result;
		}

		protected abstract string _ReadLine(int maxLineLength, out string lineBreak);

		/// <summary>
		/// The lines are joined as text so far + line break + new line. The total length is summed
		/// as a long so it cannot overflow, then checked against the limit. With a limit of 10, 6
		/// characters parsed, a two-character break and 3 new characters give 11, which throws
		/// MaxStringLengthExceeded.
		/// </summary>
		private string ReadLine(int maxLineLength, string parsedSoFarLine, string currentLineBreak, out string nextLineBreak)
		{
			if (maxLineLength == 0)
				maxLineLength = 1073741823;

			string result;
			result = _ReadLine(maxLineLength, out nextLineBreak);
			if (result == null)
			{
				nextLineBreak = null;
				return null;
			}

			// Discovering that total max line length is exceeded.
			long currentLineLength = (long)parsedSoFarLine.Length + currentLineBreak.Length + result.Length;
			if (currentLineLength > maxLineLength)
				throw new CSContracts.MaxStringLengthExceeded(maxLineLength);

			StringBuilder currentLine = new StringBuilder(parsedSoFarLine, (int)currentLineLength);
			currentLine.Append(currentLineBreak);

			currentLine.Append(result);
			return currentLine.ToString();
		}

		/// <summary>
		/// Values longer than 32767 characters are cut to that length. Only the first truncation in
		/// a parse sets ErrorMessage, which is cleared again at the start of each parse.
		/// </summary>
		private void _FinishValue()
		{
			if (_value.Length > 32767)
			{
				_value.Length = 32767;
				if (_errorMessage == string.Empty)
					_errorMessage = "SmallerMaximumCellLengthApplied";
			}

			_result.Add(_value.ToString());
			_value.Clear();
		}

		protected readonly bool _ignoreQuoting;
		protected readonly bool _singleLineMode;

		private CsvParserState _state;

		private readonly List<string> _result;
		private StringBuilder _value;
		private readonly char[] _separator;
		private readonly bool _isSeparatorLineBreak;

		private string _errorMessage;

		private readonly CancellationToken _token;

		private enum CsvParserStateAction
		{
			NotFound,
			TextData,
			Escaper,
			Separator,
			NonEscapedSpace,
			EndOfLine
		}

		private enum CsvParserState
		{
			Init,							// Not a single character was processed.
			Separator,						// Last character was separator (items delimiter).
			UnescapedData,					// A value without escaping.
			EscapedData,					// A value escaped by " marks.
			HeadSpaces,						// There are non-escaped spaces after the value data.
			Finished,						// Values are separated.
			EndOfStream						// End of stream detected while parsing.
		}
	}
}
