namespace Morph.CSContracts.Util;

public static partial class StringUtil
{
    /// <summary>
    /// The empty text, as the connectors pass it for the default of an attribute they read.
    /// </summary>
    public const string Empty = "";
}
