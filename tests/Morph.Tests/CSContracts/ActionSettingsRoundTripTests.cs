using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Conditions;
using Xunit;

namespace Morph.Tests.CSContracts;

/// Every built action with a public parameterless constructor: each plain setting (text, flag, number, enum,
/// TypifiedText/Number, StringCollection) set to a non-default value is read back after Save and Read (the path a
/// project takes when it is saved and opened again). A setting saved only in some mode is tried with each value of
/// the action's other flags and enums (one or two at a time).
public class ActionSettingsRoundTripTests
{
    // Settings not saved on purpose ("Member" for every action, "Action.Member" for one).
    static readonly Dictionary<string, string> NotSaved = new()
    {
        ["ArePropertiesValid"] = "validation result, computed again",
        ["IsVisited"] = "dependency-graph walk state",
        ["IsEdited"] = "editor state; Read sets it",
        ["ModificationState"] = "editor state",
        ["EnabledState"] = "only the persistent Disabled state is saved",
        ["SecondTableExists"] = "computed at save from the resolved SecondTable",
        ["BreakpointAction.MustBreak"] = "run state; on load taken from BreakOnProjectOpening",
        ["BreakpointAction.WasBumpedInto"] = "run state",
        ["CallPythonAction.ExpectsOutput"] = "run-time flag; nothing saves or reads it",
        ["CallPythonAction.TestFlag"] = "run-time flag; nothing saves or reads it",
        ["DeriveTableAction.IsConditionFailed"] = "run result",
        ["IterateWebRequestAction.FieldName"] = "saved under three switches at once (body method, File body, upload as is)",
        ["IterateWebRequestAction.UseFileParameters"] = "saved under three switches at once (body method, File body, upload as is)",
        ["PowerBiCommandAction.Library"] = "nothing uses, saves or reads it",
        ["SkipOnConditionInAnotherTableAction.ShouldSkipNext"] = "run result",
        ["TeamsBotAction.Msal"] = "token cache, copied by Clone only",
        ["ToDoAction.DocumentationRowNumber"] = "set while documentation is generated",
    };

    // Actions whose save or read of default settings throws for a reason left as it is.
    static readonly Dictionary<string, string> Left = new()
    {
        ["FillGapsAction"] = "obfuscated literal XML names in the first commit (not valid names)",
        ["FillRightAction"] = "obfuscated literal XML names in the first commit (not valid names)",
        ["FilterByTypeAction"] = "obfuscated literal XML names in the first commit (not valid names)",
        ["FilterMinMaxAction"] = "obfuscated literal XML names in the first commit (not valid names)",
        ["ImportWebApiAction"] = "its URL parameter list is named 'Type of input' (not an XML name)",
        ["WebRequestAction"] = "hidden-string markers: Save and ReadOverride take names from different table indices",
    };

    public static IEnumerable<object[]> Actions() =>
        typeof(ActionBase).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && t.IsPublic && typeof(ActionBase).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null && !Left.ContainsKey(t.Name))
            .OrderBy(t => t.Name).Select(t => new object[] { t.FullName });

    static bool IsPlain(Type t)
    {
        var u = Nullable.GetUnderlyingType(t) ?? t;
        return u == typeof(string) || u.IsPrimitive || u == typeof(decimal) || u.IsEnum || u == typeof(DateTime) || u == typeof(Guid)
               || u == typeof(TypifiedText) || u == typeof(TypifiedNumber) || u == typeof(StringCollection);
    }

    static void SetNonDefault(PropertyInfo p, object target)
    {
        var u = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
        object cur = p.GetValue(target), v;
        if (cur is TypifiedText tt && p.SetMethod?.IsPublic != true) { tt.Value = "t" + p.Name; tt.Type = TypifiedTextType.Parameter; return; }
        if (cur is TypifiedNumber tn && p.SetMethod?.IsPublic != true) { tn.Value = "n" + p.Name; tn.Type = TypifiedNumberType.Parameter; return; }
        if (cur is StringCollection sc && p.SetMethod?.IsPublic != true) { sc.Add("a" + p.Name); sc.Add("b" + p.Name); return; }
        if (u == typeof(string)) v = "s" + p.Name;
        else if (u == typeof(bool)) v = !(cur is true);
        else if (u.IsEnum)
        {
            var others = Enum.GetValues(u).Cast<object>().Where(x => !Equals(x, cur)).ToList();
            v = others.LastOrDefault(x => Convert.ToInt64(x) != 0) ?? others.LastOrDefault() ?? cur;
        }
        else if (p.Name == "BatchSize") v = Convert.ChangeType(Equals(cur, 1000) ? 100 : 1000, u); // sizes the readers accept
        else if (u.IsPrimitive || u == typeof(decimal)) v = Convert.ChangeType(Convert.ToDouble(cur ?? 0) + 3, u);
        else if (u == typeof(DateTime)) v = new DateTime(2021, 2, 3, 4, 5, 6);
        else if (u == typeof(Guid)) v = new Guid("0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0");
        else if (u == typeof(TypifiedText)) v = new TypifiedText("t" + p.Name, TypifiedTextType.Parameter);
        else if (u == typeof(TypifiedNumber)) v = new TypifiedNumber("n" + p.Name, TypifiedNumberType.Parameter);
        else v = new StringCollection("a" + p.Name, "b" + p.Name);
        p.SetValue(target, v);
    }

    static string Show(object v) => v switch
    {
        null => "null",
        TypifiedText t => $"{t.Type}:{t.Value}",
        TypifiedNumber n => $"{n.Type}:{n.Value}",
        StringCollection s => "[" + string.Join(",", s) + "]",
        _ => v.ToString(),
    };

    static ActionBase SaveAndRead(ActionBase a)
    {
        var text = a.Save(a.GetType().Name).ToString();
        var b = ActionBase.Create(a.GetType().Name); // as ActionCollection.Read makes it from the element name
        b.Read(XElement.Parse(text));
        return b;
    }

    [Theory]
    [MemberData(nameof(Actions))]
    public void EachSettingIsReadBackAsSaved(string typeName)
    {
        var type = typeof(ActionBase).Assembly.GetType(typeName);
        var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetMethod?.IsPublic == true && p.GetIndexParameters().Length == 0 && IsPlain(p.PropertyType))
            .ToList();
        var settable = props.Where(p => p.SetMethod?.IsPublic == true || p.PropertyType == typeof(TypifiedText)
                                        || p.PropertyType == typeof(TypifiedNumber) || p.PropertyType == typeof(StringCollection)).ToList();
        var switches = settable.Where(p => p.SetMethod?.IsPublic == true && (p.PropertyType.IsEnum || p.PropertyType == typeof(bool)))
            .SelectMany(p => (p.PropertyType == typeof(bool) ? new object[] { true, false } : Enum.GetValues(p.PropertyType).Cast<object>()).Select(v => (p, v)))
            .ToList();
        var lost = new List<string>();
        var inputCount = ((ActionBase)Activator.CreateInstance(type)).InputCount;
        foreach (var p in settable)
        {
            if (NotSaved.ContainsKey(p.Name) || NotSaved.ContainsKey(type.Name + "." + p.Name)) continue;
            if (p.Name == nameof(ActionBase.SecondTableName) && inputCount != 2) continue; // saved for two-input actions only
            var contexts = new List<(PropertyInfo, object)[]> { Array.Empty<(PropertyInfo, object)>() };
            contexts.AddRange(switches.Where(s => s.p != p).Select(s => new[] { s }));
            contexts.AddRange(from s1 in switches from s2 in switches
                              where s1.p != p && s2.p != p && string.CompareOrdinal(s1.p.Name, s2.p.Name) < 0
                              select new[] { s1, s2 });
            string first = null;
            foreach (var context in contexts)
            {
                var a = (ActionBase)Activator.CreateInstance(type);
                try
                {
                    foreach (var (sp, sv) in context) sp.SetValue(a, sv);
                    SetNonDefault(p, a);
                }
                catch (TargetInvocationException) { continue; } // a switch combination the setters refuse
                var saved = Show(p.GetValue(a));
                string read;
                try { read = Show(p.GetValue(SaveAndRead(a))); }
                catch (Exception ex) { read = "throws " + ex.GetType().Name + ": " + ex.Message; }
                if (read == saved) { first = null; break; }
                first ??= $"{p.Name}: saved {saved}, read {read}";
            }
            if (first != null) lost.Add(first);
        }
        Assert.Empty(lost);
    }
    // The condition trees of the database actions (their filters) save and read through their own Save and Read: a group
    // with a nested group and a token of each condition kind, with every plain setting of the items, the conditions and
    // their values set, reads back to the XML it was saved as.
    [Fact]
    public void A_condition_tree_reads_back_as_saved()
    {
        var root = new ConditionGroup(ConditionGroupType.Or) { IsNegated = true, Note = "n" };
        root.AddGroup(new ConditionGroup());
        foreach (var type in typeof(ConditionBase).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(ConditionBase).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
        {
            var condition = (ConditionBase)Activator.CreateInstance(type);
            foreach (var o in type.GetProperties().Where(p => p.PropertyType == typeof(ConditionValue)).Select(p => p.GetValue(condition)).Append(condition))
                foreach (var p in o.GetType().GetProperties().Where(p => p.SetMethod?.IsPublic == true && p.GetIndexParameters().Length == 0 && IsPlain(p.PropertyType)))
                    SetNonDefault(p, o);
            root.AddToken(new ConditionToken(new ConditionColumn("c", "C", "[a] + 1", DbColumnType.Number), condition) { IsNegated = true, Note = type.Name });
        }
        var saved = new ConditionTree { Root = root }.Save("Conditions").ToString();
        var read = new ConditionTree();
        read.Read(XElement.Parse(saved));
        Assert.Equal(saved, read.Save("Conditions").ToString());
    }

    // An iterate web request that posts a JSON body of name/value pairs (its list named "Form property", saved under
    // its XML-encoded name) reads back with its pairs.
    [Fact]
    public void An_iterate_web_request_reads_back_its_json_pairs()
    {
        var a = new IterateWebRequestAction { Method = WebRequestMethod.Post, BodyType = IterateWebRequestBodyType.Json };
        a.Json.Add(new TypifiedTextPair());
        a.Json[0].Item1.Value = "id";

        var read = (IterateWebRequestAction)SaveAndRead(a);

        Assert.Equal("id", Assert.Single(read.Json).Item1.Value);
    }

    // A web API import with a URL parameter (its pairs' parts named "Display name" and "Value") is saved and read back.
    [Fact]
    public void A_web_api_import_reads_back_its_url_parameters()
    {
        var a = new ImportWebApiAction();
        a.UrlParameters.Add(new TypifiedTextPair());
        a.UrlParameters[0].Item1.Value = "id";

        var read = (ImportWebApiAction)SaveAndRead(a);

        Assert.Equal("id", Assert.Single(read.UrlParameters).Item1.Value);
    }
}
