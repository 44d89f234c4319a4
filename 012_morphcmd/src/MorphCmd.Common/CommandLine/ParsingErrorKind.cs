namespace MorphCmd.Common.CommandLine;

/// <summary>
/// Why the command line gave no runnable options.
/// </summary>
public enum ParsingErrorKind
{
    /// <summary>
    /// Help was asked for; not a fault of the arguments, but nothing is run.
    /// </summary>
    HelpRequested,
    NoCommand,
    UnknownCommand,
    UnknownOption,
    MissingOptionValue,
    MissingProjectFile,
    ProjectFileNotFound,
    InvalidParameter,
    UnexpectedArgument
}
