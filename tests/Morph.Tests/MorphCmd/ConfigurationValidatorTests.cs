using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using MorphCmd.Common.CommandLine;
using MorphCmd.Common.Configuration;
using MorphCmd.Common.RunOptions;
using MorphCmd.Common.Services;
using Xunit;

namespace Morph.Tests.MorphCmd;

// The desktop parser (global namespace, linked for DesktopCommandLineTests) would hide morph-cmd's.
using CommandLineParser = global::MorphCmd.Common.CommandLine.CommandLineParser;

public class ConfigurationValidatorTests : System.IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-cmd-config").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    // The validator as Program resolves it, from the container the configuration is added to.
    private static string[] Validate(ProgramConfiguration configuration)
        => new morph_cmd.ServiceCollectionBuilder(configuration).BuildServices()
            .GetRequiredService<IConfigurationValidator>()
            .CollectValidationErrors(configuration)
            .ToArray();

    private string WriteConfig(string json)
    {
        var path = Path.Combine(_folder, PathService.ConfigFileName);
        File.WriteAllText(path, json);
        return path;
    }

    [Fact]
    public void Accepts_a_file_whose_paths_exist()
    {
        File.WriteAllText(Path.Combine(_folder, "license.key"), "key");
        Directory.CreateDirectory(Path.Combine(_folder, "logs"));
        // Relative paths are taken from the configuration file's folder.
        var path = WriteConfig("{ \"licenseKeyFilePath\": \"license.key\", \"LogFolder\": \"logs\" }");

        var configuration = new ProgramConfiguration().AddFromFileIfExists(path);

        Assert.Empty(Validate(configuration));
        Assert.Equal(Path.Combine(_folder, "license.key"), configuration.LicenseKeyFilePath);
    }

    [Fact]
    public void Names_each_fault_of_the_configuration()
    {
        var path = WriteConfig("{ \"LicenseKeyFilePath\": \"none.key\", \"LogFolder\": \"no-logs\", \"LicenceKey\": \"x\" }");

        var errors = Validate(new ProgramConfiguration().AddFromFileIfExists(path));

        Assert.Equal(3, errors.Length);
        Assert.Contains(errors, e => e.Contains("LicenceKey"));
        Assert.Contains(errors, e => e.Contains("none.key"));
        Assert.Contains(errors, e => e.Contains("no-logs"));
    }

    [Fact]
    public void The_command_line_overrides_the_file()
    {
        var project = Path.Combine(_folder, "p.morph");
        File.WriteAllText(project, "<project/>");
        var path = WriteConfig("{ \"LicenseKeyFilePath\": \"none.key\" }");
        var key = Path.Combine(_folder, "given.key");
        File.WriteAllText(key, "key");
        var options = new CommandLineParser($"morph-cmd run \"{project}\" --license \"{key}\"").Parse();

        var configuration = new ProgramConfiguration().AddFromFileIfExists(path).AddFromCommandLine(options);

        Assert.Equal(key, configuration.LicenseKeyFilePath);
        Assert.Empty(Validate(configuration));
    }

    // morph-cmd itself (Program.Main, started as the process it is): a run with no configuration file ends with
    // exit code 501 (245 here, where an exit code has 8 bits) and says where the file goes (under the user's local
    // application data folder, XDG_DATA_HOME on Linux).
    [Fact]
    public void Morph_cmd_run_without_a_configuration_file_ends_with_501_and_names_the_file()
    {
        var project = Path.Combine(_folder, "p.morph");
        File.WriteAllText(project, "<project/>");
        var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        start.ArgumentList.Add(Path.Combine(System.AppContext.BaseDirectory, "morph-cmd.dll"));
        start.ArgumentList.Add("run");
        start.ArgumentList.Add(project);
        start.Environment["XDG_DATA_HOME"] = _folder;

        using var process = System.Diagnostics.Process.Start(start)!;
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        Assert.Equal(501 & 0xFF, process.ExitCode);
        Assert.Contains("The configuration file was not found: " + Path.Combine(_folder, "TordaNix", "morph-cmd", "morph-cmd.config.json"), output);
    }
}
