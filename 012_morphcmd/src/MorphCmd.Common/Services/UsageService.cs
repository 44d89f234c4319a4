using System;
using System.Collections.Generic;
using System.Linq;
using MorphCmd.Common.CommandLine;
using MorphCmd.Common.Configuration;

namespace MorphCmd.Common.Services;

/// <summary>
/// The texts morph-cmd writes to the console about itself: the preamble, the usage and the
/// configuration notice.
/// </summary>
public static class UsageService
{
    public static void ShowPreamble()
    {
        Console.WriteLine($"morph-cmd {AssemblyVersionInformation.AssemblyVersion}, the command-line project runner");
        Console.WriteLine(AssemblyVersionInformation.AssemblyCopyright);
        Console.WriteLine();
    }

    public static void Show(InvalidOptions invalidOptions)
    {
        if (invalidOptions != null && invalidOptions.Hint != ParsingErrorKind.HelpRequested && !string.IsNullOrEmpty(invalidOptions.Message))
        {
            Console.WriteLine("Error: " + invalidOptions.Message);
            Console.WriteLine();
        }

        Console.WriteLine("Usage:");
        Console.WriteLine($"  morph-cmd {CommandLineParser.RunCommand} <project file> [{CommandLineParser.ParamOption} <name>=<value>]... [{CommandLineParser.LicenseOption} <key file>] [{CommandLineParser.LogFolderOption} <folder>]");
        Console.WriteLine($"  morph-cmd {CommandLineParser.HelpCommand} | --help");
        Console.WriteLine();
        Console.WriteLine("Options:");
        Console.WriteLine($"  {CommandLineParser.ParamOption + " <name>=<value>",-24} sets a project parameter; may be given more than once");
        Console.WriteLine($"  {CommandLineParser.LicenseOption + " <key file>",-24} the licence key file; overrides {ProgramConfiguration.LicenseKeyFilePathName} of the configuration");
        Console.WriteLine($"  {CommandLineParser.LogFolderOption + " <folder>",-24} folder of the project log; overrides {ProgramConfiguration.LogFolderName} (default: the project's folder)");
        Console.WriteLine();
        Console.WriteLine("Configuration file: " + PathService.ConfigPath);

        // Help asked for is not a bad argument: the usage is the answer, and the program ends with success
        // (the caller exits with 400 for every other invalid command line).
        if (invalidOptions != null && invalidOptions.Hint == ParsingErrorKind.HelpRequested)
        {
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// Without errors (null): the configuration file is missing. With errors: what is wrong in it.
    /// </summary>
    public static void ShowConfigurationNotice(IEnumerable<string> validationErrors)
    {
        if (validationErrors == null)
        {
            Console.WriteLine("The configuration file was not found: " + PathService.ConfigPath);
            Console.WriteLine("Create it as a JSON object, for example:");
            Console.WriteLine($"  {{ \"{ProgramConfiguration.LicenseKeyFilePathName}\": \"/path/to/license.key\", \"{ProgramConfiguration.LogFolderName}\": \"/path/to/logs\" }}");
            Console.WriteLine("An empty object ({}) is a valid configuration.");
            return;
        }

        Console.WriteLine("The configuration is not valid (" + PathService.ConfigPath + "):");
        foreach (var error in validationErrors)
        {
            Console.WriteLine("  " + error);
        }
    }
}
