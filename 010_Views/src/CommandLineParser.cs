using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Workflow;

/// <summary>
/// Parses and holds the command line options.
/// </summary>
internal sealed class CommandLineParser
{
    private readonly bool isVerbose;
    private bool isDebug;
    private readonly bool isHelpRequested;
    private List<NameValue> parsedEntries;
    private bool hasValidInput;
    private Serilog.Events.LogEventLevel? logLevel;
    private bool isTraceEnabled;
    private string filePath = string.Empty;
    private string projectName = string.Empty;
    private string outputFolder = string.Empty;
    private string reportName = string.Empty;
    private string templateName = string.Empty;

    public CommandLineParser()
    {
    }

    public string GetFilePath()
    {
        return filePath;
    }

    private void SetFilePath(string value)
    {
        filePath = value;
    }

    /// <summary>
    /// A project file was given on the command line: the main window opens it in the workflow editor.
    /// </summary>
    public bool SpecifiesWorkflow => !string.IsNullOrEmpty(GetFilePath());

    public string SpecifiedWorkflow => GetFilePath();

    /// <summary>
    /// Read by the main window (no first screen when set); no option of this parser sets it.
    /// </summary>
    public bool IsS3Wpf { get; private set; }

    /// <summary>
    /// The file the workflow editor opens at its start: the project file given on the command line.
    /// </summary>
    public string GetInputFile() => GetFilePath();

    /// <summary>
    /// Whether the workflow editor may act on the command line: every option on it was recognised.
    /// </summary>
    public bool IsWhitelisted() => HasValidInput();

    /// <summary>
    /// The input state file (module, table, action and parameters to select) the workflow editor applies after
    /// opening the input file; no option of this parser sets one, so it is empty.
    /// </summary>
    public string GetInputStatePath() => string.Empty;

    public bool IsVerbose()
    {
        return isVerbose;
    }

    public bool IsDebug()
    {
        return isDebug;
    }

    private void SetDebug(bool value)
    {
        isDebug = value;
    }

    public bool IsHelpRequested()
    {
        return isHelpRequested;
    }

    public List<NameValue> GetParsedEntries()
    {
        return parsedEntries;
    }

    private void SetParsedEntries(List<NameValue> value)
    {
        parsedEntries = value;
    }

    public bool HasValidInput()
    {
        return hasValidInput;
    }

    private void SetHasValidInput(bool value)
    {
        hasValidInput = value;
    }

    public string GetProjectName()
    {
        return projectName;
    }

    private void SetProjectName(string value)
    {
        projectName = value;
    }

    public string GetOutputFolder()
    {
        return outputFolder;
    }

    private void SetOutputFolder(string value)
    {
        outputFolder = value;
    }

    public string GetReportName()
    {
        return reportName;
    }

    private void SetReportName(string value)
    {
        reportName = value;
    }

    public string GetTemplateName()
    {
        return templateName;
    }

    private void SetTemplateName(string value)
    {
        templateName = value;
    }

    public Serilog.Events.LogEventLevel? GetLogLevel()
    {
        return logLevel;
    }

    private void SetLogLevel(Serilog.Events.LogEventLevel? value)
    {
        logLevel = value;
    }

    public bool IsTraceEnabled()
    {
        return isTraceEnabled;
    }

    private void SetTraceEnabled(bool value)
    {
        isTraceEnabled = value;
    }

    /// <summary>
    /// Accepts command line arguments as an array of strings and tries to parse them into their properties.
    /// The problems found are collected into a single message; the input is valid when there are none.
    /// </summary>
    public void Parse(string[] args)
    {
        // Entries are reset on every call, so parsing twice does not accumulate parameters.
        SetParsedEntries(new List<NameValue>());
        SetProjectName(ParseArguments(args));
        // ParseArguments returns the collected problem text, so the input counts as valid only
        // when that text is empty. In that case the project name is left empty.
        SetHasValidInput(string.IsNullOrEmpty(GetProjectName()));
        if (HasValidInput() == false)
        {
            // When invalid, the project name carries the full process command line followed by the
            // problems found.
            SetProjectName("The following command line did not match the criteria for being valid Morph commands. Assuming the entire commad line call the workflow: " +
                Environment.CommandLine + "\n" + GetProjectName());
        }
    }

    /// <summary>
    /// Returns every problem found, one per line, or an empty string when there are none.
    /// </summary>
    private string ParseArguments(string[] args)
    {
        var builder = new StringBuilder();
        (List<string> cmds, List<string> erringCommands) = SplitArguments(args);

        // When splitting yields no commands, only the split errors are reported and nothing else
        // is checked.
        if (CollectionUtil.IsListNullOrEmpty(cmds))
        {
            return string.Join(Environment.NewLine, erringCommands);
        }

        foreach (string cmd in cmds)
        {
            // Exact-match options are compared in lower case. Prefix options are tested
            // case-insensitively instead.
            string cmdlower = cmd.ToLower();
            if (cmdlower == ResourceStrings.ResolveString(548536649) || cmdlower == ResourceStrings.ResolveString(548536702))
            {
                // These two tokens are accepted and skipped without any effect.
                continue;
            }

            if (cmdlower == ResourceStrings.ResolveString(548536690) || cmdlower == ResourceStrings.ResolveString(548536681))
            {
                Loggers.App.Error(ResourceStrings.ResolveString(548536630), cmd);
            }
            else if (cmdlower == ResourceStrings.ResolveString(548536601))
            {
                SetDebug(true);
            }
            else if (cmdlower == ResourceStrings.ResolveString(548536587))
            {
                SetTraceEnabled(true);
            }
            else if (StringUtil.StringStartsWithCaseInsensitive(cmd, ResourceStrings.ResolveString(548536476)))
            {
                ParseLogLevel(cmd, builder);
            }
            else if (StringUtil.StringStartsWithCaseInsensitive(cmd, "--parameter:"))
            {
                ParseParameter(cmd, builder);
            }
            else if (StringUtil.StringStartsWithCaseInsensitive(cmd, "--table:"))
            {
                ParseTableArgument(cmd, builder);
            }
            else if (StringUtil.StringStartsWithCaseInsensitive(cmd, "--query group"))
            {
                ParseQueryGroupArgument(cmd, builder);
            }
            else if (StringUtil.StringStartsWithCaseInsensitive(cmd, "--query:"))
            {
                ParseQueryArgument(cmd, builder);
            }
            else if (cmd.StartsWith("//"))
            {
                // A comment argument still adds a line, so it makes the input invalid.
                builder.AppendLine($"Ignored comment: {cmd}");
            }
            else if (String.IsNullOrEmpty(GetFilePath()))
            {
                SetFilePath(cmd);
                if (Path.IsPathRooted(GetFilePath()) == false)
                {
                    SetFilePath(Path.Combine(Environment.CurrentDirectory, GetFilePath()));
                }
            }
            else
            {
                // Each further plain argument adds one problem line.
                builder.AppendLine("Command line has been submitted with more than one file");
            }
        }

        if (String.IsNullOrEmpty(GetFilePath()))
        {
            builder.AppendLine("No file given in in the comand line");
        }
        else
        {
            // The file checks run only when a file was given. A file that exists but is not a
            // project can still add the option-specific lines below.
            if (FileSystemActionHelper.CanFileBeOpened(GetFilePath()) == false)
            {
                builder.AppendLine("File given in the command line does not exist: ");
            }
            if (FileSystemActionHelper.IsProjectFile(GetFilePath()) == false)
            {
                if (IsVerbose())
                {
                    builder.AppendLine("--debug command line argument only works with projects");
                }
                if (IsDebug())
                {
                    builder.AppendLine("--exit command line argument only works with projects");
                }
                if (IsHelpRequested())
                {
                    builder.AppendLine("--parameter command line argument only works with projects");
                }
            }
        }

        if (IsHelpRequested() && (String.IsNullOrEmpty(GetTemplateName()) == false))
        {
            builder.AppendLine("--table command line argument and --parameter command line argument cannot be used at the same time");
        }

        return builder.ToString();
    }

    /// <summary>
    /// Every argument that does not start with the log-level prefix goes into the command list.
    /// Each argument is also split on ':' and checked for a log level.
    /// </summary>
    private (List<string> Commands, List<string> ErrorMessages) SplitArguments(string[] args)
    {
        List<string> erring = new List<string>();
        List<string> commands = new List<string>();
        foreach (string s in args)
        {
            if (StringUtil.StringStartsWithCaseInsensitive(s, ResourceStrings.ResolveString(548536476)) == false)
            {
                commands.Add(s);
            }

            string[] sparts = s.Split(':');
            if (sparts.Length != 2)
            {
                erring.Add(ResourceStrings.ResolveString(548538155) + s);
                // On the first argument without exactly one colon, the split stops and all
                // arguments are returned as commands, together with this error.
                return (args.ToList(), erring);
            }

            string part = sparts[1];
            if (Enum.TryParse(part, true, out Serilog.Events.LogEventLevel lv) == false)
            {
                erring.Add(ResourceStrings.ResolveString(548538155) + part);
            }
            else
            {
                SetLogLevel(lv);
            }
        }

        return (commands, erring);
    }

    private void ParseLogLevel(string cmd, StringBuilder builder)
    {
        // Assumes the argument is at least 10 characters long, otherwise Substring throws. Text
        // left blank after the prefix is reported rather than parsed.
        string loglevelsubstring = cmd.Substring(10);
        if (string.IsNullOrWhiteSpace(loglevelsubstring))
        {
            builder.AppendLine("Command line argument --loglevel should have a log level argument (i.e.: fatal, error, warning, info [default], debug, verbose)");
            return;
        }

        // Level names match case-insensitively. An unknown name is reported and the current level
        // is kept.
        if (Enum.TryParse(loglevelsubstring, true, out Serilog.Events.LogEventLevel level) == false)
        {
            builder.AppendLine($"{ResourceStrings.ResolveString(548538155)}{loglevelsubstring}");
            return;
        }

        SetLogLevel(level);
    }

    private void ParseParameter(string cmd, StringBuilder builder)
    {
        string propertysubstring = cmd.Substring("--parameter:".Length);
        // The split happens at the first '=', so the value may itself contain '='. For example,
        // "k=a=b" gives key "k" and value "a=b".
        int equalsIndex = propertysubstring.IndexOf("=");
        if (equalsIndex == -1)
        {
            builder.AppendLine("Command line argument --parameter does not have the format --parameter:KEY=VALUE. Could not find any equals sign.");
            return;
        }
        string key = propertysubstring.Substring(0, equalsIndex);
        string value = propertysubstring.Substring(equalsIndex + 1);
        // An empty value is accepted, but a blank key is rejected.
        if (string.IsNullOrWhiteSpace(key))
        {
            builder.AppendLine("Command line argument --parameter does not have the format --parameter:KEY=VALUE. There was no key given.");
            return;
        }

        GetParsedEntries().Add(new NameValue(key, value));
    }

    private void ParseTableArgument(string cmd, StringBuilder builder)
    {
        if (cmd.Substring(4, 1) != ResourceStrings.ResolveString(548610049))
        {
            builder.AppendLine("Command line argument --table needs to be followed by name of a table (colon and equal sign are allowed,");
            return;
        }

        SetOutputFolder(cmd.Substring(5));
    }

    private void ParseQueryGroupArgument(string cmd, StringBuilder builder)
    {
        if (cmd.Substring(15, 1) != ResourceStrings.ResolveString(548610049))
        {
            builder.AppendLine("Command line argument --query group needs to be followed by name of the query group (colon and equal sign are allowed,");
            return;
        }

        cmd = StringUtil.RemoveIfEndsWith(cmd, " 123");
        SetReportName(cmd.Substring(16));
    }

    private void ParseQueryArgument(string cmd, StringBuilder builder)
    {
        if (cmd.Substring(11, 1) != ResourceStrings.ResolveString(548610049))
        {
            builder.AppendLine("Command line argument --query needs to be followed by name of a query (colon and/or equal sign are allowed)");
            return;
        }

        SetTemplateName(cmd.Substring(12));
    }
}
