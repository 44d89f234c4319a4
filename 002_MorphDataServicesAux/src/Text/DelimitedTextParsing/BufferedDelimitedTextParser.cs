/*
 * Splits delimited text into per-line lists of value ranges, either as a stream of chunks or one
 * line at a time. The characters of every value are copied into one shared line buffer, and a
 * growable array records each value's start, its length and whether it was quoted. When a line
 * ends, the buffer and the ranges go to the consumer and both are reset. ParseBuffer and
 * ParseBufferAsSingleLine pick a generic instantiation of ParseBufferInternal for the quote mode,
 * separator kind and line mode, and its main loop hands any field that crosses a chunk end to
 * ConsumeNonStandardValue. TryFindDelimitedLineEnd only locates line ends, honouring quotes, and
 * collects no values.
 */
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics;

namespace Morph.DataServices.Aux.Text.DelimitedTextParsing;

public partial class BufferedDelimitedTextParser
{
    /// <summary>
    /// Parser state between characters and across chunks. NewLine is zero and means no field has
    /// started, so code often assigns a whole combination of flags instead of toggling single bits.
    /// </summary>
    [Flags]
    protected enum StateFlags : uint
    {
        NewLine = 0,
        LineInProgress = 1u << 0,
        FieldInProgress = 1u << 1,
        /// <summary>
        /// Set inside a quoted field once its opening quote is read, and cleared when a closing
        /// quote is confirmed.
        /// </summary>
        EscapedField = 1u << 2,
        /// <summary>
        /// The chunk ended on a quote inside a quoted field, so the first character of the next
        /// chunk must decide between a doubled quote and a closing one.
        /// </summary>
        LastPartialFieldReadEndedOnQuote = 1u << 3,

        LastReadEndedOnPotentialSeparator = 1u << 5,
        /// <summary>
        /// A closing quote was followed by ordinary characters, so the rest of the field is read as
        /// unquoted text and appended to the same value.
        /// </summary>
        LeftoverCharactersInQuotedField = 1u << 6,
        /// <summary>
        /// A closing quote was followed by a space, separator or line break. This flag keeps the
        /// value marked as quoted after EscapedField is cleared, until a non-space character
        /// arrives.
        /// </summary>
        QuoteFollowedBySpecialCharOrSpace = 1u << 7,

        /// <summary>
        /// Used only by the line finder: the current field already holds a non-space character, so
        /// a later quote is plain content and opens no quoted field.
        /// </summary>
        LineReader_NonSpaceCharactersInField = 1 << 10,

        /// <summary>
        /// If either bit is set, a finished value counts as quoted.
        /// </summary>
        EscapedField_Mask = EscapedField | QuoteFollowedBySpecialCharOrSpace
    }

    protected struct CurrentSpan
    {
        public int Start;
        public int Length;
    }

    /// <summary>
    /// Growable list of the finished value ranges for the current line. Clear only resets the
    /// count, so the same array is reused from line to line.
    /// </summary>
    protected struct ValueSpansArray
    {
        private ParsedValueSpan[] _valueSpans;
        private int _top;

        public int Lenght => _top;

        public ParsedValueSpan[] Buffer => _valueSpans;

        public bool HasSingleEmptyValue
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _top == 1 && _valueSpans[0].Length == 0;
        }

        public ValueSpansArray(int initialCapacity = 128)
        {
            _top = 0;
            _valueSpans = new ParsedValueSpan[initialCapacity];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ReadOnlySpan<ParsedValueSpan> RangesArrayAsSpan()
        {
            return new ReadOnlySpan<ParsedValueSpan>(_valueSpans, 0, _top);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Clear()
        {
            _top = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(CurrentSpan span, bool quoted)
        {
            if (_top >= _valueSpans.Length)
                Grow();
            _valueSpans[_top] = new ParsedValueSpan(span.Start, span.Length, quoted);
            _top++;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Grow()
        {
            // The new capacity is 1.7 times the old one plus one, so 128 becomes 218, and only the
            // used entries are copied across.
            var n = new ParsedValueSpan[(int)(_valueSpans.Length * 1.7f) + 1];
            Array.Copy(_valueSpans, n, _top);
            _valueSpans = n;
        }
    }

    /// <summary>
    /// Holds the characters of every value on the current line back to back. LastChar is both the
    /// number of characters in use and the next write position.
    /// </summary>
    protected struct LineStagingBuffer
    {
        public char[] Buffer;
        public int LastChar;

        public int FreeSpace => Buffer.Length - LastChar;
        public int LineLenghtLimit;

        private const float GrowFactor = 1.4f;

        public LineStagingBuffer(int initCapacity, int lineLenghtLimit)
        {
            Buffer = new char[initCapacity];
            LastChar = 0;
            LineLenghtLimit = lineLenghtLimit;
        }

        /// <summary>
        /// Returns true when length more characters fit, growing the array if needed, and false
        /// when the line limit forbids that growth.
        /// </summary>
        public bool EnsureFreeSpace(int length)
        {
            return FreeSpace >= length || _Grow(length);
        }

        private bool _Grow(int minSize)
        {
            var maxCapacity = LineLenghtLimit;
            // The buffer grows by 1.4 times its size plus the shortfall. With 2048 slots, 2000
            // used and 100 requested, the shortfall is 52 and the new size is 1.4 × 2100 = 2940.
            var toAppend = Math.Max(minSize - FreeSpace, 1);
            var newSize = (int)(GrowFactor * (Buffer.Length + toAppend));

            // If that size passes the limit, the buffer grows to exactly the used plus the
            // requested characters, provided that stays below the limit. Otherwise the call fails
            // and the buffer is left as it was.
            if (newSize > maxCapacity)
            {
                // Use standard Max formula but restricted to maxCapacity
                if (Buffer.Length + toAppend < maxCapacity) // room for append
                {
                    newSize = Buffer.Length + toAppend;
                }
                else // no room for append: give up
                {
                    return false;
                }
            }

            var copy = new char[newSize];
            Array.Copy(
                Buffer,
                copy,
                Buffer.Length
            );
            Buffer = copy;
            return true;
        }
    }


    /// <summary>
    /// Characters of the current line; every span in _spansOfValues indexes into this buffer.
    /// </summary>
    protected LineStagingBuffer _lineBuffer;

    protected ValueSpansArray _spansOfValues = new(128);

    /// <summary>
    /// The value being built. Start is where it began in _lineBuffer, and Length counts its
    /// characters so far, which may include spaces that are trimmed later.
    /// </summary>
    protected CurrentSpan _currentSpan;

    private IDelimitedTextValueConsumer _consumer;
    private char[] _separator;
    private char _firstSeparatorChar;
    private int _separatorLen;
    private bool _ignoreQuotes;
    /// <summary>
    /// Spaces at the current end of the value. They are subtracted from its length when it closes,
    /// but they stay in the buffer.
    /// </summary>
    private int _numTrailingSpaces;

    protected StateFlags _flags;

    /// <summary>
    /// How many leading characters of a multi-character separator had matched when a chunk ran out;
    /// the next chunk continues matching from that count.
    /// </summary>
    private int _numMatchedSeparatorChars;
    /// <summary>
    /// The previous chunk ended with CR, so an LF at the start of the next chunk belongs to the
    /// same line break and is skipped.
    /// </summary>
    private bool _lastReadEndedOnCr;

    private bool HasMulticharSeparator => _separatorLen > 1;

    public BufferedDelimitedTextParser(
        IDelimitedTextValueConsumer consumer,
        char[] separator,
        bool ignoreQuotes = false,
        int maxLineLenght = -1
    )
    {
        if (separator == null)
            throw new ArgumentNullException(nameof(separator));
        // In multi-line mode a line break always ends a line, so it cannot also be part of a
        // separator.
        if (Array.IndexOf(separator, '\r') >= 0 || Array.IndexOf(separator, '\n') >= 0)
            throw new Exception(
                "Line breaks are not allowed in a custom separator."
            );
        _separator = separator;
        // The buffer starts at 2048 characters; with no positive limit given, it may grow to
        // Int32.MaxValue / 2.
        _lineBuffer = new LineStagingBuffer(2048, maxLineLenght > 0 ? maxLineLenght : Int32.MaxValue / 2);
        // An empty separator selects the no-separator paths. Char.MaxValue only fills this field
        // and is never compared on those paths.
        _firstSeparatorChar = _separator.Length != 0 ? _separator[0] : Char.MaxValue;
        _separatorLen = _separator.Length;
        _ignoreQuotes = ignoreQuotes;
        _consumer = consumer;
    }

    /// <summary>
    /// With no consumer nothing is reported, so values are only available through
    /// ParseBufferAsSingleLineToList.
    /// </summary>
    public BufferedDelimitedTextParser(
        char[] separator,
        bool ignoreQuotes = false,
        int maxLineLenght = -1
    ) : this(null, separator, ignoreQuotes, maxLineLenght)
    {
    }

    /// <summary>
    /// Copies the raw bytes with no check of its own. The room comes from ParseBufferInternal,
    /// which reserves space for the whole chunk before it writes anything.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void WritePartOfValueToBuffer(ReadOnlySpan<char> chars, int len)
    {
        if (len == 0)
            return;

        Unsafe.CopyBlockUnaligned(
            ref Unsafe.As<char, byte>(ref MemoryMarshal.GetReference(_lineBuffer.Buffer.AsSpan(_lineBuffer.LastChar))),
            ref Unsafe.As<char, byte>(ref MemoryMarshal.GetReference(chars)),
            (uint)(len * sizeof(char))
        );
        _currentSpan.Length += len;
        _lineBuffer.LastChar += len;
    }

    /// <summary>
    /// Closes the current value with its last piece: it copies the piece, adds the piece's length
    /// minus the counted trailing spaces, records the range with its quoted state, and starts the
    /// next value right after the copied characters.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private unsafe void InsertValue(ReadOnlySpan<char> valueChars)
    {
        int count = valueChars.Length;
        // Pieces longer than 8 characters are block-copied; shorter ones are copied one character
        // at a time.
        if (count > 8)
        {
            fixed (char* s = &valueChars.GetPinnableReference())
            fixed (char* buf = &_lineBuffer.Buffer[_lineBuffer.LastChar])
                Unsafe.CopyBlockUnaligned(buf, s, (uint)(count * sizeof(char)));
        }
        else
        {
            for (var i = 0; i < count; i++)
                _lineBuffer.Buffer[_lineBuffer.LastChar + i] = valueChars[i];
        }

        // For a last piece "ab  " with two counted spaces, 4 characters are copied but the length
        // grows by only 2. The counter can run across chunks, so it may also remove spaces that an
        // earlier piece already wrote.
        _currentSpan.Length += count - _numTrailingSpaces;
        _lineBuffer.LastChar += count;
        // Passing the limit is reported to the consumer, but the value is still recorded.
        if (_lineBuffer.LastChar > _lineBuffer.LineLenghtLimit)
        {
            _consumer?.NotifyOutOfBounds(_lineBuffer.LineLenghtLimit);
        }
        _spansOfValues.Add(
            _currentSpan,
            (_flags & StateFlags.EscapedField_Mask) != 0
        );
        _currentSpan.Start = _lineBuffer.LastChar;
        _currentSpan.Length = 0;
        _numTrailingSpaces = 0;
    }

    /// <summary>
    /// Settles a quote that ended the previous chunk by looking at the first character of this one;
    /// the main loop only calls this with a non-empty span.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleLastBufferReadEndedOnQuote(ref ReadOnlySpan<char> chars)
    {
        _flags &= ~StateFlags.LastPartialFieldReadEndedOnQuote;

        char cur = chars[0];

        // A space, the first separator character or a line break means the quote closed the field.
        // That character is left for the unquoted scan, which ends the value or counts the space.
        if (cur == ' ' || cur == _firstSeparatorChar || cur == '\r' || cur == '\n')
        {
            _flags &= ~StateFlags.EscapedField;
            _flags |= StateFlags.QuoteFollowedBySpecialCharOrSpace;
        }
        else
        {
            // A second quote makes a doubled quote: one quote is kept as content and the field
            // stays quoted.
            if (cur == '"')
            {
                chars = chars.Slice(1);
                _lineBuffer.Buffer[_lineBuffer.LastChar] = cur;
                ++_lineBuffer.LastChar;
                ++_currentSpan.Length;
            }
            else
            {
                // Any other character means text follows the closing quote. Nothing is consumed
                // here, and the rest joins the value as unquoted text.
                _flags =
                    StateFlags.LineInProgress |
                    StateFlags.FieldInProgress |
                    StateFlags.LeftoverCharactersInQuotedField;
            }
        }
    }

    /// <summary>
    /// Looks for the next quote in a quoted field and uses the character after it to decide: a
    /// doubled quote, the end of the field, or the start of leftover text. It handles one quote per
    /// call, and ConsumeNonStandardValue calls it again while EscapedField stays set.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void FindAndHandleQuotedRange<TSeparatorBehaviour, TModeMark>(ref ReadOnlySpan<char> chars)
        where TSeparatorBehaviour : struct
        where TModeMark : struct
    {
        // Each typeof test compares type arguments, so it is fixed for a given instantiation and
        // only one set of branches applies.
        var
            hasSimpleSeparator = typeof(TSeparatorBehaviour) == typeof(SingleCharSeparatorTag);
        var
            hasNoSeparator = typeof(TSeparatorBehaviour) == typeof(NoCharSeparatorTag);
        var
            hasMultiSeparator = typeof(TSeparatorBehaviour) == typeof(MultiCharSeparatorTag);
        var
            isMultiLineMode = typeof(TModeMark) == typeof(MultiLineModeTag);

        var
            separator = _firstSeparatorChar;

        int r = ParsingUtils.IndexOfQuote(
            ref MemoryMarshal.GetReference(chars),
            chars.Length);

        // No quote at all: the whole chunk is field content and the field stays open.
        if (r < 0)
        {
            WritePartOfValueToBuffer(chars, chars.Length);
            chars = default;
        }
        else
        {
            // A quote that is the last character cannot be judged yet. It is left out, and
            // LastPartialFieldReadEndedOnQuote passes the decision to the next chunk.
            if (r == chars.Length - 1)
            {
                WritePartOfValueToBuffer(chars, r);
                chars = default;
                _flags |= StateFlags.LastPartialFieldReadEndedOnQuote;
            }
            else
            {
                var nextChar = chars[r + 1];

                // A doubled quote keeps the content up to and including the first quote and skips
                // both, so "a""b" yields a"b.
                if (nextChar == '"')
                {
                    WritePartOfValueToBuffer(chars, r + 1);
                    chars = chars.Slice(r + 2);
                }
                else
                {
                    if (!hasNoSeparator &&
                        nextChar == separator
                       )
                    {
                        // The quote and the separator's first character are skipped and the rest
                        // of the separator is matched; on a full match, that call closes the
                        // value.
                        if (hasMultiSeparator)
                        {
                            WritePartOfValueToBuffer(chars, r);
                            chars = chars.Slice(r + 2);
                            if (!HandleMulticharSeparator(
                                    ref chars,
                                    1,
                                    0
                                ))
                            {
                                // If the separator does not match, the field carries on as
                                // unquoted leftover text. If the partial match ran to the end of
                                // the chunk, QuoteFollowedBySpecialCharOrSpace keeps the value
                                // marked as quoted while the next chunk completes the separator.
                                _flags =
                                    StateFlags.LineInProgress |
                                    StateFlags.FieldInProgress |
                                    StateFlags.LeftoverCharactersInQuotedField;

                                if (chars.Length == 0)
                                {
                                    _flags |= StateFlags.QuoteFollowedBySpecialCharOrSpace;
                                }
                                return;
                            }
                        }
                        else
                        {
                            InsertValue(chars.Slice(0, r));
                            chars = chars.Slice(r + 2);
                        }

                        _flags = StateFlags.LineInProgress;
                    }
                    else
                    {
                        // In multi-line mode, a line break after the closing quote ends both the
                        // value and the line, and a CRLF pair inside this chunk is skipped as a
                        // single break.
                        if (isMultiLineMode &&
                            (nextChar == '\r' || nextChar == '\n')
                           )
                        {
                            InsertValue(chars.Slice(0, r));
                            _flags = StateFlags.NewLine;

                            if (nextChar == '\r' &&
                                r + 2 < chars.Length &&
                                chars[r + 2] == '\n')
                            {
                                chars = chars.Slice(r + 3);
                            }
                            else
                            {
                                chars = chars.Slice(r + 2);
                            }

                            ReportEndLine();
                        }
                        else
                        {
                            // A space after the closing quote: only the quote is consumed and the
                            // field stays open, so the unquoted scan counts the spaces as
                            // trailing. For example, "ab"  followed by a separator gives the
                            // quoted value ab.
                            if (nextChar == ' ')
                            {
                                _flags &= ~StateFlags.EscapedField;
                                _flags |= StateFlags.QuoteFollowedBySpecialCharOrSpace;
                                WritePartOfValueToBuffer(chars, r);
                                chars = chars.Slice(r + 1);
                            }
                            else
                            {
                                // Other text after the closing quote is appended unquoted, so
                                // "ab"cd followed by a separator gives the value abcd.
                                WritePartOfValueToBuffer(chars, r);
                                chars = chars.Slice(r + 1);
                                _flags =
                                    StateFlags.LineInProgress |
                                    StateFlags.FieldInProgress |
                                    StateFlags.LeftoverCharactersInQuotedField;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Continues a field that started earlier, in this chunk or a previous one. A quoted field or a
    /// pending quote goes to its handler; anything else is scanned as unquoted text up to the next
    /// separator or, in multi-line mode, the next line break.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ConsumeNonStandardValue<TSeparatorBehaviour, TModeMark>(ref ReadOnlySpan<char> chars)
        where TSeparatorBehaviour : struct
        where TModeMark : struct
    {
        var
            hasSimpleSeparator = typeof(TSeparatorBehaviour) == typeof(SingleCharSeparatorTag);
        var
            hasNoSeparator = typeof(TSeparatorBehaviour) == typeof(NoCharSeparatorTag);
        var
            hasMultiSeparator = typeof(TSeparatorBehaviour) == typeof(MultiCharSeparatorTag);
        var
            isMultiLineMode = typeof(TModeMark) == typeof(MultiLineModeTag);

        var
            separator = _firstSeparatorChar;

        // Inside a quoted field, with no quote left pending from the last chunk.
        if ((_flags & (StateFlags.EscapedField | StateFlags.LastPartialFieldReadEndedOnQuote)) ==
            StateFlags.EscapedField
           )
        {
            FindAndHandleQuotedRange<TSeparatorBehaviour, TModeMark>(ref chars);
            return;
        }

        if ((_flags & StateFlags.LastPartialFieldReadEndedOnQuote) != 0)
        {
            HandleLastBufferReadEndedOnQuote(ref chars);
            return;
        }

        // goto InnerLoop restarts the scan at index 0 of the shortened span when a separator
        // candidate turns out not to match.
        InnerLoop:
        for (var i = 0; i < chars.Length; i++)
        {
            char c = chars[i];

            if (!hasNoSeparator && c == separator)
            {
                if (hasMultiSeparator)
                {
                    // Characters before i are written, and matching continues after the
                    // separator's first character. On a mismatch the matched prefix becomes
                    // content; when the chunk ends mid-match, the span is empty and the loop ends.
                    if (!HandleMulticharSeparator(ref chars, 1, i + 1))
                        goto InnerLoop;
                }
                else
                {
                    InsertValue(chars.Slice(0, i));
                    chars = chars.Slice(i + 1);
                    _flags = StateFlags.LineInProgress;
                }

                return;
            }

            if (isMultiLineMode)
            {
                if (c == '\r' || c == '\n')
                {
                    InsertValue(chars.Slice(0, i));
                    ReportEndLine();

                    if (c == '\r' && i + 1 < chars.Length && chars[i + 1] == '\n')
                    {
                        chars = chars.Slice(i + 2);
                    }
                    else
                    {
                        chars = chars.Slice(i + 1);
                    }

                    return;
                }
            }

            // A non-space character ends any run of trailing spaces and clears the quoted mark
            // left by a quote followed by a space. For example, "ab" x becomes the unquoted value
            // ab x.
            if (c != ' ')
            {
                _flags &= ~StateFlags.QuoteFollowedBySpecialCharOrSpace;
                _numTrailingSpaces = 0;
            }
            // Without a separator a plain value keeps its spaces, as the main loop keeps them; only
            // spaces after a closing quote (whose field carries LineInProgress) are trailing.
            else if (!hasNoSeparator || (_flags & StateFlags.LineInProgress) != 0)
            {
                _numTrailingSpaces++;
            }
        }

        // Nothing found; add all that remains.
        WritePartOfValueToBuffer(chars, chars.Length);
        chars = default;
    }

    /// <summary>
    /// Hands the finished line to the consumer and resets all per-line state. A line with one empty
    /// value, such as a blank line, is passed with length 0 and no ranges. The buffer is passed by
    /// ref, so the consumer may replace the array.
    /// </summary>
    private void ReportEndLine()
    {
        if (_spansOfValues.HasSingleEmptyValue)
        {
            _consumer?.ConsumeLine(ref _lineBuffer.Buffer, 0, default);
        }
        else
        {
            _consumer?.ConsumeLine(
                ref _lineBuffer.Buffer,
                _lineBuffer.LastChar,
                _spansOfValues.RangesArrayAsSpan()
            );
        }

        _spansOfValues.Clear();
        _lineBuffer.LastChar = 0;
        _currentSpan = new CurrentSpan();
        _numTrailingSpaces = 0;
        _flags = StateFlags.NewLine;
    }

    /// <summary>
    /// Ends the current line when no line break is coming, for example at the end of input.
    /// </summary>
    public void FlushLine(bool addCurrentSpan, bool reportEmptyLineIfNoValues = false)
    {
        // Separator characters matched at the very end count as content, since the separator never
        // completed.
        if (HasMulticharSeparator && _numMatchedSeparatorChars > 0)
        {
            ReadOnlySpan<char> torn = new ReadOnlySpan<char>(_separator, 0, _numMatchedSeparatorChars);
            WritePartOfValueToBuffer(torn, _numMatchedSeparatorChars);
            _numMatchedSeparatorChars = 0;
            _numTrailingSpaces = 0;
        }

        // addCurrentSpan closes the open value, minus its counted trailing spaces. For an input of
        // a followed by a separator, this adds the empty value after the separator, giving two
        // values.
        if (_currentSpan.Length > 0 || _spansOfValues.Lenght > 0)
        {
            if (addCurrentSpan)
            {
                _currentSpan.Length -= _numTrailingSpaces;
                _spansOfValues.Add(
                    _currentSpan,
                    (_flags & StateFlags.EscapedField_Mask) != 0
                );
            }

            ReportEndLine();
            return;
        }

        // With nothing collected, no line is reported unless one is requested. In that case one
        // empty value is added, and ReportEndLine passes it on as a line with no values.
        if (reportEmptyLineIfNoValues)
        {
            _spansOfValues.Add(new CurrentSpan(), false);
            ReportEndLine();
        }
    }

    /// <summary>
    /// Resumes a separator match left open by the previous chunk. Once the match is settled either
    /// way, the pending flags are cleared; a match that runs out again keeps them.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleTornSeparator(ref ReadOnlySpan<char> characters, bool doNotWriteValues = false)
    {
        HandleMulticharSeparator(ref characters, _numMatchedSeparatorChars, 0, doNotWriteValues);

        if (_numMatchedSeparatorChars == 0)
        {
            _flags &= ~(StateFlags.LastReadEndedOnPotentialSeparator | StateFlags.QuoteFollowedBySpecialCharOrSpace);
        }
    }

    /// <summary>
    /// Matches a multi-character separator whose first numMatched characters were already seen. A
    /// positive matchStartingFromIndex means the separator's first character is at that index minus
    /// one: the characters before it are written and matching starts after it. Returns true only on
    /// a full match, after closing the value. When a chunk ends mid-match, everything is consumed
    /// and the count is kept for the next chunk. doNotWriteValues turns off all writes, for the
    /// line finder.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool HandleMulticharSeparator(
        ref ReadOnlySpan<char> characters,
        int numMatched,
        int matchStartingFromIndex,
        bool doNotWriteValues = false
    )
    {
        bool doesNotContinueMatch = false;
        _numMatchedSeparatorChars = numMatched;
        int numConsumed = 0;
        if (matchStartingFromIndex > 0)
        {
            if (!doNotWriteValues)
            {
                WritePartOfValueToBuffer(characters, matchStartingFromIndex - 1);
            }

            characters = characters.Slice(matchStartingFromIndex);
        }

        for (; numConsumed < characters.Length && _numMatchedSeparatorChars < _separatorLen; numConsumed++)
        {
            if (characters[numConsumed] != _separator[_numMatchedSeparatorChars])
            {
                doesNotContinueMatch = true;
                break;
            }

            _numMatchedSeparatorChars++;
        }

        // With the separator "::" and the input a:b, a is written first; then b differs from the
        // second colon, so : is written as content and the span is left starting at b.
        if (doesNotContinueMatch)
        {
            ReadOnlySpan<char> torn = new ReadOnlySpan<char>(_separator, 0, _numMatchedSeparatorChars);
            if (!doNotWriteValues)
            {
                WritePartOfValueToBuffer(torn, _numMatchedSeparatorChars);
            }

            characters = characters.Slice(numConsumed);
            _numMatchedSeparatorChars = 0;
            _numTrailingSpaces = 0;
        }
        else
        {
            if (_numMatchedSeparatorChars == _separatorLen)
            {
                if (!doNotWriteValues)
                {
                    // An empty piece closes the value, whose characters were already written.
                    InsertValue(default);
                }

                _flags = StateFlags.LineInProgress;
                characters = characters.Slice(numConsumed);
                _numMatchedSeparatorChars = 0;
                return true;
            }

            _flags |= StateFlags.LastReadEndedOnPotentialSeparator;
            characters = default;
        }

        return false;
    }

    /// <summary>
    /// Parses one chunk, continuing any field, separator or line break left open by the previous
    /// chunk. In single-line mode it starts at most valuesLeftToProcess fields, and the unparsed
    /// rest stays in characters.
    /// </summary>
    private void ParseBufferInternal<TQuoteHandlingMode, TSeparatorMode, TParsingMode>(
        ref ReadOnlySpan<char> characters,
        int valuesLeftToProcess = int.MaxValue
    )
        where TQuoteHandlingMode : struct
        where TSeparatorMode : struct
        where TParsingMode : struct
    {
        if (characters.IsEmpty)
            return;

        // The whole chunk must fit in the line buffer before any writes. If the line limit
        // prevents that, the consumer is told and the chunk is ignored.
        if (!_lineBuffer.EnsureFreeSpace(characters.Length))
        {
            _consumer?.NotifyOutOfBounds(_lineBuffer.LastChar);
            return;
        }

        bool endsWithCr = characters[^1] == '\r';

        var
            hasSimpleSeparator = typeof(TSeparatorMode) == typeof(SingleCharSeparatorTag);
        var
            hasNoSeparator = typeof(TSeparatorMode) == typeof(NoCharSeparatorTag);
        var
            hasMultiSeparator = typeof(TSeparatorMode) == typeof(MultiCharSeparatorTag);

        var
            isMultiLineMode = typeof(TParsingMode) == typeof(MultiLineModeTag);
        var
            isSingleLineMode = typeof(TParsingMode) == typeof(SingleLineModeTag);

        var
            ignoreQuotes = typeof(TQuoteHandlingMode) == typeof(IgnoreQuotesTag);

        var
            separator = _firstSeparatorChar;

        // When the separator is a single space, leading spaces are separators and are not skipped.
        var
            shouldIgnoreIndividualSpaceBefore = !hasMultiSeparator && separator == ' ';

        // Handle multi-char separator torn between reads
        if (typeof(TSeparatorMode) == typeof(MultiCharSeparatorTag) && _numMatchedSeparatorChars > 0)
        {
            HandleTornSeparator(ref characters);
        }

        // Handle CRLF read on two lines
        if (isMultiLineMode && _lastReadEndedOnCr && characters[0] == '\n')
        {
            characters = characters.Slice(1);
            _lastReadEndedOnCr = false;
        }

        MainLoop:
        while (!characters.IsEmpty)
        {
            // A field left open, by an earlier chunk or by a separator candidate that failed, is
            // continued instead of restarted.
            if ((_flags & StateFlags.FieldInProgress) != 0)
            {
                ConsumeNonStandardValue<TSeparatorMode, TParsingMode>(
                    ref characters
                );
            }
            else
            {
                if (isSingleLineMode)
                {
                    // valuesLeftToProcess counts the fields started; at zero the loop stops before
                    // the next field and leaves the rest in characters.
                    if (valuesLeftToProcess == 0)
                    {
                        break;
                    }

                    valuesLeftToProcess--;
                }

                // Spaces before a field are dropped; if they fill the rest of the chunk, the loop
                // simply ends.
                int numWS = 0;
                if (!hasNoSeparator && !shouldIgnoreIndividualSpaceBefore)
                {
                    for (; numWS < characters.Length; numWS++)
                    {
                        if (characters[numWS] != ' ')
                            break;
                    }

                    if (numWS > 0)
                    {
                        characters = characters.Slice(numWS);
                        if (characters.Length == 0)
                            continue;
                    }
                }

                for (int i = 0; i < characters.Length; i++)
                {
                    char c = characters[i];

                    if (!hasNoSeparator && c == separator)
                    {
                        // A candidate that does not match leaves its characters written and the
                        // field open; a candidate split at the chunk end leaves the field open as
                        // well.
                        if (hasMultiSeparator)
                        {
                            //handle separator
                            if (HandleMulticharSeparator(ref characters, 1, i + 1))
                            {
                                _flags = StateFlags.LineInProgress;
                                goto MainLoop;
                            }

                            _flags = StateFlags.FieldInProgress;
                            goto MainLoop;
                        }

                        InsertValue(characters.Slice(0, i));
                        _flags = StateFlags.LineInProgress;
                        characters = characters.Slice(i + 1);
                        goto MainLoop;
                    }

                    // A line break ends the value and the line. A CRLF pair inside the chunk
                    // counts as one break, and a CR at the end of the chunk is recorded after the
                    // loop.
                    if (isMultiLineMode)
                    {
                        if (c == '\r' || c == '\n')
                        {
                            InsertValue(characters.Slice(0, i));

                            ReportEndLine();

                            if (c == '\r' &&
                                i + 1 < characters.Length &&
                                characters[i + 1] == '\n')
                            {
                                i++;
                            }

                            characters = characters.Slice(i + 1);
                            goto MainLoop;
                        }
                    }

                    if (!ignoreQuotes)
                    {
                        // A quote opens a quoted field only when it is the first character after
                        // the skipped spaces; any later quote is plain content.
                        if (i == 0 && c == '"')
                        {
                            _flags =
                                StateFlags.LineInProgress |
                                StateFlags.FieldInProgress |
                                StateFlags.EscapedField;

                            characters = characters.Slice(i + 1);
                            FindAndHandleQuotedRange<TSeparatorMode, TParsingMode>(ref characters);

                            goto MainLoop;
                        }
                    }

                    // In no-separator mode spaces are not counted, so a value keeps its trailing
                    // spaces.
                    if (!hasNoSeparator)
                    {
                        _numTrailingSpaces = c == ' ' ? _numTrailingSpaces + 1 : 0;
                    }

                    _flags = StateFlags.LineInProgress;
                }

                // No end was found in this chunk. Multi-line mode writes everything and keeps the
                // space count for when the value closes; single-line mode, which has no next
                // chunk, trims the spaces now.
                if (isMultiLineMode)
                {
                    WritePartOfValueToBuffer(characters, characters.Length);
                }
                else
                {
                    if (characters.Length > _numTrailingSpaces)
                    {
                        WritePartOfValueToBuffer(characters, characters.Length - _numTrailingSpaces);
                    }
                    _numTrailingSpaces = 0;
                }

                _flags = StateFlags.FieldInProgress;
                characters = default;
            }
        }

        // Only a CR outside a quoted field is a line break, so only such a CR sets the marker.
        if (isMultiLineMode)
            _lastReadEndedOnCr = endsWithCr && (_flags & StateFlags.EscapedField) == 0;
        else if (hasMultiSeparator && _numMatchedSeparatorChars > 0)
        {
            ReadOnlySpan<char> torn = new ReadOnlySpan<char>(_separator, 0, _numMatchedSeparatorChars);
            WritePartOfValueToBuffer(torn, _numMatchedSeparatorChars);
            _numMatchedSeparatorChars = 0;
            _numTrailingSpaces = 0;
        }
    }

    /// <summary>
    /// Streams one chunk in multi-line mode. Lines are reported as their breaks are found, and a
    /// last line with no break stays buffered until FlushLine is called.
    /// </summary>
    public void ParseBuffer(ReadOnlySpan<char> characters)
    {
        if (!_ignoreQuotes)
        {
            if (HasMulticharSeparator)
                ParseBufferInternal<ParseQuotesTag,
                        MultiCharSeparatorTag, MultiLineModeTag>(ref characters);
            else if (_separator.Length != 0)
                ParseBufferInternal<ParseQuotesTag,
                        SingleCharSeparatorTag, MultiLineModeTag>(ref characters);
            else
                ParseBufferInternal<ParseQuotesTag,
                        NoCharSeparatorTag, MultiLineModeTag>(ref characters);
        }
        else
        {
            if (HasMulticharSeparator)
                ParseBufferInternal<IgnoreQuotesTag,
                        MultiCharSeparatorTag, MultiLineModeTag>(ref characters);
            else if (_separator.Length != 0)
                ParseBufferInternal<IgnoreQuotesTag,
                        SingleCharSeparatorTag, MultiLineModeTag>(ref characters);
            else
                ParseBufferInternal<IgnoreQuotesTag,
                        NoCharSeparatorTag, MultiLineModeTag>(ref characters);
        }
    }

    /// <summary>
    /// Parses characters as one line, in which CR and LF are ordinary content. On return, the span
    /// holds whatever the value limit left unparsed.
    /// </summary>
    public void ParseBufferAsSingleLine(
        ref ReadOnlySpan<char> characters,
        int maxNumberOfValues = int.MaxValue,
        bool reportLineToConsumer = true,
        bool reportEmptyLineIfNoValues = false)
    {
        _flags = StateFlags.NewLine;
        if (!_ignoreQuotes)
        {
            if (HasMulticharSeparator)
                ParseBufferInternal<
                    ParseQuotesTag,
                    MultiCharSeparatorTag,
                    SingleLineModeTag
                >(ref characters, maxNumberOfValues);
            else if (_separator.Length != 0)
                ParseBufferInternal<
                    ParseQuotesTag,
                    SingleCharSeparatorTag,
                    SingleLineModeTag
                >(ref characters, maxNumberOfValues);
            else
                ParseBufferInternal<
                    ParseQuotesTag,
                    NoCharSeparatorTag,
                    SingleLineModeTag
                >(ref characters, maxNumberOfValues);
        }
        else
        {
            if (HasMulticharSeparator)
                ParseBufferInternal<
                    IgnoreQuotesTag,
                    MultiCharSeparatorTag,
                    SingleLineModeTag
                >(ref characters, maxNumberOfValues);
            else if (_separator.Length != 0)
                ParseBufferInternal<
                    IgnoreQuotesTag,
                    SingleCharSeparatorTag,
                    SingleLineModeTag
                >(ref characters, maxNumberOfValues);
            else
                ParseBufferInternal<
                    IgnoreQuotesTag,
                    NoCharSeparatorTag,
                    SingleLineModeTag
                >(ref characters, maxNumberOfValues);
        }

        if (reportLineToConsumer)
        {
            // The open value is added only when every character was used. If the value limit
            // stopped parsing, the empty value at the cut is left out.
            FlushLine(characters.IsEmpty, reportEmptyLineIfNoValues);
        }
    }

    /// <summary>
    /// Parses one line and appends each value to outList as a new string. ReportEndLine then resets
    /// the line, and also passes it to a consumer if there is one.
    /// </summary>
    public void ParseBufferAsSingleLineToList(
        ref ReadOnlySpan<char> characters,
        List<string> outList,
        int maxNumberOfValues = int.MaxValue)
    {
        ParseBufferAsSingleLine(ref characters, maxNumberOfValues, false);
        if (_currentSpan.Length > 0 || _spansOfValues.Lenght > 0)
        {
            if (characters.IsEmpty)
            {
                // The quoted mark here uses only EscapedField, unlike FlushLine's mask; it has no
                // effect on the strings produced.
                _currentSpan.Length -= _numTrailingSpaces;
                _spansOfValues.Add(
                    _currentSpan,
                    (_flags & StateFlags.EscapedField) == StateFlags.EscapedField
                );
            }
        }

        // An input of just "" leaves no value but a pending final quote, so it yields one empty
        // string.
        if (_spansOfValues.Lenght == 0 && (_flags & StateFlags.LastPartialFieldReadEndedOnQuote) > 0)
        {
            outList.Add("");
        }
        else
        {
            for (var i = 0; i < _spansOfValues.Lenght; i++)
            {
                var vss = _spansOfValues.Buffer[i];
                outList.Add(new string(_lineBuffer.Buffer, vss.Start, vss.Length));
            }
        }
        ReportEndLine();
    }

    /// <summary>
    /// Finds the end of the next line without collecting values, with quotes keeping line breaks
    /// inside a field. On success, the parser is ready for a new line.
    /// </summary>
    public ReadLineResult TryReadLineWithoutParsing(ref ReadOnlySpan<char> characters)
    {
        var result = TryFindDelimitedLineEnd(ref characters);
        if (result.Success)
        {
            _flags = StateFlags.NewLine;
        }
        return result;
    }

    /// <summary>
    /// Runs the same search but returns only whether a complete line was found and passed over.
    /// </summary>
    public bool SkipDelimitedLine(ref ReadOnlySpan<char> characters)
    {
        var result = TryFindDelimitedLineEnd(ref characters);
        if (result.Success)
        {
            _flags = StateFlags.NewLine;
        }
        return result.Success;
    }

    /// <summary>
    /// LineSegment is the line without its break. NumCharactersProcessed adds any skipped leading
    /// LF from a split CRLF to the line length, which includes the break.
    /// </summary>
    public ref struct ReadLineResult
    {
        public ReadOnlySpan<char> LineSegment;
        public int LineStartInSourceBuffer;
        public int LineLenghtWithLineBreak;
        public bool Success;

        public int NumCharactersProcessed => LineStartInSourceBuffer + LineLenghtWithLineBreak;

        public ReadLineResult(
            ReadOnlySpan<char> linePart,
            bool success,
            int start,
            int lenWithLineBreak)
        {
            LineSegment = linePart;
            Success = success;
            LineStartInSourceBuffer = start;
            LineLenghtWithLineBreak = lenWithLineBreak;
        }
    }

    /// <summary>
    /// Looks for a line break outside quotes, tracking just enough field state to know when quotes
    /// apply. A quote opens a field only before any non-space character of that field, and the next
    /// quote closes it, so a doubled quote closes the field and reopens it.
    /// </summary>
    private ReadLineResult TryFindDelimitedLineEnd(ref ReadOnlySpan<char> characters)
    {
        ReadLineResult result = new ReadLineResult(default, false, 0, 0);

        if (characters.IsEmpty)
        {
            return result;
        }

        int numCharsRead = 0;

        if (characters.Length > 0 && _lastReadEndedOnCr && characters[0] == '\n')
        {
            characters = characters.Slice(1);
            numCharsRead = 1;
        }

        _lastReadEndedOnCr = false;

        int idx = 0;

        // A separator split at the end of the previous chunk is matched on a copy, so the scan
        // resumes after the characters that match consumed.
        if (_separatorLen > 1 && _numMatchedSeparatorChars > 0)
        {
            var copyOfChars = characters;
            HandleTornSeparator(ref copyOfChars, true);

            idx = characters.Length - copyOfChars.Length;
        }

        for (; idx < characters.Length; idx++)
        {
            var escapedField = !_ignoreQuotes && (_flags & StateFlags.EscapedField) != 0;

            var c = characters[idx];

            if (escapedField)
            {
                if (c == '"')
                    _flags &= ~StateFlags.EscapedField;
            }
            else
            {
                // For a,b followed by CRLF, the break is found at index 3, the LF is taken as
                // well, and the length including the break is 5.
                if (c == '\r' || c == '\n')
                {
                    bool nextChIsnReturn = (c == '\r') && (idx + 1 < characters.Length) &&
                                           characters[idx + 1] == '\n';

                    var ret = characters.Slice(0, idx);

                    // A CRLF pair is taken as one break, while a lone CR that ends the chunk may
                    // pair with an LF at the start of the next one.
                    if (nextChIsnReturn)
                        idx++;
                    else if (idx + 1 == characters.Length && c == '\r')
                        _lastReadEndedOnCr = true;

                    characters = characters.Slice(idx + 1);
                    return new ReadLineResult(ret, true, numCharsRead, idx + 1);
                }

                // Spaces before a field's first non-space character are passed over without any
                // other check.
                var nonSpaceEncountered = (_flags & StateFlags.LineReader_NonSpaceCharactersInField) != 0;
                if (c != ' ' || nonSpaceEncountered)
                {
                    if (_separatorLen > 0 && c == _firstSeparatorChar)
                    {
                        // A full match skips the rest of the separator, because idx moves to its
                        // last character and the loop steps past it. A mismatch marks the field as
                        // holding content. A match cut off by the chunk end returns failure and
                        // keeps the matched count for the next call.
                        if (_separatorLen > 1)
                        {
                            var copyOfChars = characters;
                            bool matches = HandleMulticharSeparator(
                                ref copyOfChars,
                                1,
                                idx + 1,
                                true);
                            if (matches)
                            {
                                _flags = StateFlags.LineInProgress;
                                idx += _separatorLen - 1;
                            }
                            else if (!copyOfChars.IsEmpty)
                            {
                                _flags = StateFlags.FieldInProgress | StateFlags.LineReader_NonSpaceCharactersInField;
                            }
                            else
                            {
                                // We'll continue on the next read buffer
                                return result;
                            }
                        }
                        else
                        {
                            _flags = StateFlags.LineInProgress;
                        }
                    }
                    else if (!_ignoreQuotes && !nonSpaceEncountered && c == '"')
                    {
                        _flags =
                            StateFlags.LineInProgress |
                            StateFlags.FieldInProgress |
                            StateFlags.EscapedField;
                    }
                    else
                    {
                        _flags |= StateFlags.LineReader_NonSpaceCharactersInField;
                    }
                }
            }
        }

        // No line break was found, so the result stays unsuccessful and the field state in _flags
        // carries over to the next call.
        return result;
    }
}
