using MorphCmd.Common.RunOptions;

namespace MorphCmd.Common.CommandLine;

/// <summary>
/// The parse result for a command line that can't be run: Hint says why, Message names the
/// argument at fault.
/// </summary>
public sealed class InvalidOptions : CommonRunOptions
{
    public InvalidOptions(ParsingErrorKind hint, string message)
    {
        Hint = hint;
        Message = message;
    }

    public ParsingErrorKind Hint { get; }

    public string Message { get; }
}
