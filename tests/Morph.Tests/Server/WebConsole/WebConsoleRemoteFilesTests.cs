using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.FileManager;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;
using Newtonsoft.Json.Linq;
using Xunit;
using File = System.IO.File;

namespace Morph.Tests.Server.WebConsole;

// The remote files managers of a space: the space's own (api/v1/space/{space}/filemanager, 024
// SpaceRemoteFilesManagerApiController) over the space's connectors, and a board section's (024
// BoardFileManagerApiController) over the space's public folder or a connector.
public class WebConsoleRemoteFilesTests
{
    private static async Task<(WebApplicationFactory<Morph.Server.WebConsole.Program> Factory, HttpClient Client, string Token)> Server(params SpaceRolePermission[] permissions)
    {
        var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-remote-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        var client = factory.CreateClient();
        return (factory, client, await WebConsoleSharedConnectorsTests.SignIn(factory.Services, client, permissions));
    }

    // The remote locations a user may open are the space's connectors the file manager handles (an Azure blob container
    // here), listed with their kind.
    [Fact]
    public async Task The_spaces_connectors_are_listed_as_remote_locations()
    {
        var (factory, client, token) = await Server(SpaceRolePermission.RepositoryReadConnectors, SpaceRolePermission.RepositoryCreateEditDeleteConnectors, SpaceRolePermission.RemoteFilesLocationsAccess);
        using var _ = factory;
        using var __ = client;
        var connector = new AzureBlobStorageDataConnector { Name = "Blobs", AuthenticationType = AzureBlobStorageAuthenticationType.ContainerSas, SasUrl = "http://127.0.0.1:9/box?sv=2020-08-04&sr=c&sp=racwdl&sig=abc" };
        await client.SendAsync(WebConsoleSharedConnectorsTests.Request(HttpMethod.Post, token, "6.1", JsonContent.Create(new
            { connector.Id, ConnectorData = new { Class = "AzureBlobStorageDataConnector", Name = "Blobs", ProjectVersion = "1", XmlValue = connector.Save("AzureBlobStorageDataConnector").ToString() } })));

        var listed = await client.SendAsync(WebConsoleSignInTests.Get("/api/v1/space/Default/filemanager/connectors", token));

        Assert.True(listed.IsSuccessStatusCode, await listed.Content.ReadAsStringAsync());
        Assert.Contains("\"Blobs\"", await listed.Content.ReadAsStringAsync());
    }

    // A file uploaded with the board file manager's POST (KeepBoth) into a public-folder section, onto a name its folder
    // holds, through the program's file manager service as the controller calls it (the boards, whose section the
    // controller reads first, need the catalog's licence): both files are kept, the upload under a free name.
    [Fact]
    public async Task A_file_uploaded_onto_an_existing_name_is_kept_beside_it()
    {
        var (factory, client, _) = await Server();
        using var __ = factory;
        using var ___ = client;
        var space = factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace();
        File.WriteAllText(Path.Combine(space.SpaceSettings.PublicFolder, "report.csv"), "old");
        var section = new FileManagerSessionContext(space, FileManagerSessionKey.ForPublicFolder(Guid.NewGuid(), Guid.NewGuid()), new FileManagerLocationDescriptor.PublicFolder());

        await factory.Services.GetRequiredService<IFileManagerService>().UploadFile(new InitiatorContext(null, null, null, null, null, null, null), section, "",
            new MemoryStream(new byte[] { (byte)'n', (byte)'e', (byte)'w' }), "report.csv", OnUploadedFileExists.KeepBoth, CancellationToken.None);

        Assert.Equal("old", File.ReadAllText(Path.Combine(space.SpaceSettings.PublicFolder, "report.csv")));
        Assert.Equal("new", File.ReadAllText(Path.Combine(space.SpaceSettings.PublicFolder, "report (2).csv")));
    }

    // A board section's file manager reads the board first, which needs the catalog: without a licence its upload
    // answers the catalog's refusal.
    [Fact]
    public async Task The_board_file_manager_answers_the_catalog_licence_refusal()
    {
        var (factory, client, token) = await Server(SpaceRolePermission.BoardsSee, SpaceRolePermission.FilesUploadAndDelete);
        using var _ = factory;
        using var __ = client;

        var uploaded = await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, $"/api/v1/space/Default/boards/item/{Guid.NewGuid()}/sections/{Guid.NewGuid()}/file-manager/files?tabId={Guid.NewGuid()}")
        {
            Headers = { { "X-TordaNix-Auth", token }, { "X-Files-Size", "3" } },
            Content = new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 1, 2, 3 }), "file", "report.csv" } },
        });

        Assert.Contains("license doesn't allow Catalog", await uploaded.Content.ReadAsStringAsync());
    }
}
