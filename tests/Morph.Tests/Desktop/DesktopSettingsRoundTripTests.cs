extern alias launcher;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Morph.CSContracts.CommandParameters;
using Morph.Scheduler;
using Xunit;

namespace Morph.Tests.Desktop;

/// The desktop configuration's settings classes (the parts Morph.DesktopConfiguration saves into TordaNix.config.xml and
/// reads back when the desktop starts; DesktopConfiguration itself names WPF's WindowState and is not built here): each
/// setting (a property or a Set/Get pair of a plain kind, the lists, and the placements and lists below it) set to a
/// non-default value is read back by a fresh instance from what the class saved.
public class DesktopSettingsRoundTripTests
{
    // Settings not saved on purpose: the names of the elements, which the owner gives (constructor, ElementName).
    static readonly Dictionary<string, string> NotSaved = new()
    {
        ["Name"] = "the element name the owner gives",
        ["NamePrefix"] = "the element name prefix the owner gives",
        ["Separator"] = "the list separator, fixed",
        ["ElementName"] = "the element name the owner gives",
        ["SectionName"] = "the element name the owner gives",
        ["GroupElementName"] = "the element name the owner gives",
        ["FirstSetting"] = "holds the name under which the panel's first size is saved, not a value",
        ["SecondSetting"] = "holds the name under which the panel's second size is saved, not a value",
    };

    public static IEnumerable<object[]> Classes() => new[]
    {
        "ViewSettings", "ViewSettings2", "LayoutSettings3", "LayoutSettings", "MainWindowSettings", "MainWindowSettings2",
        "SecondaryWindowSettings", "AutoSaveSettings", "WindowSettings3", "ListSetting", "XmlPersistedOptions", "UpdateSettings",
        "DisplayOptions", "Morph.ComputationDialogSettings", "Morph.CatalogConfiguration", "Morph.SendSaveDialogConfiguration",
        "Morph.AddDataDialogConfiguration", "Morph.ParametersDialogConfiguration", "Morph.DataConnectorsDialogConfiguration",
        "Morph.EmbeddedDataConnectorsDialogConfiguration", "Morph.DatasetEditorWindowConfiguration", "Morph.FileManagerConfiguration",
        "Morph.HomeScreenConfiguration", "Morph.WorkflowEditorConfiguration", "Morph.ModuleDiagramConfiguration",
    }.Select(n => new object[] { n });

    static bool IsPlain(Type t)
    {
        var u = Nullable.GetUnderlyingType(t) ?? t;
        return u == typeof(string) || u.IsPrimitive || u.IsEnum || u == typeof(DateTime);
    }

    // A settings object of ours or of the configuration contracts (LocationAndSize, IntListConfiguration ...).
    static bool IsSettings(object v) => v != null && !IsPlain(v.GetType()) && v.GetType().IsClass
        && (v.GetType().Assembly == typeof(DesktopSettingsRoundTripTests).Assembly || v.GetType().Namespace == "Morph.CSContracts.Configuration");

    static object NonDefault(Type t, object cur, string name)
    {
        var u = Nullable.GetUnderlyingType(t) ?? t;
        if (u == typeof(string)) return "s" + name;
        if (u == typeof(bool)) return !(cur is true);
        if (u == typeof(DateTime)) return new DateTime(2021, 2, 3, 4, 5, 6);
        if (u.IsEnum)
        {
            var others = Enum.GetValues(u).Cast<object>().Where(x => !Equals(x, cur)).ToList();
            return others.LastOrDefault(x => Convert.ToInt64(x) != 0) ?? others.LastOrDefault() ?? cur; // an enum of one member keeps it
        }
        return Convert.ChangeType(Convert.ToDouble(cur ?? 0) + 3, u);
    }

    // The settings of an object: (name, type, get, set) for each property and each Set/Get (or Set/Is) method pair.
    static IEnumerable<(string Name, Type Type, Func<object> Get, Action<object> Set)> Settings(object o)
    {
        var t = o.GetType();
        foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0 && p.GetMethod != null))
            yield return (p.Name, p.PropertyType, () => p.GetValue(o), p.SetMethod?.IsPublic == true ? v => p.SetValue(o, v) : null);
        foreach (var g in t.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.DeclaringType != typeof(object) && m.GetParameters().Length == 0 && m.ReturnType != typeof(void)
                     && (m.Name.StartsWith("Get") || m.Name.StartsWith("Is"))))
        {
            var name = g.Name.StartsWith("Get") ? g.Name[3..] : g.Name[2..];
            var s = t.GetMethod("Set" + name, new[] { g.ReturnType });
            yield return (name, g.ReturnType, () => g.Invoke(o, null), s == null ? null : v => s.Invoke(o, new[] { v }));
        }
    }

    static void Fill(object o, HashSet<object> seen)
    {
        if (!seen.Add(o)) return;
        foreach (var (name, type, get, set) in Settings(o).Where(s => !NotSaved.ContainsKey(s.Name)).ToList())
        {
            var cur = get();
            if (IsPlain(type)) set?.Invoke(NonDefault(type, cur, name));
            else if (cur is List<string> texts) texts.AddRange(new[] { "a" + name, "b" + name });
            else if (cur is List<int> numbers) numbers.AddRange(new[] { 11, 12 });
            else if (IsSettings(cur)) Fill(cur, seen);
        }
    }

    static void Dump(object o, string path, HashSet<object> seen, List<string> lines)
    {
        if (!seen.Add(o)) return;
        foreach (var (name, type, get, _) in Settings(o).Where(s => !NotSaved.ContainsKey(s.Name)).OrderBy(s => s.Name))
        {
            var v = get();
            if (v == null || IsPlain(v.GetType())) lines.Add($"{path}{name}={v}");
            else if (IsSettings(v)) Dump(v, path + name + ".", seen, lines);
            else if (v is IEnumerable items) lines.Add($"{path}{name}=[{string.Join(",", items.Cast<object>())}]");
        }
    }

    static object Create(Type t)
    {
        var ctor = t.GetConstructor(Type.EmptyTypes);
        if (ctor != null) return ctor.Invoke(null);
        ctor = t.GetConstructors().First(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType == typeof(string));
        return ctor.Invoke(new object[] { ctor.GetParameters()[0].HasDefaultValue ? null : "Items" }); // the default element name where there is one
    }

    // The class's own pair: the void method taking the parent element whose name starts with Save/Write, and Read/Load.
    static MethodInfo Own(Type t, params string[] prefixes) => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
        .Single(m => m.ReturnType == typeof(void) && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(XElement)
                     && prefixes.Any(m.Name.StartsWith));

    [Theory]
    [MemberData(nameof(Classes))]
    public void EachSettingIsReadBackAsSaved(string typeName)
    {
        var type = typeof(DesktopSettingsRoundTripTests).Assembly.GetType(typeName, true);
        var saved = Create(type);
        Fill(saved, new HashSet<object>(ReferenceEqualityComparer.Instance));
        var config = new XElement("Configuration");
        Own(type, "Save", "Write").Invoke(saved, new object[] { config });
        var read = Create(type);
        Own(type, "Read", "Load").Invoke(read, new object[] { XElement.Parse(config.ToString()) });

        var expected = new List<string>();
        Dump(saved, "", new HashSet<object>(ReferenceEqualityComparer.Instance), expected);
        var actual = new List<string>();
        Dump(read, "", new HashSet<object>(ReferenceEqualityComparer.Instance), actual);
        Assert.Equal(expected, actual);
    }

    // The launcher's jobs (013 ScheduledJob, one file each in its tasks repository): every setting of the job, of its
    // project or Python task, its parameters, steps, linked jobs and each kind of schedule comes back from its file as it
    // was written (RunImmediately: nothing uses, saves or reads it).
    [Fact]
    public void EachLauncherJobSettingIsReadBackAsSaved()
    {
        var schedules = new ScheduleBase[] { new NoSchedule(), new OnceSchedule(new DateTime(2031, 2, 3, 4, 5, 6)), new HourlySchedule(17),
            new DailySchedule(6, 30, new[] { true, false, true, false, true, false, true }), new ContinuousSchedule(1, 2, 20, 30, 15),
            new MonthlySchedule(MonthlyScheduleDatetable.NewByDaysOfMonth(new[] { 3, 17 }), new TimeComponent(5, 6)),
            new MonthlySchedule(MonthlyScheduleDatetable.NewByDaysOfWeek(new[] { 2, 4 }, new() { DayOfWeek.Monday }), new TimeComponent(5, 6)) };
        foreach (var kind in new[] { launcher::ScriptKind.Project, launcher::ScriptKind.PythonScript })
        foreach (var schedule in schedules)
        {
            var job = new launcher::ScheduledJob { TaskType = kind, IsDisabled = true, PromptParameters = true, CloseOnSuccess = true, ShowResultTable = true, Note = "n", Schedule = schedule };
            job.SetSpaceName("Sales");
            job.Tags.Add("finance");
            if (job.ProjectTaskDefinition is { } project) (project.ProjectPath, project.ResultTableName) = ("/jobs/sales.morph", "Totals");
            if (job.PythonTaskDefinition is { } python)
            {
                (python.ScriptPath, python.VirtualEnvPath, python.WorkingDirectory, python.Arguments) = ("/jobs/clean.py", "/venv", "/work", "-q");
                (python.PythonEnvironmentType, python.WorkingDirectoryMode, python.ConvertStdoutIntoStatusMessages) = (Morph.CSContracts.PythonEnvironmentType.VirtualEnv, launcher::ScriptLocation.Other, true);
            }
            job.Parameters.Add(kind == launcher::ScriptKind.Project // the parameters of a kind its task reads (JobParameterType)
                ? new launcher::NameValueSetting { Name = "From", Value = "2020-01-01" }
                : new launcher::TypedNameValueSetting(launcher::ValueKind.Date) { Name = "From", Value = "2020-01-01" });
            var step = new launcher::NullParameterEditor { Name = "Mail", Command = "c", Project = "p" };
            step.Parameters.Add(new CommandParameter(CommandParameterValueType.Parameter) { ParameterName = "To" });
            job.Steps.Add(step);
            job.LinkedJobs.Add(new launcher::JobEntry { Name = "Next", Command = "id" });
            var saved = job.ToXml().ToString();
            var read = new launcher::ScheduledJob();
            read.LoadXml(new launcher::LauncherJobConvertationPipeline().Convert(XDocument.Parse(saved)));

            Assert.Equal(saved, read.ToXml().ToString());
            Assert.Equal(job.TaskDefinition.GetType(), read.TaskDefinition.GetType());
        }
    }
}
