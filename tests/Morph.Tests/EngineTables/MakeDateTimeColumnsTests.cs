using System;
using System.IO;
using System.Linq;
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
/// Make date/time columns in a saved project run as DistributeTotalTests runs one: the parts chosen of each date (an
/// OLE serial) come as new columns after the input's columns.
/// </summary>
[Collection("Licensing service")]
public class MakeDateTimeColumnsTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-datetime").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task The_year_quarter_and_month_of_each_date_come_as_new_columns()
    {
        var project = new Project();
        var table = new Table("Orders");
        project.StartModule.Groups[0].Tables.Add(table);
        string input = Path.Combine(_folder, "orders.csv");
        File.WriteAllText(input, "Date\n43905\n44502\n");
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, input);
        table.Actions.Add(import);
        table.Actions.Add(new MakeDateTimeColumnsAction { ColumnName = "Date", Year = true, Quarter = true, Month = true });
        string output = Path.Combine(_folder, "out.csv");
        table.Actions.Add(new ExportDelimitedTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path) });

        Assert.IsType<RunSessionState.Success>(await DistributeTotalTests.RunSavedAsync(project, Path.Combine(_folder, "datetime" + Project.STR_FileExtension)));
        // The header names the new columns by hidden-string markers; the rows are what the parts give.
        Assert.Equal(new[] { "15-Mar-2020,2020,Q1,Mar", "02-Nov-2021,2021,Q4,Nov" }, File.ReadAllLines(output).Skip(1));
    }
}
