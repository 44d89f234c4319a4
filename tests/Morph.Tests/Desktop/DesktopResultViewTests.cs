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
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.FSContracts.LicensingTypes;
using Xunit;

namespace Morph.Tests.Desktop;

// The desktop's result view of a table (010 TableViewControl.Update, AddColumnsToTable, GetCellTextAlignmentColor) after
// a run: it reads the active action's output holder ((MetaDataset)FirstOutput).Dataset, one grid column per field
// (name, MetaColumn width, lineage from the action), the dataset's length as the row count, and each cell's text through
// ContractsUtil.IsCellLocationValid / GetCell / GetCellText with the field's MetaColumn format.
[Collection("Licensing service")]
public class DesktopResultViewTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-desktop-result").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task A_run_table_gives_its_result_view_the_dataset_columns_rows_and_cell_texts()
    {
        File.WriteAllText(Path.Combine(_folder, "sales.csv"), "Region,Amount\nNorth,10\nSouth,5\n");
        var project = new Project();
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, Path.Combine(_folder, "sales.csv"));
        var table = new Table("Sales");
        table.Actions.Add(import);
        project.StartModule.Groups[0].Tables.Add(table);
        var environment = LicensingUtil.GetDesktopEnvironmentInfo("1.0.0.0", string.Empty);
        await Morph.Engine.Licensing.LicensingService.ReInitialize(TimeSpan.Zero, environment)
            .ChangeConfigurationAsync(LicenseConfiguration.NoLicense, CancellationToken.None);
        var command = CreateRunSessionCommandModule.createDefault(new Model(project.StartModule), new DataConnectorCollection(),
            new DataTypesMap(), EngineClient.NewDesktop(new RunEnv(Morph.CSContracts.MutableStates.NoSharedMemory.Instance)),
            ServerLinkType.None, new LocalMutableStateProvider(), SslManager.Instance, FSharpOption<IRunSessionInputContainerBuilder>.None);
        var (result, _) = await RunSessionFactory.create(command);
        await new RunSessionManager().RunAsync(result.ResultValue);

        Assert.True(import.IsOutputValid);
        IDataset dataset = ((MetaDataset)import.FirstOutput).Dataset;
        Assert.Equal(2, dataset.Length);
        Assert.Equal(new[] { "Region", "Amount" }, Array.ConvertAll(dataset.Fields, f => f.Name));
        MetaColumn amount = dataset.Fields[1].MetaColumn;
        Assert.NotNull(amount);
        Assert.True(amount.Width > 0);
        Assert.Equal(Lineage.Added, import.GetLineage(amount));
        Assert.True(ContractsUtil.IsCellLocationValid(dataset, 1, 1));
        Assert.False(ContractsUtil.IsCellLocationValid(dataset, 1, 2));
        Assert.Equal("South", ContractsUtil.GetCell(dataset, 0, 1).GetCellText(dataset.Fields[0].MetaColumn.Format, null));
        Assert.Equal("5", ContractsUtil.GetCell(dataset, 1, 1).GetCellText(amount.Format, null));
    }
}
