/*
 * Splits delimited text into records lazily, using a character-by-character state machine. A field
 * is either unquoted or quoted, a doubled quote inside a quoted field stands for one quote, and a
 * record ends at each end-of-line marker. Because the method is an iterator, reading and
 * cancellation checks only happen as the caller enumerates. The field list and value buffer are
 * reused, so each yielded record is a copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Morph.CSContracts.Util
{
	public partial class CsvUtil
	{
		/// <summary>
		/// Reads delimited records from the reader, one array of field values per record.
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		public IEnumerable<string[]> Parse(TextReader reader, CancellationToken cancellationToken)
		{
			State state = State.ExpectBeginField;
			StringBuilder value = new StringBuilder();
			List<string> fields = new List<string>();
			int c;

			while((c = reader.Read()) != -1)
			{
				// Cancellation is checked once per character read.
				cancellationToken.ThrowIfCancellationRequested();

				switch(state)
				{
					case State.ExpectBeginField:
						if(c == Delimiter)
						{
							// A delimiter at the start of a field adds an empty field, so "a,,b"
							// yields ["a","","b"].
							fields.Add(string.Empty);
						}
						else if(IsEolMarker(c))
						{
							// An end-of-line marker before any field yields nothing, so blank
							// lines produce no records.
							if(value.Length == 0 && fields.Count == 0)
								break;
							fields.Add(value.ToString());
							value.Clear();
							yield return fields.ToArray();
							fields.Clear();
						}
						else if(c == Quote)
						{
							state = State.ExpectEscapedField;
						}
						else
						{
							state = State.ExpectNonEscapedField;
							value.Append((char)c);
						}
						break;

					case State.ExpectNonEscapedField:
						if(c == Delimiter)
						{
							fields.Add(value.ToString());
							value.Clear();
							state = State.ExpectBeginField;
						}
						else if(IsEolMarker(c))
						{
							fields.Add(value.ToString());
							value.Clear();
							yield return fields.ToArray();
							fields.Clear();
							state = State.ExpectBeginField;
						}
						else
						{
							value.Append((char)c);
						}
						break;

					case State.ExpectEscapedField:
						if(c == Quote)
						{
							// Peek keeps the next character unread unless it is a second quote, so
							// "b""c" yields b"c.
							if(reader.Peek() == Quote)
							{
								reader.Read();
								value.Append(Quote);
							}
							else
							{
								state = State.ExpectDubleQuoteOrDelimiter;
								fields.Add(value.ToString());
								value.Clear();
							}
						}
						else
						{
							value.Append((char)c);
						}
						break;

					case State.ExpectDubleQuoteOrDelimiter:
						// Characters after a closing quote, other than a delimiter or end-of-line
						// marker, are dropped.
						if(IsEolMarker(c))
						{
							yield return fields.ToArray();
							fields.Clear();
							state = State.ExpectBeginField;
						}
						else if(c == Delimiter)
						{
							state = State.ExpectBeginField;
						}
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			// At end of input, a pending value or a trailing delimiter still adds a field, e.g.
			// "a," yields ["a",""].
			if(value.Length != 0 || (state == State.ExpectBeginField && fields.Count > 0))
			{
				fields.Add(value.ToString());
				value.Clear();
			}

			if(fields.Count > 0)
				yield return fields.ToArray();
		}
	}
}
