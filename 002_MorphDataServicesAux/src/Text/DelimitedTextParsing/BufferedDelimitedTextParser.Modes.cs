namespace Morph.DataServices.Aux.Text.DelimitedTextParsing;

public partial class BufferedDelimitedTextParser
{
    // Mode marks: empty structs passed as type arguments, so that each combination of separator
    // kind, line mode and quote handling gets its own compiled loop and the typeof tests fold away.

    /// <summary>The separator is one char.</summary>
    protected struct SingleCharSeparatorTag { }

    /// <summary>The separator has several chars.</summary>
    protected struct MultiCharSeparatorTag { }

    /// <summary>No separator: every line is one value.</summary>
    protected struct NoCharSeparatorTag { }

    /// <summary>The chars are a stream of lines; line breaks end lines.</summary>
    protected struct MultiLineModeTag { }

    /// <summary>The chars are one line; line breaks are value text.</summary>
    protected struct SingleLineModeTag { }

    /// <summary>Quotes delimit values.</summary>
    protected struct ParseQuotesTag { }

    /// <summary>Quotes are plain value text.</summary>
    protected struct IgnoreQuotesTag { }
}
