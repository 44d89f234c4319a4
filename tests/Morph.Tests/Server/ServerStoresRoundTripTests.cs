using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.BusinessLogic.Authentication.Entra;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Boards.Serializer;
using Morph.Server.BusinessLogic.Boards.Text;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Xunit;

namespace Morph.Tests.Server;

/// The server's saved state, each store through its own save and read: an object with non-default values in every
/// setting is read back with the same public values, but for a short list of members not saved on purpose.
public class ServerStoresRoundTripTests
{
    // Members not saved on purpose ("Type.Member").
    static readonly Dictionary<string, string> NotSaved = new()
    {
        ["ServerJob.Status"] = "run state", ["ServerJob.StatusText"] = "run state", ["ServerJob.LastRunSession"] = "run state",
        ["ServerJob.Errors"] = "run state", ["ServerJob.OnSuccess"] = "run callbacks", ["ServerJob.OnFailure"] = "run callbacks",
        ["ServerJob.ScheduledTime"] = "computed again from the schedule", ["ServerJob.NextRunText"] = "computed again from the schedule",
    };

    static string Show(object v, int depth = 0)
    {
        if (v == null) return "null";
        var t = v.GetType();
        if (v is string || t.IsPrimitive || t.IsEnum || v is decimal || v is Guid || v is DateTime || v is TimeSpan || v is Uri) return v.ToString();
        if (depth > 6) return "...";
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(FSharpOption<>)) return "Some(" + Show(t.GetProperty("Value").GetValue(v), depth + 1) + ")";
        if (v is IEnumerable e) return "[" + string.Join(", ", e.Cast<object>().Select(x => Show(x, depth + 1))) + "]";
        var props = t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).OrderBy(p => p.Name);
        return t.Name + "{" + string.Join("; ", props.Select(p => p.Name + "=" + Show(p.GetValue(v), depth + 1))) + "}";
    }

    static void AssertReadBack(object saved, object read)
    {
        var lost = saved.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0 && !NotSaved.ContainsKey(saved.GetType().Name + "." + p.Name))
            .Select(p => (p.Name, s: Show(p.GetValue(saved)), r: Show(p.GetValue(read)))).Where(x => x.s != x.r)
            .Select(x => $"{x.Name}: saved {x.s}, read {x.r}").ToList();
        Assert.True(lost.Count == 0, string.Join("\n", lost));
    }

    [Fact]
    public void A_task_file_reads_back_as_saved()
    {
        var job = new ServerJob
        {
            ProjectPath = "in/orders.morph", Note = "nightly", PromptParameters = true, GenerateReport = true, CloseOnSuccess = true,
            ShowResultTable = true, ResultTableName = "Totals", IsGetTriggerEnabled = true,
            Schedule = new DailySchedule(5, 30, new[] { false, true, false, true, false, false, true }),
            TaskRunTimeLimit = new TaskRunTimeFailAfter(TaskTimeSpan.NewMinutes(20)),
            RetryOnFailure = new NTimesEqualIntervalRetry(3, TaskTimeSpan.NewSeconds(40)),
            DiagnosticLog = DiagnosticLog.NewFlushInfoFile("/logs/orders.log"),
            SimultaneousRuns = SimultaneousRuns.NewNoMoreThan(2), Group = JobGroupName.NewFromNullableString("Finance"),
            Owner = FSharpOption<OwnerRef>.Some(new OwnerRef(UserId.FromString("usr_1"), UserName.FromString("ann"), "Ann")),
        };
        job.Parameters.Add(new JobParameter("Region", "North", "sales region"));
        job.Disable();
        job.triggers = new TriggerSourceConfiguration[]
        {
            new SchedulerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(job.ID)), TriggerSwitch.Disabled,
                FSharpOption<string>.Some("hourly"), new HourlySchedule(15), DocumentVersion.NewDocumentVersion("v3")),
        };

        var read = new ServerJob();
        read.LoadXml(XDocument.Parse(job.ToXml().ToString()));

        AssertReadBack(job, read);
    }

    [Fact]
    public void Identity_provider_settings_read_back_as_saved()
    {
        var all = new ConfigurableCredentialsBase[]
        {
            new ActiveDirectoryConnectionSettings { Name = "Corporate directory", IsEnabled = false, Server = "dc1", UserLogin = "svc", Password = "pw" },
            new IntIdPSettings { IsEnabled = false, IsAdminLockApplicable = false, AdminLockThreshold = 4, GenericUserLockThreshold = 6, PasswordHistoryCheckDepth = 2 },
            new OpenIdCredentials(IdPId.FromString("idp_keycloak"))
            {
                Name = "Keycloak", ClientId = "c1", ClientSecret = "s1", RedirectHost = "host", RedirectPort = FSharpOption<int>.Some(8443), RedirectUseSSL = true,
                AuthorityUrl = new Uri("https://id.example.org/realms/a"), GraphType = OpenIdGraphType.KeycloakAdminApi, PkceMethod = PkceMethod.Plain,
            },
            new EntraCredentials(IdPId.FromString("idp_entra")) { Name = "Entra", ClientId = "c2", ClientSecret = "s2", RedirectHost = "h2", TenantId = Guid.NewGuid() },
        };
        var factory = new IdPProvidersFactory(new ServiceCollection().BuildServiceProvider());
        foreach (var credentials in all)
            AssertReadBack(credentials, factory.CreateCredentials(XDocument.Parse(credentials.ToXml().ToString())));
    }

    [Fact]
    public void A_drive_mapped_with_another_account_reads_back_with_it()
    {
        // The server settings file as the settings manager writes and reads it; the drive mapping manager maps the
        // settings' drives again at start with the account read back.
        var settings = new ServerSettings(Path.GetTempPath()) { ProductId = "p" };
        settings.MappedDriveSettings.Add(new MappedDriveConfig("S:", @"\\files\sales", NetworkDriveAuthentication.NewUserCredentials(@"corp\svc", "pw")));

        var read = ServerSettings.ReadFromXml(XDocument.Parse(settings.ToXml().ToString()), Path.GetTempPath()).MappedDriveSettings.Single();

        Assert.Equal(NetworkDriveAuthentication.NewUserCredentials(@"corp\svc", "pw"), read.Authentication);
    }

    [Fact]
    public void Api_and_OData_endpoint_files_read_back_as_saved()
    {
        var changed = new ApiEndpointDocumentInfoEditor(new DateTime(2021, 2, 3, 4, 5, 6, DateTimeKind.Utc));
        var api = new ApiServerEndpointConfiguration(new ApiServerEndpointDefinition(ApiEndpointId.GenerateNew(), "orders", "orders/{id}"),
            CustomApiEndpointToggle.Disabled, new ApiEndpointHandlerConfiguration(Array.Empty<HttpActionMethodBindingConfiguration>(),
                FSharpOption<string>.Some("api/orders.morph")), DocumentVersion.NewDocumentVersion("dv_1"), changed);
        AssertReadBack(api, ApiServerEndpointConfiguration.FromDocument(XDocument.Parse(api.ToDocument().ToString()), "orders"));

        var odata = new ODataEndpointConfiguration(new ODataEndpointDefinition(ODataEndpointId.GenerateNew(), "stock", "stock"),
            CustomApiEndpointToggle.Disabled, "data/stock.csv", new[] { new ODataColumn("Sku", "String") }, DocumentVersion.NewDocumentVersion("dv_2"), changed);
        AssertReadBack(odata, ODataEndpointConfiguration.FromDocument(XDocument.Parse(odata.ToDocument().ToString()), "stock"));
    }

    [Fact]
    public void A_board_text_section_reads_back_as_saved()
    {
        // The board's sections column as the boards repository writes and reads it; a text section's height in lines
        // is a number with a fraction (the board DTO's Height is a double).
        var text = new TextSection { DisplayName = "Intro", HideTitle = true, Content = "Weekly sales", ContentFormat = TextSectionContentFormat.Html, Height = 2.5 };

        var read = BoardEntitySerializer.DeserializeSections(BoardEntitySerializer.SerializeSections(new[] { text }).ToString()).Single();

        AssertReadBack(text, read);
    }

    [Fact]
    public void An_issue_custom_property_keeps_its_name_from_the_request_to_the_answer()
    {
        // A custom property sent with a new issue (the SDK client sends its name and text) as the issues controller
        // maps it, saved and read by the catalog's issues repository, and mapped to the console's answer again.
        var folder = Directory.CreateTempSubdirectory("morph-catalog-").FullName;
        var issues = new CatalogRepository(Path.Combine(folder, "catalog"), new ServerSpaceSetting(Path.Combine(folder, "repository.xml"), folder, folder)).GetIssuesRepository();
        var request = Morph.Server.WebConsole.DtoBuilders.V1.IssuesDtoBuilder.ToCreateIssueRequest(new Morph.Server.Dto.Boards.CreateIssueRequestDto
            { CustomProperties = [new() { Type = "Text", Name = "Severity", Text = "High" }] }, "ann", null);
        var id = Guid.NewGuid();
        issues.Create(id, new IssueEntity { BoardId = Guid.NewGuid(), Slug = "OPS-1", IssueType = new IssueTypeEntity { Id = "BUG" }, State = new IssueStateEntity { Id = "NOA" },
            SystemState = new IssueSystemState.ActiveState(), CustomProperties = request.CustomProperties });

        var answered = Morph.Server.WebConsole.DtoBuilders.V1.IssuesDtoBuilder.ToDto(issues.Get(id)!).CustomProperties.Single();

        Assert.Equal(("Severity", "High"), (answered.Name, answered.Text));
    }

    [Fact]
    public void An_issue_patch_that_sets_the_assignee_id_reassigns_the_issue()
    {
        // The issues controller's patch starts from the stored issue (its assignee by user name) and applies the request's
        // JSON patch; a new assignee id in the patch is the one the update takes.
        var patch = new Microsoft.AspNetCore.JsonPatch.JsonPatchDocument<Morph.Server.Dto.Boards.UpdateIssueRequestDto>().Replace(d => d.Assignee.Id, "u2");
        var start = new Morph.Server.Dto.Boards.UpdateIssueRequestDto { Assignee = new Morph.Server.Dto.Boards.IssueSetAssigneeDto { UserName = "ann" } };

        var patched = Morph.Server.WebConsole.DtoBuilders.V1.IssuesDtoBuilder.ApplyPatchDoc(start, patch, new Microsoft.AspNetCore.Mvc.ModelBinding.ModelStateDictionary());

        Assert.Equal(("u2", (string?)null), (patched.Assignee.Id, patched.Assignee.UserName));
    }

    [Fact]
    public void A_catalog_item_in_a_folder_reads_back_as_saved()
    {
        // The space's catalog as the catalog services open it (the step after the licence check): a folder, an item
        // without tags or related items in it, read back.
        var folder = Directory.CreateTempSubdirectory("morph-catalog-").FullName;
        var catalog = new CatalogRepository(Path.Combine(folder, "catalog"), new ServerSpaceSetting(Path.Combine(folder, "repository.xml"), folder, folder));
        var sales = catalog.CreateDirectory("Sales", null, "ann");

        var orders = catalog.CreateItem(new CatalogEntity { DisplayName = "Orders", Type = CatalogEntityType.ComputedDataset, ProjectPath = "orders.morph" }, sales.Id, "ann");
        var read = catalog.Get(orders.Id);

        Assert.Equal(@"Sales\Orders", read.FullPath);
        Assert.Equal(sales.Id, read.ParentId);
        Assert.Empty(read.Tags);
        Assert.Empty(read.RelatedEntities);
    }

    [Fact]
    public void A_catalog_of_an_older_version_takes_the_later_migrations_once()
    {
        // A space's catalog as a version of 2024-01 left it (boards and issues, none of the later columns, indexes or
        // history rows), opened twice as the catalog services open it: the issue slugs are renumbered per board, the
        // counters and snooze dates filled, and the second opening changes nothing.
        var folder = Directory.CreateTempSubdirectory("morph-catalog-").FullName;
        CatalogRepository Open() => new(Path.Combine(folder, "catalog"), new ServerSpaceSetting(Path.Combine(folder, "repository.xml"), folder, folder));
        var catalog = Open();
        var ops = Guid.NewGuid();
        catalog.GetBoardsRepository().Create(ops, new BoardEntity { DisplayName = "Ops", Code = "OPS" });
        foreach (var n in new[] { 7, 9 })
            catalog.GetIssuesRepository().Create(Guid.NewGuid(), new IssueEntity { BoardId = ops, Slug = "OPS-" + n, IssueType = new IssueTypeEntity { Id = "BUG" },
                State = new IssueStateEntity { Id = "NOA" }, SystemState = new IssueSystemState.SnoozedState { RevivalDateUTC = DateTime.UtcNow.AddDays(1) } });
        using (var db = new System.Data.SQLite.SQLiteConnection("Data Source=" + catalog.DatabasePath))
        {
            db.Open();
            var downgrade = new System.Data.SQLite.SQLiteCommand("DROP INDEX Issues_SystemStateDate_Index; ALTER TABLE Issues DROP COLUMN SystemStateDate; ALTER TABLE Issues DROP COLUMN LogicalClock;" +
                " ALTER TABLE Boards DROP COLUMN IssueCounter; DROP INDEX Issues_Slug_BoardId_Index; DROP TABLE QuerybookQueries; DROP TABLE Querybooks;" +
                " DELETE FROM MigrationHistory WHERE MigrationId >= @from", db);
            downgrade.Parameters.AddWithValue("@from", "2024-06");
            downgrade.ExecuteNonQuery();
        }

        foreach (var next in new[] { 3, 4 })
        {
            var reopened = Open();
            var issues = reopened.GetIssuesRepository().GetIssuesForBoard(ops, true, true, true, null, 10);
            Assert.Equal(new[] { "A-1", "A-2" }, issues.Select(i => i.Slug).OrderBy(x => x));
            Assert.Equal(2, reopened.GetIssuesRepository().CountIssuesForBoard(ops, false, false, true));
            Assert.Equal(next, reopened.GetBoardsRepository().CreateNextIssueNumber(ops, default));
        }
    }
}
