using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.PdfReporting;
using Rep = Morph.CSContracts.Reporting;
using Xunit;

namespace Morph.Tests.CSContracts;

/// A project built in code (two modules, groups, tables with analysis objects, a parameter of each kind with its
/// value list, report pages with each kind of element, worksheet tabs with tables, a chart and their report
/// elements, the page setups) with every plain setting of its model objects set to a non-default value is saved
/// with Project.SaveFile and opened with Project.ReadFile: each setting reads back as saved. Actions and connectors
/// have their own round-trip tests.
public class ProjectFileRoundTripTests
{
    // Settings not saved on purpose ("Member" for every class, "Class.Member" for one); they are not set either.
    static readonly Dictionary<string, string> NotSaved = new()
    {
        ["IsReadOnly"] = "how the file was opened (ReadFile's flag)", ["IsMissing"] = "set when a file or column is not found",
        ["ChangedDateTime"] = "time of the last edit in this session", ["ServerFilePath"] = "set by the desktop's open from a server",
        ["LastShadowCopyPath"] = "auto-save state", ["FieldName"] = "a filter's facet takes the filter's column on read",
        ["OriginalVersion"] = "saving writes the running program's version", ["AppVersion"] = "the same", ["Version"] = "the same",
        ["ErrorCount"] = "run counter", ["WarningCount"] = "run counter", ["UncalculatedActionCount"] = "run counter",
        ["IsSkipped"] = "run state", ["IsReportObjectRemoved"] = "editor state", ["SelectedPage"] = "editor state: the report designer's page",
        ["IsSelected"] = "value list editor state (documented: not saved)", ["Capacity"] = "list capacity",
        ["State"] = "a table saves only whether it is minimized (IsMinimized); the other states are the editor's",
        ["CustomSeparator"] = "a hex text, saved for a Custom separator only (the action tests cover it)",
        ["FileUploadsParameter.Value"] = "rebuilt from the uploaded files, which are not saved",
        ["SelectedColumnIndex"] = "chart and cross table view selection", ["SelectedMetricIndex"] = "cross table view selection",
        ["MetricColumnFormat"] = "taken from the dataset", ["Series.Id"] = "documented: each series read gets a new Id",
        ["SelectionState.Options"] = "filter selections are saved only with values (a project saves none)", ["TextMaxLength"] = "a cap the owner sets",
        ["Chart.Width"] = "the worksheet chart saves its name only (reported)", ["Chart.Height"] = "the same",
        ["SerializedImage"] = "the image bytes in base64, kept from ImageData (ReportPageImageTests)",
    };

    static bool IsPlain(Type t) => (Nullable.GetUnderlyingType(t) ?? t) is var u && (u == typeof(string) || u.IsPrimitive || u == typeof(decimal) || u.IsEnum || u == typeof(DateTime) || u == typeof(Guid)
               || u == typeof(TypifiedText) || u == typeof(TypifiedNumber) || u == typeof(StringCollection) || u == typeof(Morph.FSContracts.ColorStruct));

    static bool IsModel(object o) => o != null && !(o is ActionBase) && !(o is DataConnectorBase) && !(o is string)
                                     && o.GetType().Namespace?.StartsWith("Morph.CSContracts") == true;

    static IEnumerable<PropertyInfo> Props(object o) => o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(p => p.GetMethod?.IsPublic == true && p.GetIndexParameters().Length == 0);

    static object Get(PropertyInfo p, object o) { try { return p.GetValue(o); } catch { return "throws"; } }
    int counter, pick; // which other enum member is set: 0 the last, 1 the one before ...

    void Fill(object o, HashSet<object> seen)
    {
        if (!IsModel(o) || !seen.Add(o)) return;
        foreach (var p in Props(o))
        {
            if (NotSaved.ContainsKey(p.Name) || NotSaved.ContainsKey(o.GetType().Name + "." + p.Name)) continue;
            if (IsPlain(p.PropertyType) && p.SetMethod?.IsPublic == true && p.Name != "Name" && !(p.Name == "Value" && (o is ParameterBase || o is ParameterValueListItem)))
            {
                var u = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                object cur = Get(p, o);
                object v = u == typeof(string) ? "s" + p.Name + (++counter) : u == typeof(bool) ? !(cur is true)
                    : u.IsEnum ? Enum.GetValues(u).Cast<object>().Where(x => !Equals(x, cur)).OrderBy(x => Convert.ToInt64(x) != 0).Reverse().Skip(pick).FirstOrDefault() ?? cur
                    : u.IsPrimitive || u == typeof(decimal) ? Convert.ChangeType(Convert.ToDouble(cur ?? 0) + 3 + (++counter), u)
                    : u == typeof(Morph.FSContracts.ColorStruct) ? new Morph.FSContracts.ColorStruct(128, 1, 2, (byte)++counter) : u == typeof(DateTime) ? new DateTime(2021, 2, 3, 4, 5, 6) : u == typeof(Guid) ? Guid.NewGuid()
                    : u == typeof(TypifiedText) ? new TypifiedText("t" + p.Name, TypifiedTextType.Parameter)
                    : u == typeof(TypifiedNumber) ? new TypifiedNumber("n" + p.Name, TypifiedNumberType.Parameter) : new StringCollection("a" + p.Name, "b" + p.Name);
                try { p.SetValue(o, v); } catch { }
            }
        }
        foreach (var v in Props(o).Where(p => !IsPlain(p.PropertyType)).Select(p => Get(p, o)))
        {
            Fill(v, seen);
            if (v is IEnumerable e && IsModel(v)) foreach (var item in e) Fill(item, seen);
        }
    }

    static string Show(object v) => v switch
    {
        null => "null", TypifiedText t => $"{t.Type}:{t.Value}", TypifiedNumber n => $"{n.Type}:{n.Value}",
        StringCollection s => "[" + string.Join(",", s) + "]", _ => v.ToString(),
    };

    void Compare(object a, object b, string path, HashSet<object> seen, List<string> lost)
    {
        if (!IsModel(a) || !seen.Add(a) || path.Count(c => c == '.') > 14) return;
        if (b == null || b.GetType() != a.GetType()) { lost.Add($"{path}: saved {a.GetType().Name}, read {b?.GetType().Name ?? "null"}"); return; }
        foreach (var p in Props(a))
        {
            if (NotSaved.ContainsKey(p.Name) || NotSaved.ContainsKey(a.GetType().Name + "." + p.Name)) continue;
            object x = Get(p, a), y = Get(p, b);
            if (a is ReportTable rt && x is ReportViewBase && x != rt.View) continue; // only the shown view is saved
            if (IsPlain(p.PropertyType))
            { if (Show(x) != Show(y)) lost.Add($"{path}.{p.Name}: saved {Show(x)}, read {Show(y)}"); continue; }
            var nx = x?.GetType().GetProperty("Name")?.GetValue(x); var ny = y?.GetType().GetProperty("Name")?.GetValue(y);
            if (Show(nx) != Show(ny) || (x == null) != (y == null)) lost.Add($"{path}.{p.Name}: saved {Show(nx)}, read {Show(ny)}");
            if (x is IEnumerable ex && y is IEnumerable ey && IsModel(x))
            {
                var lx = ex.Cast<object>().ToList(); var ly = ey.Cast<object>().ToList();
                if (lx.Count != ly.Count) lost.Add($"{path}.{p.Name}: saved {lx.Count} items, read {ly.Count}");
                else for (int i = 0; i < lx.Count; i++) Compare(lx[i], ly[i], $"{path}.{p.Name}[{i}]", seen, lost);
            }
            Compare(x, y, path + "." + p.Name, seen, lost);
        }
    }

    static Project Build()
    {
        var project = new Project();
        var m1 = project.Modules[0];
        var m2 = new Morph.CSContracts.Module("Module 2");
        m2.Groups.Add(new Group("G2"));
        project.Modules.Add(m2);
        Table t1 = new("T1"), t2 = new("T2");
        m1.Groups[0].Tables.Add(t1); m1.Groups[0].Tables.Add(t2);
        m2.Groups[0].Tables.Add(new Table("T3"));
        m1.ResultTable = FSharpOption<Table>.Some(t2);
        t2.ResultColumns.Add(new ResultColumn("r1"));
        t2.Actions.Add(new DeriveTableAction(t1)); // the derived table's attached table
        t2.ActiveAction = t2.Actions[0];
        t1.Actions.Add(new SandboxAction()); t1.Actions.Add(ActionBase.Create("TrimTableAction"));
        t1.ActiveAction = t1.Actions[1];
        project.DataConnectors.Add(new DuckDbDataConnector { Name = "D1" });
        AnalysisChart chart = new() { Name = "C1" }; AnalysisCrossTable crossTable = new() { Name = "X1" };
        t1.AnalysisView.AnalysisObjects.Add(chart); t1.AnalysisView.AnalysisObjects.Add(crossTable);
        t1.ActiveAnalysisObject = chart;
        chart.Core.Series.Add(new Morph.CSContracts.Charting.Series("c1"));
        chart.Core.Categories[0].SortSeries = chart.Core.Series[0];
        crossTable.Core.Rows.Add(new Morph.CSContracts.CrossTables.CrossTableRowsColumn("r1"));
        crossTable.Core.Metrics.Add(new Morph.CSContracts.CrossTables.CrossTableMetric("m1"));
        t1.AnalysisView.Columns.Add(new AnalysisColumn("c1"));
        t1.AnalysisView.SortDescriptions.Add(new SortDescription("c1", SortOrder.Descending));
        foreach (var state in new FacetSavedStateBase[] { new BasicFilterSavedState(), new ProfilerSavedState(), new ThresholdsSavedState(), new TimePeriodsSavedState(), new TextLengthSavedState(), new RegexSavedState() })
            t1.AnalysisView.Filters.Add(new Filter { ColumnName = "c1", FacetData = state, PresentationInfo = state is RegexSavedState ? new RegexFacetPresentationInfo() : new ListFacetPresentationInfo() });
        foreach (var type in typeof(ParameterBase).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(ParameterBase).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
        {
            var p = ParameterBase.Create(type); p.Name = "P" + type.Name;
            if (Props(p).FirstOrDefault(x => x.PropertyType == typeof(ParameterValueList))?.GetValue(p) is ParameterValueList values)
                values.AddRange(new[] { new ParameterValueListItem("1", "one"), new ParameterValueListItem("2", "two") });
            p.Value = "2"; p.ValidationRules.Add(new Rule()); m1.Parameters.Add(p);
        }
        var page = new ReportPage("Page 1");
        m1.Report.Pages.Add(page); m1.Report.SelectedPage = page;
        t1.AnalysisView.SelectedAnalysisObject = crossTable;
        project.FileOrigin = new Morph.CSContracts.FileOrigins.FileOrigin.Linked(1234, new DateTime(2021, 2, 3, 4, 5, 6, DateTimeKind.Utc), "/s/p.morph", "sig", "hash");
        var pdfTable = new ReportTable(t1);
        pdfTable.TableView.Columns.Add(new Column("c1", 40));
        pdfTable.TableView.ColumnTotals.Add(new ColumnTotal("c1", Aggregation.Sum));
        var pdfCross = new ReportTable(t1, crossTable);
        pdfCross.CrossTableView.RowsColumns.Add(new Column("r1", 50));
        foreach (var item in new ReportObject[] { pdfTable, new ReportTable(t1, chart), pdfCross, new ReportText(), new ReportTitle(), new Rep.ReportImage("a.png") })
            page.ReportObjects.Add(item);
        Tab tab = new("Sheet 1"); Chart tabChart = new("Chart 1");
        project.Tabs.Add(tab);
        tab.ModelObjects.Add(t1); tab.ModelObjects.Add(tabChart);
        var tabTable = new Rep.ReportTable(t1);
        tabTable.ColumnTotals.Add(new Rep.ColumnTotal("c1", Aggregation.Sum));
        foreach (var item in new Rep.ReportObject[] { tabTable, new Rep.ReportChart(tabChart), new Rep.ReportImage("b.png") }) tab.ReportObjects.Add(item);
        project.SelectedTab = tab;
        return project;
    }

    // A setting saved only in some mode (a sort type, a view) counts as lost when no choice of the enums reads it back.
    [Fact]
    public void EachSettingOfTheProjectModelIsReadBackAsSaved()
    {
        List<string> lost = null;
        for (pick = 0; pick < 4; pick++)
        {
            var (project, read, path, now) = (Build(), new Project(), Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Project.STR_FileExtension), new List<string>());
            Fill(project, new HashSet<object>(ReferenceEqualityComparer.Instance));
            try { project.SaveFile(path); read.ReadFile(path); }
            finally { File.Delete(path); }
            Compare(project, read, "Project", new HashSet<object>(ReferenceEqualityComparer.Instance), now);
            lost = lost == null ? now : lost.Where(l => now.Any(n => n.Split(':')[0] == l.Split(':')[0])).ToList();
        }
        Assert.True(lost.Count == 0, string.Join("\n", lost));
    }
}
