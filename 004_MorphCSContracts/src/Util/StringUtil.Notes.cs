namespace Morph.CSContracts.Util;

public static partial class StringUtil
{
    /// <summary>
    /// The text followed by ", " when it is not empty, so that the next note can follow it ("NULL values
    /// allowed, integers are unsigned"); an empty text stays empty.
    /// </summary>
    public static string AppendIfNotEmpty(string str)
    {
        return AppendIfNotEmpty(str, ", ");
    }
}
