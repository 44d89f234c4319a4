using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.RepositoryProviders;
using Xunit;
using SysStringCollection = System.Collections.Specialized.StringCollection;

namespace Morph.Tests.CSContracts;

// The commands of the command actions (chosen in an action, saved and read back by the action) and the connectors
// (saved to the connector repository and read back): each public setting of a plain kind, set to a value other
// than a fresh instance's, must read back under at least one setting of the class's switches (its bools and enums,
// each tried at every value), since many save a setting only under one of them (an authentication type).
public class CommandConnectorRoundTripTests(CommandConnectorRoundTripTests.Repository repository)
    : IClassFixture<CommandConnectorRoundTripTests.Repository>
{
    // Settings not saved on purpose: "classes | members | reason" (a class is the one read or the one declaring it).
    private static readonly string[] NotSaved =
    [
        "DataConnectorBase | DontDetachMutableState | runtime only, set by the run",
        "SQLiteDataConnector | FailIfMissing | runtime only, the connection's option",
        "SQLiteDataConnector DuckDbDataConnector | DatabaseName | derived from the file name",
        "TeradataDataConnector | DatabaseName | not used, the server URL names the database",
        "TeradataDataConnector | AuthenticationStringEncrypted | the saved text's format, always written encrypted",
        "AmazonS3DataConnector ChatGptDataConnector | ServiceUrl BaseUrl | fixed service address",
        "TableauOnlineDataConnector | Host | derived from the zone",
        "MorphServerDataConnector | AllowedIncorrectCertificateFingerprint | runtime only, from the server link",
        "TableauDataConnector TableauOnlineDataConnector QlikCloudDataConnector SalesforceDataConnector | UseMutableState | forced on by Read",
        "AzureBlobStorageDataConnector MicrosoftODataConnector BigQueryDataConnector SnowflakeDataConnector | IssueDate PrivateKeyDate | written in a format a hidden string names (a marker here)",
        "GmailDataConnector OutlookDataConnector | SmtpServerAddress SmtpEncryption SmtpPort ImapServerAddress ImapEncryption ImapPort MaxAttachmentSize | the provider's fixed servers",
    ];

    // Stand-ins for connectors that can't be resolved or read; never saved to a repository.
    private static readonly string[] StandIns = ["UnknownDataConnector", "NullDataConnector", "MissingConnector"];

    private static bool IsNotSaved(Type type, PropertyInfo p) => NotSaved.Select(x => x.Split('|')).Any(x =>
        x[1].Split(' ', StringSplitOptions.RemoveEmptyEntries).Contains(p.Name)
        && x[0].Split(' ', StringSplitOptions.RemoveEmptyEntries).Any(c => c == type.Name || c == p.DeclaringType!.Name));

    // One file repository for the class (its keys are slow to make); each connector is replaced under its Id.
    public sealed class Repository : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("morph-rt-").FullName;
        public readonly DataConnectorRepository Connectors = new();
        public Repository() => Connectors.Create(Path.Combine(_folder, "r.sqlite"), "read-pw", "write-pw");
        public void Dispose() { System.Data.SQLite.SQLiteConnection.ClearAllPools(); Directory.Delete(_folder, true); }
    }

    private static readonly DataConnectorBaseSerializer Serializer = new();
    private static readonly string WriteHash = StringUtil.GetPasswordHash("write-pw");
    private static IEnumerable<Type> Types => typeof(ActionBase).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract);
    private static ConstructorInfo CommandConstructor(Type t) => t.GetConstructors().FirstOrDefault(c =>
        c.GetParameters().Length == 1 && typeof(IActionWithCommands).IsAssignableFrom(c.GetParameters()[0].ParameterType));

    public static TheoryData<string> Classes => new(Types
        .Where(t => (CommandConstructor(t) != null && t.GetMethod("Save", [typeof(string)]) != null && !Types.Any(x => x.BaseType == t))
                    || (typeof(DataConnectorBase).IsAssignableFrom(t) && !StandIns.Contains(t.Name)))
        .Select(t => t.FullName).OrderBy(n => n));

    [Theory]
    [MemberData(nameof(Classes))]
    public void Each_setting_reads_back_as_saved(string className)
    {
        var type = typeof(ActionBase).Assembly.GetType(className)!;
        var (isConnector, ctor) = (typeof(DataConnectorBase).IsAssignableFrom(type), CommandConstructor(type));
        var actionType = ctor?.GetParameters()[0].ParameterType;
        // A command is made active in a fresh action (SetCommand), as the editors choose it, and found again in the
        // action that reads what its action saved (the property holding the command of that type).
        object CommandOf(ActionBase action) => actionType.GetProperties().OrderBy(p => p.Name != "Command")
            .Select(p => p.GetValue(action)).FirstOrDefault(v => v?.GetType() == type);
        var owners = new Dictionary<object, ActionBase>(ReferenceEqualityComparer.Instance);
        object Make()
        {
            if (isConnector) return DataConnectorBase.Create(type, Guid.NewGuid());
            var action = (ActionBase)Activator.CreateInstance(actionType)!;
            // The file transfer action takes the SCP commands under its SCP protocol.
            if (type.Name.Contains("Scp")) actionType.GetProperty("Protocol")!.SetValue(action, Enum.Parse(actionType.GetProperty("Protocol")!.PropertyType, "Scp"));
            // The older version's file commands (copy-move, rename, delete) the action doesn't take: their own pair.
            if (!Try(() => ((IActionWithCommands)action).SetCommand(type))) return ctor.Invoke([action]);
            var command = CommandOf(action);
            owners[command] = action;
            return command;
        }
        // A connector goes through the file repository in the first setting (its keys are slow) and through the
        // server repository's serializer in the others.
        object RoundTrip(object o, bool throughFile)
        {
            if (isConnector && throughFile && Try(() => repository.Connectors.Insert((DataConnectorBase)o, WriteHash, true)))
                return repository.Connectors.Select(((DataConnectorBase)o).Id);
            if (isConnector) return Serializer.ToDataConnector(Serializer.ToSerializedConnector((DataConnectorBase)o), Guid.Empty);
            if (!owners.ContainsKey(o) && Make() is var command && type.GetMethod("Save", [typeof(string)])!.Invoke(o, ["Command"]) is XElement saved)
                return type.GetMethod("Read", [typeof(XElement)])!.Invoke(command, [XElement.Parse(saved.ToString())]) ?? command;
            var action = (ActionBase)Activator.CreateInstance(actionType)!;
            action.Read(XElement.Parse(owners[o].Save("Action").ToString()));
            return CommandOf(action);
        }

        var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0
            && (p.SetMethod?.IsPublic == true || Other(p, null) is { } v && !v.GetType().IsValueType && v is not string)).ToList();
        var switches = props.Where(p => Kind(p) == typeof(bool) || Kind(p).IsEnum)
            .SelectMany(p => Kind(p) == typeof(bool) ? [(p, true), (p, false)] : Enum.GetValues(Kind(p)).Cast<object>().Distinct().Select(v => (p, v)))
            .Prepend((null, null)).ToList();
        var (fresh, tried, readBack, errors) = (Make(), new Dictionary<string, string>(), new HashSet<string>(), 0);
        // Each switch value is tried with the other settings changed (mode 0), and with the other enums kept and the
        // bools flipped (1) or on (2): some settings are saved only under two switches (an HTTP body: code and flags).
        foreach (var (sp, sv, mode) in switches.SelectMany(x => new[] { 0, 1, 2 }.Select(m => (x.Item1, x.Item2, m))))
        {
            try
            {
                var (item, values) = (Make(), new Dictionary<PropertyInfo, object>());
                foreach (var p in props)
                    if ((mode > 0 && Kind(p).IsEnum ? null : mode == 2 && Kind(p) == typeof(bool) ? true : Other(p, p.GetValue(fresh))) is { } v
                        && Try(() => Set(p, item, v))) values[p] = v;
                if (sp != null && !Try(() => sp.SetValue(item, sv))) continue;
                if (sp != null) values[sp] = sv;
                var read = RoundTrip(item, sp == null);
                foreach (var (p, v) in values.Where(x => !Same(x.Value, x.Key.GetValue(fresh)) && !IsNotSaved(type, x.Key)))
                {
                    if (p.GetValue(read) is var got && Same(v, got)) readBack.Add(p.Name);
                    else tried[p.Name] = $"{v} read back as {got ?? "null"}";
                }
            }
            catch (Exception) when (++errors < 3 * switches.Count) { } // rethrown only when every round trip threw
        }

        Assert.Empty(tried.Where(x => !readBack.Contains(x.Key)).Select(x => x.Key + ": " + x.Value));
    }

    // A connector's access date saved by a German user reads back as the same day, not with day and month swapped.
    [Fact]
    public void An_access_date_saved_in_a_german_culture_reads_back_as_saved()
    {
        var saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var connector = (DropboxDataConnector)DataConnectorBase.Create(typeof(DropboxDataConnector), Guid.NewGuid());
            connector.AccessDate = new DateTime(2021, 3, 4);
            var read = (DropboxDataConnector)Serializer.ToDataConnector(Serializer.ToSerializedConnector(connector), Guid.Empty);
            Assert.Equal(new DateTime(2021, 3, 4), read.AccessDate);
        }
        finally { CultureInfo.CurrentCulture = saved; }
    }

    // A blob storage folder upload cloned in the workbench (Clone the selected action) uploads to the container it
    // names, as the other blob storage commands' clones do.
    [Fact]
    public void A_cloned_blob_folder_upload_keeps_its_container()
    {
        var action = new AzureBlobStorageCommandAction { CommandType = AzureBlobStorageCommandType.UploadFolder };
        action.Command.UseDefaultContainer = false;
        action.Command.Container.Value = "archive";

        var clone = (AzureBlobStorageCommandAction)action.Clone();

        Assert.False(clone.Command.UseDefaultContainer);
        Assert.Equal("archive", clone.Command.Container.Value);
    }

    // An archive-issue action cloned in the workbench takes its own issue ID: an ID typed into the clone leaves the
    // original's as it was.
    [Fact]
    public void A_cloned_archive_issue_action_has_its_own_issue_id()
    {
        var action = new IssueCommandAction();
        action.CommandArchiveIssue.IssueId.Value = "1";

        ((IssueCommandAction)action.Clone()).CommandArchiveIssue.IssueId.Value = "2";

        Assert.Equal("1", action.CommandArchiveIssue.IssueId.Value);
    }

    // A Power BI export cloned in the workbench takes its own filters: a filter added to the clone leaves the
    // original's as they were, as the Tableau view download's clone does.
    [Fact]
    public void A_cloned_power_bi_export_has_its_own_filters()
    {
        var action = new PowerBiCommandAction { CommandType = PowerBiCommandType.ExportToFile };

        ((PowerBiCommandAction)action.Clone()).CommandExportToFile.Filters.Add(new PowerBiFilter());

        Assert.Empty(action.CommandExportToFile.Filters);
    }

    // A command action cloned in the workbench gives the copied commands the clone as their action, as the file and
    // storage command actions do; a command checks the columns and paths it names against its action's input.
    [Theory]
    [InlineData(typeof(CatalogCommandAction))]
    [InlineData(typeof(TableauCommandAction))]
    [InlineData(typeof(ImportZendeskAction))]
    [InlineData(typeof(QlikSenseCommandAction))]
    public void A_cloned_command_action_owns_its_commands(Type type)
    {
        var clone = ((ActionBase)Activator.CreateInstance(type)!).Clone();
        var commands = type.GetProperties().Where(p => typeof(IActionCommand).IsAssignableFrom(p.PropertyType))
            .Select(p => (IActionCommand)p.GetValue(clone)).ToList();

        Assert.NotEmpty(commands);
        Assert.All(commands, command => Assert.Same(clone, command.Action));
    }

    // A mail connector copied for a run (the desktop runs a project on a clone of its connectors) logs in with the
    // domain it names, as the mail connectors' base clone copies it.
    [Theory]
    [InlineData(typeof(OutlookDataConnector))]
    [InlineData(typeof(GmailDataConnector))]
    public void A_mail_connector_cloned_for_a_run_keeps_its_domain(Type type)
    {
        var connector = (EmailDataConnector)DataConnectorBase.Create(type, Guid.NewGuid());
        connector.Domain = "corp";

        Assert.Equal("corp", ((EmailDataConnector)new DataConnectorCollection([connector]).Clone()[0]).Domain);
    }

    // A setting without a public setter (a typified value, a list) is changed in place.
    private static void Set(PropertyInfo p, object item, object v)
    {
        if (p.SetMethod?.IsPublic == true) { p.SetValue(item, v); return; }
        var held = p.GetValue(item);
        if (held is IList list) { list.Clear(); foreach (var x in (IEnumerable)v) list.Add(x); }
        else foreach (var q in new[] { "Value", "Type" }) held.GetType().GetProperty(q)!.SetValue(held, v.GetType().GetProperty(q)!.GetValue(v));
    }

    private static Type Kind(PropertyInfo p) => Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
    private static bool Try(Action a)
    {
        try { a(); return true; } catch (Exception e) when (e is TargetInvocationException or NullReferenceException or ArgumentException) { return false; }
    }

    // A value of the setting's kind other than the fresh one; null for kinds that are not plain.
    private static object Other(PropertyInfo p, object current)
    {
        var t = Kind(p);
        if (t == typeof(string)) return "v_" + p.Name;
        if (t == typeof(bool)) return !(current is true);
        if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(decimal) || t == typeof(double))
            return Convert.ChangeType(Convert.ToDecimal(current ?? 0) + 7, t);
        if (t == typeof(DateTime) || t == typeof(Guid)) return t == typeof(Guid) ? Guid.NewGuid() : new DateTime(2021, 3, 4);
        if (t.IsEnum) return Enum.GetValues(t).Cast<object>().LastOrDefault(v => !v.Equals(current));
        if ((t == typeof(SysStringCollection) || t == typeof(StringCollection) || t == typeof(List<string>)) && Activator.CreateInstance(t) is IList list)
        { list.Add("a_" + p.Name); list.Add("b"); return list; }
        // The typified values (text, number, path, date): a value and a kind.
        var (value, kind) = (t.GetProperty("Value"), t.GetProperty("Type"));
        if (value?.PropertyType != typeof(string) || kind?.PropertyType.IsEnum != true || !kind.CanWrite
            || t.GetConstructor(Type.EmptyTypes) == null || t.GetProperty("ParameterName") != null) return null;
        var typified = Activator.CreateInstance(t);
        value.SetValue(typified, "v_" + p.Name);
        kind.SetValue(typified, Enum.GetValues(kind.PropertyType).Cast<object>().Last(v => !v.Equals(kind.GetValue(typified))));
        return typified;
    }

    private static bool Same(object a, object b)
    {
        if (a == null || b == null) return a == b;
        if (a is IEnumerable x && b is IEnumerable y && a is not string) return x.Cast<object>().SequenceEqual(y.Cast<object>());
        if (a.GetType().GetProperty("Value") is { } v && a.GetType().GetProperty("Type") is { } k && a.GetType() == b.GetType())
            return Equals(v.GetValue(a), v.GetValue(b)) && Equals(k.GetValue(a), k.GetValue(b));
        return Equals(a, b);
    }
}
