using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Network;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts.LicensingTypes;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// Distribute total without grouping, in a saved project run as DesktopHeadlessRunTests runs one: the one total of
/// the totals table (the action's second table) is spread over the weights column of this table in proportion to each
/// weight, and comes as a new column under the totals column's name.
/// </summary>
[Collection("Licensing service")]
public class DistributeTotalTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-distribute").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task The_total_is_spread_in_proportion_to_the_weights_and_text_weights_get_nothing()
    {
        var project = new Project();
        var sales = new Table("Sales");
        var totals = new Table("Totals");
        project.StartModule.Groups[0].Tables.Add(sales);
        project.StartModule.Groups[0].Tables.Add(totals);
        totals.Actions.Add(Import("totals", "Total\n100\n"));
        sales.Actions.Add(Import("sales", "Weight\n1\nn/a\n3\n"));
        var distribute = new DistributeTotalAction { TotalsColumnName = "Total", WeightsColumnName = "Weight" };
        sales.Actions.Add(distribute);
        distribute.SecondTable = totals;
        string output = Path.Combine(_folder, "out.csv");
        sales.Actions.Add(new ExportDelimitedTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path) });

        Assert.IsType<RunSessionState.Success>(await RunSavedAsync(project, Path.Combine(_folder, "distribute" + Project.STR_FileExtension)));
        Assert.Equal(new[] { "Weight,Total", "1,25", "n/a,", "3,75" }, File.ReadAllLines(output));
    }

    [Fact]
    public async Task A_share_beyond_the_decimal_range_fails_with_the_overflow_error()
    {
        var project = new Project();
        var sales = new Table("Sales");
        var totals = new Table("Totals");
        project.StartModule.Groups[0].Tables.Add(sales);
        project.StartModule.Groups[0].Tables.Add(totals);
        totals.Actions.Add(Import("totals", "Total\n" + decimal.MaxValue + "\n"));
        sales.Actions.Add(Import("sales", "Weight\n2\n3\n"));
        var distribute = new DistributeTotalAction { TotalsColumnName = "Total", WeightsColumnName = "Weight" };
        sales.Actions.Add(distribute);
        distribute.SecondTable = totals;

        var failure = Assert.IsType<RunSessionState.Failure>(await RunSavedAsync(project, Path.Combine(_folder, "overflow" + Project.STR_FileExtension)));
        Assert.Contains("overflow occurred", Assert.Single(failure.Item).Message);
    }

    // The project saved, read back and run as the desktop's headless run runs it (the desktop's free licence).
    internal static async Task<RunSessionState> RunSavedAsync(Project project, string projectFile)
    {
        project.SaveFile(projectFile);
        var read = new Project();
        read.ReadFile(projectFile, true);
        var command = await Morph.Tests.Desktop.DesktopHeadlessRunTests.DesktopCommandAsync(read.StartModule);
        var (result, _) = await RunSessionFactory.create(command);
        return await new RunSessionManager().RunAsync(result.ResultValue);
    }

    private ImportDelimitedTextAction Import(string name, string text)
    {
        string path = Path.Combine(_folder, name + ".csv");
        File.WriteAllText(path, text);
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, path);
        return import;
    }
}
