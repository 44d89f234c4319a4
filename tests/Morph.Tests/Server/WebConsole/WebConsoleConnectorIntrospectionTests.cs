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
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The tables and columns of a space's shared database connector over HTTP, as a querybook reads them: a SQLite
// connector of the Default space (whose catalog is switched on), read by a user whose role opens querybooks.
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
        var token = await SignIn(services, client);

        var tables = await client.SendAsync(WebConsoleSignInTests.Get("/api/v1/space/default/connectors/Sales/tables", token));
        var tablesBody = await tables.Content.ReadAsStringAsync();
        var columnsBody = await (await client.SendAsync(WebConsoleSignInTests.Get("/api/v1/space/default/connectors/Sales/columns?table=orders", token)))
            .Content.ReadAsStringAsync();

        Assert.True(tables.IsSuccessStatusCode, tablesBody);
        Assert.Contains("\"orders\"", tablesBody);
        Assert.Contains("\"amount\"", columnsBody);
        Assert.Contains("\"Number\"", columnsBody);
    }

    // Alice, given a role in the Default space that opens querybooks and runs their queries, signed in through the API.
    private static async Task<string> SignIn(IServiceProvider services, System.Net.Http.HttpClient client)
    {
        var passwordHash = WebConsoleSignInTests.CreateUser(services, "Alice", "s3cret-pw");
        using (var scope = services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
        {
            var space = RoleScope.ForSpace("Default");
            var role = scope.RolesRepository.AddRole(new AddRoleDbCommand(RoleId.GenerateNew(), RoleType.Regular, RoleKind.UserDefined, space,
                new RoleContent("Analysts", null, new SpaceRolePermissionsConfiguration(new[] { SpaceRolePermission.QuerybooksOpenAndRunQueries }))));
            var alice = scope.UsersRepository.GetByUserName(UserName.FromString("Alice")).Value.UserId;
            scope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(RoleIdentity.NewUser(alice), space, new[] { role.RoleId }, DateTime.UtcNow));
            scope.Commit();
        }
        var nonce = await WebConsoleSignInTests.Nonce(client);
        var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { UserName = "alice", Password = WebConsoleSignInTests.HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        return WebConsoleSignInTests.Field(await WebConsoleSignInTests.Json(login), "Token");
    }
}
