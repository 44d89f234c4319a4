namespace Morph.DataDrivers.Text.DelimitedTextParser;

/// <summary>
/// Where DelimitedTextParserBase stands while it reads one line: before the first value, after a
/// separator, inside plain data, inside a run of spaces within data, inside a quoted value, or at
/// the end of the line or of the input.
/// </summary>
internal enum ParserState
{
	NotStarted,
	ValueStarting,
	Data,
	WhiteSpaceSekvenceInData,
	ValueInQuotes,
	EOL,
	EOF
}
