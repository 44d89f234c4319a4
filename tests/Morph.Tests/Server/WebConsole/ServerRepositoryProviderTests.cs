using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.MorphServer;
using Morph.DataDrivers.RepositoryProviders;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The desktop's shared connector repository on a server space (DataConnectorRepositoryManager.Connect(serverLink):
// RepositoryProviderFactory.Create(space, the connection provider)): a connector added through it is saved in the
// space of the started server (api/v1/space/{space}/connectors) and a second provider of the same space lists it.
public class ServerRepositoryProviderTests
{
    // What the desktop's client cannot say here: its protection token (ExtendedMorphServerApiClient: the namespace and
    // the file name stand in the place of its type and value) and its client id (ExtendedMorphSdkGlobalConfigurator:
    // a hidden string) are not what the server takes. The requests get the headers a current desktop sends (as
    // WebConsoleSharedConnectorsTests sends them) before the server reads them.
    internal sealed class DesktopClientHeaders : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextStep) =>
            {
                context.Request.Headers["X-Protection-Otp-Type"] = "StaticV1";
                context.Request.Headers["X-Protection-Otp-Value"] = "<protection-otp-value>";
                context.Request.Headers["X-Client-Id"] = "Desktop/5.9.9";
                context.Request.Headers["X-Client-Sdk"] = "Sdk/5.9.9";
                return nextStep(context);
            });
            next(app);
        };
    }

    // The extended client sends no session token (its header name is a hidden string, StringResolver.Lookup, whose
    // marker the server does not read): its calls are the anonymous user's, given a role in the Default space that
    // reads and edits its connectors, as the space's role assignments give it.
    internal static async Task AllowAnonymousConnectors(IServiceProvider services)
    {
        await WebConsoleSpaceFilesTests.StartRebuiltIdentities(services);
        using (var scope = services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
        {
            var space = RoleScope.ForSpace("Default");
            var role = scope.RolesRepository.AddRole(new AddRoleDbCommand(RoleId.GenerateNew(), RoleType.Regular, RoleKind.Anonymous, space,
                new RoleContent("Anonymous", null, new SpaceRolePermissionsConfiguration(new[] { SpaceRolePermission.RepositoryReadConnectors, SpaceRolePermission.RepositoryCreateEditDeleteConnectors }))));
            scope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(RoleIdentity.NewUser(WellKnownUserId.Anonymous), space, new[] { role.RoleId }, DateTime.UtcNow));
            scope.Commit();
        }
        await services.GetRequiredService<IEvaluatedUserIdentitiesService>().RebuildSystemUsersAsync();
    }

    // The desktop's connections to the server, with the session it keeps for it (an anonymous one), which a provider opens
    // its connection with.
    internal static async Task<ServerConnectionProvider> AnonymousConnections(ServerSpaceIdentifier space)
    {
        var sessions = new InMemoryPersistentSessionRepository();
        var connections = new ServerConnectionProvider(sessions, NoPersistentAuthenticator.Instance, new NoAutoSignInMigrationRepository());
        using (var client = connections.CreateStandaloneClient(space.GetServerIdentity()))
            await sessions.PersistSessionAsync(await client.OpenAnonymousSessionAsync(CancellationToken.None), space.GetServerIdentity(), CancellationToken.None);
        return connections;
    }

    [Fact]
    public async Task A_connector_saved_into_a_server_space_is_listed_back()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-repository-").FullName).UseSetting("port", "0")
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, DesktopClientHeaders>()));
        factory.UseKestrel();
        factory.StartServer();
        await AllowAnonymousConnectors(factory.Services);
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http"));
        var space = ServerSpaceIdentifier.PersistentOrAnonymous(address, "Default", null);
        using var connections = await AnonymousConnections(space);

        var connector = (TableauDataConnector)DataConnectorBase.Create(typeof(TableauDataConnector), Guid.NewGuid());
        connector.Name = "Sales db";
        using var repository = RepositoryProviderFactory.Create(space, connections);
        repository.AddConnector(connector, CancellationToken.None);

        using var other = RepositoryProviderFactory.Create(space, connections);
        var listed = other.GetDataConnectorCollectionDirect(null, CancellationToken.None);

        Assert.IsType<RepositoryProviderState.Success>(repository.State);
        Assert.Equal("Sales db", listed.Single(c => c.Id == connector.Id).Name);
    }

    // A connector of the server space changed and then deleted through the desktop's provider (its V6 calls, which carry
    // the connector's save token): the change is listed by a second provider, and the delete leaves none.
    [Fact]
    public async Task A_connector_of_a_server_space_is_changed_and_deleted_through_the_provider()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-repository-").FullName).UseSetting("port", "0")
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, DesktopClientHeaders>()));
        factory.UseKestrel();
        factory.StartServer();
        await AllowAnonymousConnectors(factory.Services);
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http"));
        var space = ServerSpaceIdentifier.PersistentOrAnonymous(address, "Default", null);
        using var connections = await AnonymousConnections(space);
        var connector = (TableauDataConnector)DataConnectorBase.Create(typeof(TableauDataConnector), Guid.NewGuid());
        connector.Name = "Sales db";
        using var repository = RepositoryProviderFactory.Create(space, connections);
        repository.AddConnector(connector, CancellationToken.None);
        var kept = repository.GetDataConnectorCollectionDirect(null, CancellationToken.None).Single(c => c.Id == connector.Id);
        string[] Listed() { using var other = RepositoryProviderFactory.Create(space, connections); return other.GetDataConnectorCollectionDirect(null, CancellationToken.None).Select(c => c.Name).ToArray(); }

        kept.Name = "Sales db 2";
        repository.UpdateConnector(kept, CancellationToken.None);
        var changed = Listed();
        repository.DropConnector(kept, CancellationToken.None);

        Assert.Equal(new[] { "Sales db 2" }, changed);
        Assert.Empty(Listed());
    }
}
