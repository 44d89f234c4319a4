using System.IO;
using System.Linq;
using Xunit;

namespace Morph.Tests.Desktop;

// The desktop's command line as the headless run (010 Program.RunAsync3) reads it: the file to run, its
// --parameter:KEY=VALUE entries, and the problems that make the run stop with exit code 1.
public class DesktopCommandLineTests
{
    [Fact]
    public void The_file_and_parameters_are_read_and_a_bad_command_line_is_not_valid_input()
    {
        var parser = new CommandLineParser();
        parser.Parse(new[] { "sales.csv", "--parameter:Year=2024=Q1" });
        Assert.True(parser.HasValidInput());
        Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "sales.csv"), parser.GetFilePath());
        var entry = Assert.Single(parser.GetParsedEntries());
        Assert.Equal(("Year", "2024=Q1"), (entry.Name, entry.Value));

        var bad = new CommandLineParser();
        bad.Parse(new[] { "a.csv", "b.csv", "--parameter:=1" });
        Assert.False(bad.HasValidInput());
        Assert.Contains("more than one file", bad.GetProjectName());
        Assert.Contains("There was no key given", bad.GetProjectName());
        Assert.Empty(bad.GetParsedEntries());
    }
}
