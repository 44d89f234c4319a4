using System.Collections.Generic;

namespace MorphCmd.Common.RunOptions;

/// <summary>
/// The "run" command: a project file and the values of its parameters.
/// </summary>
public sealed class RunProjectOptions : CommonRunOptions
{
    public RunProjectOptions(string projectFile, IReadOnlyList<ProjectParameterValue> parameters)
    {
        ProjectFile = projectFile;
        Parameters = parameters;
    }

    /// <summary>
    /// Full path of the project file.
    /// </summary>
    public string ProjectFile { get; }

    /// <summary>
    /// Parameter values in the order given on the command line.
    /// </summary>
    public IReadOnlyList<ProjectParameterValue> Parameters { get; }
}

/// <summary>
/// One "--param name=value" of the command line.
/// </summary>
public sealed record ProjectParameterValue(string Name, string Value);
