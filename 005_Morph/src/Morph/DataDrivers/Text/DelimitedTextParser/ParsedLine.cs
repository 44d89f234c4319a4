/*
 * Holds one record's field values, quoted flags and error text.
 */
using System.Collections.Generic;

namespace Morph.DataDrivers.Text.DelimitedTextParser;

public class ParsedLine
{
	public List<string> Values;

	public List<bool> IsQuotedFlags;

	public string ParsingError;
}
