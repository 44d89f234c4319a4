using System;

namespace Views;

/// <summary>
/// The path and text helper of the views: NewLine, the line break put between a header and a message.
/// </summary>
internal static class PathUtil
{
    public static readonly string NewLine = Environment.NewLine;
}
