using System.IO;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Tableau;
using Tableau.HyperAPI;
using Xunit;
using static Morph.Tests.Engine.ConnectorRunnerTests;

namespace Morph.Tests.Engine;

// Steps whose host is a stand-in that refuses (stubs/): the dispatch reaches it and the run ends in its refusal.
public class RefusingHostRunnerTests
{
    // Export to a Tableau Hyper file: the driver writes the listed columns through the Hyper API, whose stand-in
    // starts no Hyper server (hyper.exe, which the writer looks for beside the drivers, is an empty file here).
    [Fact]
    public void Tableau_export_to_a_hyper_file_ends_in_the_hyper_refusal()
    {
        string hyperExe = Path.Combine(Path.GetDirectoryName(typeof(TableauExportDriver).Assembly.Location)!, "hyper.exe");
        string target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".hyper");
        File.WriteAllBytes(hyperExe, []);
        try
        {
            var tableau = new ExportTableauAction { Mode = TableauExportMode.File, UseHyper = true, FileName = new TypifiedPath(target, false) };
            tableau.Columns.Add(new ExportColumn("Id", Morph.DataServices.ColumnType.Number));
            var context = Place(tableau, null, null);

            var error = Assert.Throws<HyperException>(() => DispatchedRunnerTests.Dispatch(tableau, context));

            Assert.StartsWith("The Hyper database server is not available", error.Message);
            Assert.False(File.Exists(target));
        }
        finally
        {
            File.Delete(hyperExe);
        }
    }
}
