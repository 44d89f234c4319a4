using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Interfaces;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The folders of a space's file manager in the started web console: an empty folder is deleted
// (api/v1/space/{space}/foldersops/delete), and an upload into a folder that is not there is answered 404.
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
}
