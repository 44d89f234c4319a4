using System.IO;
using MorphCmd.Common.CommandLine;
using MorphCmd.Common.RunOptions;
using Xunit;

namespace Morph.Tests.MorphCmd;

// The desktop parser (global namespace, linked for DesktopCommandLineTests) would hide morph-cmd's.
using CommandLineParser = global::MorphCmd.Common.CommandLine.CommandLineParser;

public class CommandLineParserTests : System.IDisposable
{
    // A project file in a folder whose name holds a space, so that the quoting of the line counts.
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "morph cmd " + Path.GetRandomFileName());
    private readonly string _project;

    public CommandLineParserTests()
    {
        Directory.CreateDirectory(_folder);
        _project = Path.Combine(_folder, "sales.morph");
        File.WriteAllText(_project, "<project/>");
    }

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void Reads_a_run_line_with_parameters()
    {
        var line = $"\"/opt/morph cmd/morph-cmd\" run \"{_project}\" --param year=2024 --param \"filter=a = \\\"b\\\"\" --license key.lic --log-folder logs";

        var options = Assert.IsType<RunProjectOptions>(new CommandLineParser(line).Parse());

        Assert.Equal(_project, options.ProjectFile);
        Assert.Equal(new[] { new ProjectParameterValue("year", "2024"), new ProjectParameterValue("filter", "a = \"b\"") }, options.Parameters);
        Assert.Equal("key.lic", options.LicenseKeyFilePath);
        Assert.Equal("logs", options.LogFolder);
    }

    [Theory]
    [InlineData("", ParsingErrorKind.NoCommand)]
    [InlineData("--help", ParsingErrorKind.HelpRequested)]
    [InlineData("run {project} /?", ParsingErrorKind.HelpRequested)]
    [InlineData("start {project}", ParsingErrorKind.UnknownCommand)]
    [InlineData("run {project} --verbose", ParsingErrorKind.UnknownOption)]
    [InlineData("run {project} --param", ParsingErrorKind.MissingOptionValue)]
    [InlineData("run --param a=1", ParsingErrorKind.MissingProjectFile)]
    [InlineData("run {missing}", ParsingErrorKind.ProjectFileNotFound)]
    [InlineData("run {project} --param =1", ParsingErrorKind.InvalidParameter)]
    [InlineData("run {project} other.morph", ParsingErrorKind.UnexpectedArgument)]
    public void Gives_the_error_kind_of_a_bad_line(string arguments, ParsingErrorKind expected)
    {
        var line = "morph-cmd " + arguments
            .Replace("{project}", "\"" + _project + "\"")
            .Replace("{missing}", "\"" + Path.Combine(_folder, "missing.morph") + "\"");

        var options = Assert.IsType<InvalidOptions>(new CommandLineParser(line).Parse());

        Assert.Equal(expected, options.Hint);
    }
}
