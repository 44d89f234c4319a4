using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The input dataset of a catalog run (api/v1/space/{space}/catalog/input-dataset): the desktop's computation monitor
// (005 ComputationMonitor) uploads it through the extended server SDK client before it starts a catalog item that
// takes one, and the start carries the ticket the server gives back. (The SDK names its session header by a
// hidden-string marker: the signed-in user's token goes in the HTTP client's own headers.)
public class WebConsoleCatalogInputDatasetTests
{
    private static async Task<(WebApplicationFactory<Morph.Server.WebConsole.Program>, ExtendedApiEndpoints)> Server()
    {
        var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        var http = factory.CreateClient();
        http.DefaultRequestHeaders.Add("X-TordaNix-Auth", await WebConsoleSharedConnectorsTests.SignIn(factory.Services, http,
            SpaceRolePermission.FilesUploadAndDelete, SpaceRolePermission.FilesDownload));
        return (factory, new ExtendedApiEndpoints(new MorphServerRestClient(http, new Uri("http://localhost/"), null, null, default)));
    }

    [Fact]
    public async Task An_uploaded_input_dataset_gets_a_ticket()
    {
        var (factory, endpoints) = await Server();
        using var _ = factory;

        var result = await endpoints.UploadInputDataset(ApiSession.Anonymous("Default"), "Default", new ProtectionOtpToken("none", ""),
            new MemoryStream(new byte[] { 1, 2, 3, 4 }), "data.hibc", null, CancellationToken.None);

        Assert.True(result.IsSucceed, result.Error?.ToString());
        Assert.False(string.IsNullOrEmpty(result.Data.Ticket));
    }

    // The computation dialog's input from a file of the space (010 ComputationDialog): the file is staged on the agent
    // that runs the space's computations.
    [Fact]
    public async Task A_space_file_becomes_an_input_dataset_with_a_ticket()
    {
        var (factory, endpoints) = await Server();
        using var _ = factory;
        await WebConsoleSpaceFilesTests.AgentRunning(factory.Services);
        File.WriteAllBytes(Path.Combine(factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace().SpaceSettings.PublicFolder, "orders.hibc"), new byte[] { 1, 2, 3 });

        var result = await endpoints.CreateInputDatasetFromSpaceFile(ApiSession.Anonymous("Default"), "Default", new ProtectionOtpToken("none", ""),
            "orders.hibc", CancellationToken.None);

        Assert.True(result.IsSucceed, result.Error?.ToString());
        Assert.False(string.IsNullOrEmpty(result.Data.Ticket));
        Assert.Equal(3, result.Data.EstimatedSize);
    }
}
