using System;
using System.IO;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The shared connectors of a space over HTTP: the tables and columns of a database connector as a querybook reads them
// (a SQLite connector of the Default space, whose catalog is switched on, read by a user whose role opens querybooks),
// and where a connector is used.
public class WebConsoleConnectorIntrospectionTests
{
    [Fact]
    public async Task The_tables_and_columns_of_a_database_connector_are_listed()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var services = factory.Services;
        var spaces = services.GetRequiredService<ISpacesManager>();
        var space = spaces.GetSpace("Default");
        var features = space.SpaceFeatures.Clone();
        features.SetDataCatalog(new DataCatalogFeatureConfiguration(SpaceFeatureToggle.Enabled));
        await spaces.UpdateSpaceAsync(new SpaceSaveConfigurationRequest("Default", null, null, features));
        var sqlite = new SQLiteDataConnector { Name = "Sales", FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite") };
        sqlite.Create();
        sqlite.ExecuteNonQuery("CREATE TABLE orders (id INTEGER, amount REAL, note TEXT)");
        var data = new Morph.DataDrivers.RepositoryProviders.Model.SerializedConnectorData
            { Class = nameof(SQLiteDataConnector), Name = sqlite.Name, ProjectVersion = 1, XmlValue = sqlite.Save(nameof(SQLiteDataConnector)).ToString() };
        var initiator = services.GetRequiredService<IInitiatorContextFactory>().ForSystemModule<WebConsoleConnectorIntrospectionTests>();
        Assert.True(services.GetRequiredService<ISpaceSharedConnectorsService>().CreateConnector(space,
            new SharedConnectorCreateRequest(data, "alice", FSharpOption<string>.None, Guid.NewGuid()), initiator).IsOk);
        var token = await SignIn(services, client, SpaceRolePermission.QuerybooksOpenAndRunQueries);

        var tables = await client.SendAsync(WebConsoleSignInTests.Get("/api/v1/space/default/connectors/Sales/tables", token));
        var tablesBody = await tables.Content.ReadAsStringAsync();
        var columnsBody = await (await client.SendAsync(WebConsoleSignInTests.Get("/api/v1/space/default/connectors/Sales/columns?table=orders", token)))
            .Content.ReadAsStringAsync();

        Assert.True(tables.IsSuccessStatusCode, tablesBody);
        Assert.Contains("\"orders\"", tablesBody);
        Assert.Contains("\"amount\"", columnsBody);
        Assert.Contains("\"Number\"", columnsBody);
    }

    // A task of the Default space whose poller trigger reads a shared connector: the usages of that connector list it.
    [Fact]
    public async Task The_usages_of_a_shared_connector_list_the_poller_of_a_task()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var feature = FSharpOption<IComposedServerTaskFeature>.None;
        for (var i = 0; i < 100 && feature == null; i++, await Task.Delay(50))
            feature = factory.Services.GetRequiredService<ISpaceTasksService>().TryGetComposedServerTaskFeature("Default");
        var tasks = feature.Value.ServerTasksRepository.SpaceTasks;
        var job = tasks.BuildEmptyJob();
        tasks.AddNewJob(job);
        var poller = new FakePollerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(job.ID)), TriggerSwitch.Enabled,
            FSharpOption<string>.None, TaskTimeSpan.NewSeconds(60), ConnectorName.FromString("Orders api"),
            new FakePollerFilter(new FilterOptionalStringValue(FSharpOption<string>.None, false)), DocumentVersion.NewDocumentVersion("1"));
        await feature.Value.TriggersCoordinator.CreateTrigger(job, poller, System.Threading.CancellationToken.None);
        tasks.UpdateJob(job);
        var token = await SignIn(factory.Services, client, SpaceRolePermission.RepositoryReadConnectors);

        var used = await client.SendAsync(WebConsoleSignInTests.Get("/api/v1/space/default/web-connectors/Orders api/usages", token));
        var usedBody = await used.Content.ReadAsStringAsync();
        var unusedBody = await (await client.SendAsync(WebConsoleSignInTests.Get("/api/v1/space/default/web-connectors/Sales db/usages", token)))
            .Content.ReadAsStringAsync();

        Assert.True(used.IsSuccessStatusCode, usedBody);
        Assert.Contains(poller.Id.AsString(), usedBody);
        Assert.DoesNotContain(poller.Id.AsString(), unusedBody);
    }

    // Alice, given a role in the Default space with the permission, signed in through the API.
    private static async Task<string> SignIn(IServiceProvider services, System.Net.Http.HttpClient client, SpaceRolePermission permission)
    {
        var passwordHash = WebConsoleSignInTests.CreateUser(services, "Alice", "s3cret-pw");
        using (var scope = services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
        {
            var space = RoleScope.ForSpace("Default");
            var role = scope.RolesRepository.AddRole(new AddRoleDbCommand(RoleId.GenerateNew(), RoleType.Regular, RoleKind.UserDefined, space,
                new RoleContent("Analysts", null, new SpaceRolePermissionsConfiguration(new[] { permission }))));
            var alice = scope.UsersRepository.GetByUserName(UserName.FromString("Alice")).Value.UserId;
            scope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(RoleIdentity.NewUser(alice), space, new[] { role.RoleId }, DateTime.UtcNow));
            scope.Commit();
        }
        var nonce = await WebConsoleSignInTests.Nonce(client);
        var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { UserName = "alice", Password = WebConsoleSignInTests.HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        return WebConsoleSignInTests.Field(await WebConsoleSignInTests.Json(login), "Token");
    }
}
