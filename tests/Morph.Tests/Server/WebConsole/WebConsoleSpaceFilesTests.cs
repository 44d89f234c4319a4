using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The files of a space in the started web console: a file uploaded over the API (api/v1/space/{space}/files) lands in
// the space's public folder through the space's computing agent (the in-process agent the server starts) and is listed
// (api/v1/space/{space}/browse); the 005 server SDK client opens a session on the Default space as the engine does (no
// password: an anonymous session, then the space status) and lists its files.
[Collection("Licensing service")]
public class WebConsoleSpaceFilesTests
{
    // The program's start on a new system folder.
    private static WebApplicationFactory<Morph.Server.WebConsole.Program> Start(string systemFolder = null) =>
        new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", systemFolder ?? Directory.CreateTempSubdirectory("morph-server-").FullName).UseSetting("port", "0"));

    // The server's files go through the space's agent: the in-process agent, running once the host has started it.
    internal static async Task AgentRunning(IServiceProvider services)
    {
        var accounts = services.GetRequiredService<IRunAsAccountsManager>();
        for (var i = 0; i < 600 && (accounts.GetAll().Count == 0 || accounts.GetDefaultAgent().Status is not AgentStatus.Running); i++)
            await Task.Delay(100);
    }

    // The start's own rebuild of the service users' identities, when the Default space appears (UserAclAutoAssigner, which
    // gives the system user its role there), is done: a test that writes a role and rebuilds them waits for it first, as
    // one that read the roles before and lands after the test's rebuild would take the role's permissions away again.
    internal static async Task StartRebuiltIdentities(IServiceProvider services)
    {
        var identities = services.GetRequiredService<IEvaluatedUserIdentitiesService>();
        var defaultSpace = services.GetRequiredService<ISpacesManager>().GetDefaultSpace();
        for (var i = 0; i < 200 && identities.TryGet(WellKnownUserId.System)?.Value.effectivePermissions.HasSpaceAccess(defaultSpace) != true; i++)
            await Task.Delay(100);
    }

    // Anonymous access to the Default space: the anonymous user given a role there with the files permissions (as the
    // space's role assignments give it), and the identities of the service users rebuilt.
    internal static async Task AllowAnonymousFiles(IServiceProvider services)
    {
        await StartRebuiltIdentities(services);
        using (var scope = services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
        {
            var space = RoleScope.ForSpace("Default");
            var role = scope.RolesRepository.AddRole(new AddRoleDbCommand(RoleId.GenerateNew(), RoleType.Regular, RoleKind.Anonymous, space,
                new RoleContent("Anonymous", null, new SpaceRolePermissionsConfiguration(new[] { SpaceRolePermission.FilesDownload, SpaceRolePermission.FilesUploadAndDelete }))));
            scope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(RoleIdentity.NewUser(WellKnownUserId.Anonymous), space, new[] { role.RoleId }, DateTime.UtcNow));
            scope.Commit();
        }
        await services.GetRequiredService<IEvaluatedUserIdentitiesService>().RebuildSystemUsersAsync();
    }

    [Fact]
    public async Task A_file_uploaded_into_a_space_is_listed()
    {
        using var factory = Start();
        using var client = factory.CreateClient();
        await AllowAnonymousFiles(factory.Services);
        await AgentRunning(factory.Services);

        using var content = new MultipartFormDataContent { { new ByteArrayContent("a,b\n1,2\n"u8.ToArray()), "file", "sales.csv" } };
        var upload = await client.PostAsync("/api/v1/space/Default/files", content);
        var listing = await client.GetAsync("/api/v1/space/Default/browse");
        var body = await listing.Content.ReadAsStringAsync();

        Assert.Equal(HttpStatusCode.Created, upload.StatusCode);
        Assert.True(listing.IsSuccessStatusCode, body);
        Assert.Contains("\"sales.csv\"", body);
    }

    // The two refusals of an upload: without the files permission in the space (the anonymous user has none until a
    // role gives it) nothing is written; a second upload of a name the folder holds is a conflict (POST does not
    // replace) and leaves the first file as it was.
    [Fact]
    public async Task An_upload_is_refused_without_the_permission_and_over_an_existing_file()
    {
        using var factory = Start();
        using var client = factory.CreateClient();
        var publicFolder = factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace().SpaceSettings.PublicFolder;
        MultipartFormDataContent File(string text) => new() { { new StringContent(text), "file", "sales.csv" } };

        await AgentRunning(factory.Services);
        var refused = await client.PostAsync("/api/v1/space/Default/files", File("a"));
        Assert.False(System.IO.File.Exists(Path.Combine(publicFolder, "sales.csv")));
        await AllowAnonymousFiles(factory.Services);
        await AgentRunning(factory.Services);
        await client.PostAsync("/api/v1/space/Default/files", File("first"));
        var second = await client.PostAsync("/api/v1/space/Default/files", File("second"));

        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, second.StatusCode);
        Assert.Equal("first", System.IO.File.ReadAllText(Path.Combine(publicFolder, "sales.csv")));
    }

    [Fact]
    public async Task The_sdk_client_opens_a_session_on_a_space_and_lists_its_files()
    {
        using var factory = Start();
        factory.UseKestrel();
        factory.StartServer();
        await AllowAnonymousFiles(factory.Services);
        await AgentRunning(factory.Services);
        var publicFolder = factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace().SpaceSettings.PublicFolder;
        File.WriteAllText(Path.Combine(publicFolder, "orders.csv"), "id\n1\n");
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        using var sdk = new MorphServerApiClient(new Uri(address));

        var session = await sdk.OpenSessionAsync(new OpenSessionRequest { SpaceName = "Default" }, CancellationToken.None);
        var status = await sdk.GetSpaceStatusAsync(session, "Default", CancellationToken.None);
        var browsing = await sdk.SpaceBrowseAsync(session, "Default", "/", CancellationToken.None);

        Assert.Contains(UserSpacePermission.FilesList, status.UserPermissions);
        Assert.Contains(browsing.Files, f => f.Name == "orders.csv" && f.FileSizeBytes == 5);
    }

    // The SDK's check whether a space file exists (HEAD api/v1/space/{space}/files/{path}; the publish and the server link
    // file manager ask it before they write) finds a file whose name is not plain ASCII.
    [Fact]
    public async Task The_sdk_finds_a_space_file_whose_name_is_not_ascii()
    {
        using var factory = Start();
        factory.UseKestrel();
        factory.StartServer();
        await AllowAnonymousFiles(factory.Services);
        await AgentRunning(factory.Services);
        File.WriteAllText(Path.Combine(factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace().SpaceSettings.PublicFolder, "Umsätze.morph"), "x");
        using var sdk = new MorphServerApiClient(new Uri(factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First()));

        Assert.True(await sdk.SpaceFileExistsAsync(ApiSession.Anonymous("Default"), "Default", "/Umsätze.morph", CancellationToken.None));
    }

    // The desktop's delete of files in a server link folder (FileOperationService.DeleteFiles asks the file manager to
    // pass over a file not found): a file gone from the server is passed over, not asked about, and the others are deleted.
    [Fact]
    public async Task The_file_manager_deletes_on_the_server_link_passing_over_a_missing_file()
    {
        var (factory, systemFolder) = WebConsoleNewUserTests.Start();
        using var _ = factory;
        var (provider, space) = await WebConsoleSpacesListTests.SignedIn(factory, systemFolder);
        using var __ = provider;
        var publicFolder = factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace().SpaceSettings.PublicFolder;
        File.WriteAllText(Path.Combine(publicFolder, "orders.csv"), "id\n1\n");
        var address = new Uri(space.GetServerIdentity().ServerUrl);
        var link = new Morph.CSContracts.ServerLink.ServerLink { Host = address.Host, Port = address.Port, SelectedSpaceName = "Default" };
        var engine = new FileManagerEngine(() => new DataConnectorCollection(), NoLocationRepository.Instance, () => link, provider, null, null, new NoOpLicenseFilter());
        var location = await engine.OpenLocation(LocationType.ServerLink, CancellationToken.None);

        var result = await engine.DeleteFiles(location, new[] { "gone.csv", "orders.csv" }, OnDeletedFileNotFound.Ignore, CancellationToken.None)
            .GetCompletionTask().WaitAsync(TimeSpan.FromSeconds(20));

        Assert.Equal(FileTaskState.Completed, result.State);
        Assert.False(File.Exists(Path.Combine(publicFolder, "orders.csv")));
    }

    // The dataset export's append on the server (api/v1/space/{space}/datasetops/append/{folder}) as the extended SDK client
    // sends it: the append settings go in a form field beside the rows (the SDK names its session header by a hidden-string
    // marker: the user's token goes in the HTTP client's own headers). The new rows follow the file's rows, a new column
    // is added (the columns encrypted: a plain column's item type is named by a hidden-string marker the append can't match).
    [Fact]
    public async Task A_dataset_appended_over_the_sdk_follows_the_rows_of_the_file_on_the_server()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        using var http = factory.CreateClient();
        http.DefaultRequestHeaders.Add("X-TordaNix-Auth", await WebConsoleSharedConnectorsTests.SignIn(factory.Services, http, SpaceRolePermission.FilesUploadAndDelete));
        await AgentRunning(factory.Services);
        var encryption = new Morph.DataDrivers.Hibc.DatasetEncryptionSetting("pw");
        Field Column(string name, int from) => new(name, new UncompressedColumn(Enumerable.Range(from, 3).Select(i => Cell.NewText("c" + i)).ToArray()));
        var path = Path.Combine(factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace().SpaceSettings.PublicFolder, "orders.dset");
        var appendix = Path.GetTempFileName();
        new Morph.DataDrivers.Hibc.DatasetExportDriver(new Dataset(new[] { Column("Code", 0) }), encryption).ExportToFile(path, FileExistsOptionWithRename.Overwrite, CancellationToken.None);
        new Morph.DataDrivers.Hibc.DatasetExportDriver(new Dataset(new[] { Column("Code", 3), Column("Extra", 3) }), encryption).ExportToFile(appendix, FileExistsOptionWithRename.Overwrite, CancellationToken.None);

        var result = await new ExtendedApiEndpoints(new Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerRestClient(http, new Uri("http://localhost/"), null, default)).AppendDataset(
            ApiSession.Anonymous("Default"), "Default", "", "orders.dset", new AppendDatasetDto { AppendMode = "AddNewColumns", EncryptionMode = new EncryptionModeDto { EncryptionPassword = "pw" } },
            async (stream, token) => { await using var file = File.OpenRead(appendix); await file.CopyToAsync(stream, token); }, new ProtectionOtpToken("none", ""), CancellationToken.None);

        Assert.True(result.IsSucceed, result.Error?.Message);
        var read = Morph.DataDrivers.Hibc.HIBCDeserializer.CreateDefault("pw", new string[0]).ReadFromFile(path, CancellationToken.None).ToDataFields();
        Assert.Equal(new[] { "c0", "c1", "c2", "c3", "c4", "c5" }, read.Single(f => f.Name == "Code").Column.toSeq().Select(c => c.ToString()));
        Assert.Equal(6, read.Single(f => f.Name == "Extra").Length);
    }

    // A user finds a file by a part of its name in the folders under the one searched (api/v1/space/{space}/files-search/quick,
    // of the extensions asked for) and renames it (api/v1/space/{space}/filesops/rename); a rename onto a name the folder
    // holds is a conflict.
    [Fact]
    public async Task A_file_found_by_the_quick_search_is_renamed()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        using var http = factory.CreateClient();
        http.DefaultRequestHeaders.Add("X-TordaNix-Auth", await WebConsoleSharedConnectorsTests.SignIn(factory.Services, http, SpaceRolePermission.FilesDownload, SpaceRolePermission.FilesUploadAndDelete));
        await AgentRunning(factory.Services);
        var publicFolder = factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace().SpaceSettings.PublicFolder;
        Directory.CreateDirectory(Path.Combine(publicFolder, "2026", "june"));
        foreach (var name in new[] { "sales.csv", "2026/june/sales-eu.csv", "2026/june/sales-eu.txt", "2026/june/costs.csv" })
            File.WriteAllText(Path.Combine(publicFolder, name), "x");

        var found = await (await http.PostAsJsonAsync("/api/v1/space/Default/files-search/quick", new { LookupString = "sales", FolderPath = "2026", FileExtensions = new[] { ".csv" } })).Content.ReadAsStringAsync();
        var renamed = await http.PostAsJsonAsync("/api/v1/space/Default/filesops/rename", new { FolderPath = "2026/june", Name = "sales-eu.csv", NewName = "sales-europe.csv" });
        var conflict = await http.PostAsJsonAsync("/api/v1/space/Default/filesops/rename", new { FolderPath = "2026/june", Name = "costs.csv", NewName = "sales-europe.csv" });

        var folder = Assert.Single(Newtonsoft.Json.Linq.JObject.Parse(found)["values"]!);
        Assert.Equal("/2026/june", (string)folder["path"]);
        Assert.Equal("sales-eu.csv", (string)Assert.Single(folder["files"]!)["name"]);
        Assert.Equal(204, (int)renamed.StatusCode);
        Assert.True(File.Exists(Path.Combine(publicFolder, "2026", "june", "sales-europe.csv")));
        Assert.Equal(409, (int)conflict.StatusCode);
        Assert.True(File.Exists(Path.Combine(publicFolder, "2026", "june", "costs.csv")));
    }
}
