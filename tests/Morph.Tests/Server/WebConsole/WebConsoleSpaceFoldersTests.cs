using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models.UserPermissions;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The folders of a space's file manager in the started web console: an empty folder is deleted
// (api/v1/space/{space}/foldersops/delete), an upload into a folder that is not there is answered 404, and the file
// picker opens a subfolder of the public folder and keeps to it.
[Collection("Licensing service")]
public class WebConsoleSpaceFoldersTests
{
    private static WebApplicationFactory<Morph.Server.WebConsole.Program> Start() =>
        new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName).UseSetting("port", "0")
            .ConfigureServices(services => services.AddSingleton<Microsoft.AspNetCore.Hosting.IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));

    [Fact]
    public async Task An_empty_folder_of_a_space_is_deleted()
    {
        using var factory = Start();
        using var client = factory.CreateClient();
        await WebConsoleSpaceFilesTests.AllowAnonymousFiles(factory.Services);
        await WebConsoleSpaceFilesTests.AgentRunning(factory.Services);
        var folder = Path.Combine(factory.Services.GetRequiredService<ISpacesManager>().GetSpace("Default").SpaceSettings.PublicFolder, "old");
        Directory.CreateDirectory(folder);

        var delete = await client.PostAsJsonAsync("/api/v1/space/Default/foldersops/delete", new { FolderPath = "/old" });

        Assert.Equal(HttpStatusCode.NoContent, delete.StatusCode);
        Assert.False(Directory.Exists(folder));
    }

    // A folder created (its name's trailing blanks dropped; a second one of that name is a conflict when asked to fail)
    // and renamed (api/v1/space/{space}/foldersops/create and rename).
    [Fact]
    public async Task A_folder_of_a_space_is_created_and_renamed()
    {
        using var factory = Start();
        using var client = factory.CreateClient();
        await WebConsoleSpaceFilesTests.AllowAnonymousFiles(factory.Services);
        await WebConsoleSpaceFilesTests.AgentRunning(factory.Services);
        var publicFolder = factory.Services.GetRequiredService<ISpacesManager>().GetSpace("Default").SpaceSettings.PublicFolder;

        var created = await client.PostAsJsonAsync("/api/v1/space/Default/foldersops/create", new { FolderPath = "/", FolderName = "reports " });
        var again = await client.PostAsJsonAsync("/api/v1/space/Default/foldersops/create", new { FolderPath = "/", FolderName = "reports", FailIfExists = true });
        var renamed = await client.PostAsJsonAsync("/api/v1/space/Default/foldersops/rename", new { FolderPath = "/", Name = "reports", NewName = "archive" });

        Assert.Equal(HttpStatusCode.NoContent, created.StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, renamed.StatusCode);
        Assert.Equal(new[] { Path.Combine(publicFolder, "archive") }, Directory.GetDirectories(publicFolder));
    }

    [Fact]
    public async Task An_upload_into_a_missing_folder_is_not_found()
    {
        using var factory = Start();
        using var client = factory.CreateClient();
        await WebConsoleSpaceFilesTests.AllowAnonymousFiles(factory.Services);
        await WebConsoleSpaceFilesTests.AgentRunning(factory.Services);

        using var content = new MultipartFormDataContent { { new ByteArrayContent("a,b\n1,2\n"u8.ToArray()), "file", "sales.csv" } };
        var upload = await client.PostAsync("/api/v1/space/Default/files/nowhere", content);

        Assert.Equal(HttpStatusCode.NotFound, upload.StatusCode);
    }

    // The listing of a folder two levels down names each folder of its way from the space's root, one by one.
    [Fact]
    public async Task A_subfolder_listing_names_its_way_from_the_root()
    {
        using var factory = Start();
        using var client = factory.CreateClient();
        await WebConsoleSpaceFilesTests.AllowAnonymousFiles(factory.Services);
        await WebConsoleSpaceFilesTests.AgentRunning(factory.Services);
        Directory.CreateDirectory(Path.Combine(factory.Services.GetRequiredService<ISpacesManager>().GetSpace("Default").SpaceSettings.PublicFolder, "a", "b"));

        var body = await client.GetStringAsync("/api/v1/space/Default/browse/a/b");

        Assert.Contains("\"navigationChain\":[{\"name\":\"a\"", body);
        Assert.Contains("{\"name\":\"b\"", body);
    }

    // The file picker (api/v1/filepicker/jstreelist, as the console's tree posts it) over the space's locations: a
    // selected file in a subfolder of the public folder opens its branch, and the subfolder opens.
    [Fact]
    public async Task The_file_picker_opens_a_subfolder_of_the_public_folder()
    {
        using var factory = Start();
        using var client = factory.CreateClient();
        var token = await WebConsoleSharedConnectorsTests.SignIn(factory.Services, client, SpaceRolePermission.TasksSeeAndRun);
        await WebConsoleSpaceFilesTests.AgentRunning(factory.Services);
        var sub = Path.Combine(factory.Services.GetRequiredService<ISpacesManager>().GetSpace("Default").SpaceSettings.PublicFolder, "sub");
        Directory.CreateDirectory(sub);
        File.WriteAllText(Path.Combine(sub, "sales.csv"), "a\n1\n");
        Task<HttpResponseMessage> Pick(string id, string selected) => client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/v1/filepicker/jstreelist")
        {
            Headers = { { "Cookie", "X-TordaNix-Auth=" + token } },
            Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["scope"] = "spacelocation_any_file", ["spaceid"] = "Default", ["id"] = id, ["selected"] = selected }),
        });

        var tree = await (await Pick("#", Path.Combine(sub, "sales.csv"))).Content.ReadAsStringAsync();
        var opened = await Pick(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sub)), "");
        var openedBody = await opened.Content.ReadAsStringAsync();

        Assert.Contains("\"text\":\"sales.csv\"", tree);
        Assert.Contains("\"text\":\"sub\",", tree);
        Assert.True(opened.IsSuccessStatusCode, openedBody);
        Assert.Contains("\"text\":\"sales.csv\"", openedBody);
    }

    // The file picker's public folder scope opens a subfolder of the public folder, but not a folder beside it whose
    // name starts with the public folder's name.
    [Fact]
    public async Task The_file_picker_keeps_to_the_public_folder()
    {
        using var factory = Start();
        using var client = factory.CreateClient();
        var token = await WebConsoleSharedConnectorsTests.SignIn(factory.Services, client, SpaceRolePermission.TasksSeeAndRun);
        await WebConsoleSpaceFilesTests.AgentRunning(factory.Services);
        var publicFolder = Path.TrimEndingDirectorySeparator(factory.Services.GetRequiredService<ISpacesManager>().GetSpace("Default").SpaceSettings.PublicFolder);
        Directory.CreateDirectory(Path.Combine(publicFolder, "sub"));
        File.WriteAllText(Path.Combine(publicFolder, "sub", "sales.csv"), "a\n1\n");
        Directory.CreateDirectory(publicFolder + "-old");
        File.WriteAllText(Path.Combine(publicFolder + "-old", "old.csv"), "a\n1\n");
        async Task<string> Open(string folder) => await (await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/v1/filepicker/jstreelist")
        {
            Headers = { { "Cookie", "X-TordaNix-Auth=" + token } },
            Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["scope"] = "spacelocation_public_folder", ["spaceid"] = "Default", ["id"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(folder)) }),
        })).Content.ReadAsStringAsync();

        Assert.Contains("\"text\":\"sales.csv\"", await Open(Path.Combine(publicFolder, "sub")));
        Assert.DoesNotContain("old.csv", await Open(publicFolder + "-old"));
    }
}
