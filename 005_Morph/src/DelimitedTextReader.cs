/*
 * Pairs a TextSpanReader with a BufferedDelimitedTextParser through the DelimitedLineReader base.
 * Static factories open a file or an in-memory string, ReadLines extracts the fields of one line,
 * and ParseChunk pushes the current buffer into the parser.
 */
using Morph.DataDrivers.Text;
using Morph.DataServices.Aux.Text.DelimitedTextParsing;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;


internal sealed class DelimitedTextReader: DelimitedLineReader {
	

	public DelimitedTextReader(
		TextSpanReader reader,
		BufferedDelimitedTextParser parser): base(reader, parser) {
	}
	public static DelimitedTextReader OpenFile(
		string path,
		Encoding encoding,
		BufferedDelimitedTextParser parser) {
		return new DelimitedTextReader(
			TextSpanReader.CreateFromFile(
				path, 
				encoding), 
			parser); 
	}
	public static DelimitedTextReader OpenString(
		string text,
		Encoding encoding,
		BufferedDelimitedTextParser parser) {
		return new DelimitedTextReader(
			TextSpanReader.CreateFromString(text), 
			parser); 
	}
	

	public List<string> ReadLines(
		CancellationToken cancellationToken,
		int linesToSkip,
		int limit) {
		List<string> values = new List<string>(32); 
		TryReadLines(cancellationToken, linesToSkip, limit); 
		// After the skip step, only this single next line is split into fields; when no line
		// remains, the returned list is empty.
		string? line = ReadLine(cancellationToken, limit); 
		if (line != null) {
			ReadOnlySpan<char> span = line.AsSpan();
			lineParser.ParseBufferAsSingleLineToList(ref span, values, int.MaxValue); 
		}
		return values;
	}
	

	public int ParseChunk() {
		var data = GetBufferedSpan(); 
		int size = data.Length; 
		lineParser.ParseBuffer(data);
		bufferPos += size;
		// The end check runs after bufferPos has advanced past the parsed span, and the flush lets
		// the parser finish its last pending line.
		if (IsAtEnd())
		{
			lineParser.FlushLine(
				true, 
				false); 
		}
		return size;
	}
}
