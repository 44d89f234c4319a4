namespace Morph.CSContracts.Util;

public static partial class StringUtil
{
    /// <summary>
    /// The empty text, as the connectors pass it for the default of an attribute they read.
    /// </summary>
    public const string Empty = "";

    /// <summary>
    /// The line break of the platform, as the error window puts it between the lines of an exception's details.
    /// </summary>
    public static readonly string NEWLINE = System.Environment.NewLine;

    /// <summary>The same line break, under the name the unhandled-exception window (010 Views.ErrorDialog) reads.</summary>
    public static readonly string NewLine = NEWLINE;
}
