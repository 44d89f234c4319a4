using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MorphCmd.Common.RunOptions;

namespace MorphCmd.Common.CommandLine;

/// <summary>
/// Reads the whole command line (program path first, as Environment.CommandLine gives it) into
/// run options. Bad arguments are returned as an InvalidOptions result, never thrown.
/// <code>
/// morph-cmd run &lt;project file&gt; [--param &lt;name&gt;=&lt;value&gt;]... [--license &lt;key file&gt;] [--log-folder &lt;folder&gt;]
/// morph-cmd help | --help | -h | -? | /?
/// </code>
/// </summary>
public sealed class CommandLineParser
{
    public const string RunCommand = "run";
    public const string HelpCommand = "help";
    public const string ParamOption = "--param";
    public const string LicenseOption = "--license";
    public const string LogFolderOption = "--log-folder";

    private static readonly string[] HelpFlags = { "--help", "-h", "-?", "/?" };

    private readonly string _commandLine;

    public CommandLineParser(string commandLine)
    {
        _commandLine = commandLine ?? string.Empty;
    }

    public CommonRunOptions Parse()
    {
        var tokens = SplitCommandLine(_commandLine);
        // The first token is the program itself.
        var args = tokens.Count > 0 ? tokens.GetRange(1, tokens.Count - 1) : tokens;

        if (args.Count == 0)
        {
            return new InvalidOptions(ParsingErrorKind.NoCommand, "No command given.");
        }

        var command = args[0];
        if (IsHelp(command) || Is(command, HelpCommand))
        {
            return new InvalidOptions(ParsingErrorKind.HelpRequested, null);
        }
        if (!Is(command, RunCommand))
        {
            return IsOption(command)
                ? new InvalidOptions(ParsingErrorKind.UnknownOption, $"Unknown option '{command}'.")
                : new InvalidOptions(ParsingErrorKind.UnknownCommand, $"Unknown command '{command}'.");
        }

        return ParseRun(args.GetRange(1, args.Count - 1));
    }

    private static CommonRunOptions ParseRun(List<string> args)
    {
        string projectFile = null;
        string licenseKeyFilePath = null;
        string logFolder = null;
        var parameters = new List<ProjectParameterValue>();

        for (int i = 0; i < args.Count; i++)
        {
            var arg = args[i];
            if (!IsOption(arg))
            {
                if (projectFile != null)
                {
                    return new InvalidOptions(ParsingErrorKind.UnexpectedArgument, $"Unexpected argument '{arg}': the project file is already given.");
                }
                projectFile = arg;
                continue;
            }

            if (IsHelp(arg))
            {
                return new InvalidOptions(ParsingErrorKind.HelpRequested, null);
            }
            if (!Is(arg, ParamOption) && !Is(arg, LicenseOption) && !Is(arg, LogFolderOption))
            {
                return new InvalidOptions(ParsingErrorKind.UnknownOption, $"Unknown option '{arg}'.");
            }
            if (i + 1 >= args.Count)
            {
                return new InvalidOptions(ParsingErrorKind.MissingOptionValue, $"Option '{arg}' needs a value.");
            }

            var value = args[++i];
            if (Is(arg, ParamOption))
            {
                // Split at the first '=' only: the value may hold '=' itself.
                int eq = value.IndexOf('=');
                var name = eq > 0 ? value.Substring(0, eq).Trim() : string.Empty;
                if (name.Length == 0)
                {
                    return new InvalidOptions(ParsingErrorKind.InvalidParameter, $"Parameter '{value}' is not of the form <name>=<value>.");
                }
                parameters.Add(new ProjectParameterValue(name, value.Substring(eq + 1)));
            }
            else if (Is(arg, LicenseOption))
            {
                licenseKeyFilePath = value;
            }
            else
            {
                logFolder = value;
            }
        }

        if (string.IsNullOrWhiteSpace(projectFile))
        {
            return new InvalidOptions(ParsingErrorKind.MissingProjectFile, "No project file given.");
        }

        var fullPath = Path.GetFullPath(projectFile);
        if (!File.Exists(fullPath))
        {
            return new InvalidOptions(ParsingErrorKind.ProjectFileNotFound, $"Project file not found: {fullPath}");
        }

        return new RunProjectOptions(fullPath, parameters)
        {
            LicenseKeyFilePath = licenseKeyFilePath,
            LogFolder = logFolder
        };
    }

    private static bool Is(string arg, string name) => string.Equals(arg, name, StringComparison.OrdinalIgnoreCase);

    private static bool IsHelp(string arg) => Array.Exists(HelpFlags, flag => Is(arg, flag));

    private static bool IsOption(string arg) => arg.Length > 1 && (arg[0] == '-' || arg == "/?");

    /// <summary>
    /// Splits a command line the way the runtime joins one (Windows rules): whitespace separates,
    /// double quotes group, 2n backslashes before a quote give n backslashes and a grouping quote,
    /// 2n+1 give n backslashes and a literal quote. The program path (first token) takes quotes
    /// only, no backslash escapes.
    /// </summary>
    internal static List<string> SplitCommandLine(string commandLine)
    {
        var tokens = new List<string>();
        int i = 0;
        int n = commandLine.Length;

        while (i < n && char.IsWhiteSpace(commandLine[i])) i++;
        if (i < n)
        {
            var first = new StringBuilder();
            bool quoted = false;
            for (; i < n; i++)
            {
                char c = commandLine[i];
                if (c == '"') { quoted = !quoted; continue; }
                if (!quoted && char.IsWhiteSpace(c)) break;
                first.Append(c);
            }
            tokens.Add(first.ToString());
        }

        while (true)
        {
            while (i < n && char.IsWhiteSpace(commandLine[i])) i++;
            if (i >= n) break;

            var token = new StringBuilder();
            bool quoted = false;
            while (i < n)
            {
                char c = commandLine[i];
                if (c == '\\')
                {
                    int slashes = 0;
                    while (i < n && commandLine[i] == '\\') { slashes++; i++; }
                    if (i < n && commandLine[i] == '"')
                    {
                        token.Append('\\', slashes / 2);
                        if (slashes % 2 == 1)
                        {
                            token.Append('"');
                            i++;
                        }
                    }
                    else
                    {
                        token.Append('\\', slashes);
                    }
                    continue;
                }
                if (c == '"')
                {
                    // A doubled quote inside quotes is a literal quote.
                    if (quoted && i + 1 < n && commandLine[i + 1] == '"')
                    {
                        token.Append('"');
                        i += 2;
                        continue;
                    }
                    quoted = !quoted;
                    i++;
                    continue;
                }
                if (!quoted && char.IsWhiteSpace(c)) break;
                token.Append(c);
                i++;
            }
            tokens.Add(token.ToString());
        }

        return tokens;
    }
}
