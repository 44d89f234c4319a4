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
using Morph.FSContracts;
using Morph.FSContracts.LicensingTypes;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// The regular expression, file list and file splitter runners, called as the dispatch calls them; the folder list
/// in a saved project run as DesktopHeadlessRunTests runs one.
/// </summary>
[Collection("Licensing service")]
public class RegExpAndFileRunnerTests
{
    private static EvaluationContext Place(ActionBase action, params string[] texts)
    {
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("K", new UncompressedColumn(texts.Select(Cell.NewText).ToArray())) }),
        };
        return new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");
    }

    private static Cell[] Column(Field[] fields, string name)
    {
        var field = fields.Single(f => f.Name == name);
        return Enumerable.Range(0, field.Length).Select(i => field[i]).ToArray();
    }

    private static RegExpAction NewRegExp() =>
        new RegExpAction { ColumnName = "K", NewColumnName = "M", RegExp = new TypifiedText(@"\d", TypifiedTextType.Text) };

    [Fact]
    public void All_matches_adds_a_row_per_match_and_keeps_the_original_where_none_matches()
    {
        var action = NewRegExp();
        action.Mode = RegExpMode.AllMatches;
        var context = Place(action, "a1b2", "x");

        var fields = RegExpColumnActions.ExecuteRegExpAction(context, action).Fields;

        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewText("x") }, Column(fields, "M"));
        Assert.Equal(new[] { "a1b2", "a1b2", "x" }.Select(Cell.NewText), Column(fields, "K"));
    }

    [Fact]
    public void All_matches_groups_only_takes_the_captures_and_first_match_keeps_the_row_count()
    {
        var groups = NewRegExp();
        groups.RegExp = new TypifiedText(@"(\w)(\d)", TypifiedTextType.Text);
        groups.Mode = RegExpMode.AllMatches;
        groups.CaptureMode = RegExpCaptureMode.GroupsOnly;
        var first = NewRegExp();
        first.ValueNotFoundOption = NoMatchOption.MakeEmpty;

        var grouped = RegExpColumnActions.ExecuteRegExpAction(Place(groups, "a1"), groups).Fields;
        var firsts = RegExpColumnActions.ExecuteRegExpAction(Place(first, "a1b2", "x"), first).Fields;

        Assert.Equal(new[] { Cell.NewText("a"), Cell.NewNumber(1m) }, Column(grouped, "M"));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.Nothing }, Column(firsts, "M"));
    }

    [Fact]
    public void File_list_lists_the_top_folder_only_unless_subfolders_are_scanned()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            File.WriteAllText(Path.Combine(folder, "a.txt"), "x");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "b.csv"), "y");
            var action = new FileListAction(folder, FileColumn.FileName, FileColumn.FileExtension);
            var context = Place(action);

            var top = Morph.Engine.FileList.Evaluate(context, action);
            action.ScanSubfolders = true;
            var all = Morph.Engine.FileList.Evaluate(context, action);

            Assert.Equal(new[] { Cell.NewText("a.txt") }, Column(top, "File name only"));
            Assert.Equal(new[] { ".csv", ".txt" }, Column(all, "File extension").Select(c => c.Content).OrderBy(s => s, StringComparer.Ordinal));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    // The file list editor offers every file column; Date last accessed is one a local file has.
    [Fact]
    public void File_list_gives_the_date_last_accessed()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var file = Path.Combine(folder, "a.txt");
            File.WriteAllText(file, "x");
            File.SetLastAccessTime(file, new DateTime(2020, 1, 2));
            var action = new FileListAction(folder, FileColumn.FileName, FileColumn.DateLastAccessed);

            var fields = Morph.Engine.FileList.Evaluate(Place(action), action);

            Assert.Equal(new[] { Cell.NewNumber((decimal)new DateTime(2020, 1, 2).ToOADate()) }, Column(fields, "Date last accessed"));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void File_splitter_writes_one_file_per_chunk_and_lists_their_paths()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var source = Path.Combine(folder, "sales.csv");
            File.WriteAllText(source, "city,amount\nRome,1\nOslo,2\nRome,3\n");
            var action = new FileSplitterAction
            {
                FileName = new TypifiedPath(source, TypifiedPathType.Path),
                OutputFolderPath = new TypifiedPath(folder, TypifiedPathType.Path, true),
                Mode = FileSplitterMode.SplitByRowCount,
                ChunkSize = new TypifiedNumber(2),
            };

            var fields = ImportHelpers.SplitFileFields(Place(action), action);

            var paths = Column(fields, fields.Single().Name).Select(c => c.Content).ToArray();
            Assert.Equal(new[] { "city,amount", "Rome,3" }, File.ReadAllLines(paths[1]));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public async Task Folder_list_gives_a_row_per_subfolder_of_the_folder()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Directory.CreateDirectory(Path.Combine(folder, "list", "a", "deep"));
            Directory.CreateDirectory(Path.Combine(folder, "list", "b"));
            var project = new Project();
            var table = new Table("Folders");
            project.StartModule.Groups[0].Tables.Add(table);
            table.Actions.Add(new FolderListAction(Path.Combine(folder, "list")) { Columns = new FolderColumnCollection { FolderColumn.FolderName } });
            string output = Path.Combine(folder, "out.csv");
            table.Actions.Add(new ExportDelimitedTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path) });

            Assert.IsType<RunSessionState.Success>(await DistributeTotalTests.RunSavedAsync(project, Path.Combine(folder, "folders" + Project.STR_FileExtension)));
            var lines = File.ReadAllLines(output);
            Assert.Equal(new[] { "Folder name only", "a", "b" }, lines.Take(1).Concat(lines.Skip(1).OrderBy(s => s, StringComparer.Ordinal)));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
