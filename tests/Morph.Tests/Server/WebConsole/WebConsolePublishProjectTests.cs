using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts;
using Morph.CSContracts.FileOrigins;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Model;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The desktop's publish of a project to a server space (010 Morph.Publish.PublishProjectDialog, whose panel
// Views.SaveToServerPanel.UploadAsync does this in this order): the connection of the selected server connector is
// opened by the connection provider (ServerConnections.GetConnectionFromConnectorAsync), does the target file exist,
// the file origin service checks the server copy against the project's origin (a project never published: nothing to ask), the project is
// written to memory and uploaded into the space's folder (replacing a file of that name), the project's origin is
// fetched from the space's listing, and the tasks that run it are validated. The space's file list then shows it.
[Collection("Licensing service")]
public class WebConsolePublishProjectTests
{
    [Fact]
    public async Task A_published_project_is_uploaded_into_the_space_and_listed()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName).UseSetting("port", "0"));
        factory.UseKestrel();
        factory.StartServer();
        await WebConsoleSpaceFilesTests.AllowAnonymousFiles(factory.Services);
        await WebConsoleSpaceFilesTests.AgentRunning(factory.Services);
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        using var provider = new ServerConnectionProvider(new InMemoryPersistentSessionRepository(), NoPersistentAuthenticator.Instance,
            NoAutoSignInMigrationRepository.Instance);
        var connector = new MorphServerDataConnector { ServerUrl = address, Space = "Default", AuthenticationType = MorphServerAuthenticationType.SpacePassword };
        var project = new Project();
        project.StartModule.Groups[0].Tables.Add(new Table("Sales"));
        string fileName = "Sales" + Project.STR_FileExtension, fullPath = "/" + fileName;
        var context = new FileOriginService.ServerContext();
        context.SetServerUrl(address);
        context.SetSpaceName("Default");
        var originService = new FileOriginService();
        var connection = await provider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), CancellationToken.None);
        var (sdk, session, space) = (connection.ApiClient, connection.ApiSession, connection.SpaceName);

        bool existed = await sdk.SpaceFileExistsAsync(session, space, fullPath, CancellationToken.None);
        var state = await originService.CheckProjectAsync(sdk, session, space, project.FileOrigin, context, fullPath, CancellationToken.None);
        using (var memoryStream = new MemoryStream())
        {
            project.SaveStream(memoryStream, false);
            memoryStream.Seek(0, SeekOrigin.Begin);
            await sdk.SpaceUploadDataStreamAsync(session, space, new SpaceUploadDataStreamRequest
            {
                DataStream = memoryStream, FileName = fileName, FileSize = memoryStream.Length, OverwriteExistingFile = true, ServerFolder = "/"
            }, CancellationToken.None);
        }
        project.FileOrigin = await originService.FetchOriginAsync(sdk, session, context, fullPath, CancellationToken.None);
        var validation = await sdk.ValidateTasksAsync(session, space, fullPath, CancellationToken.None);
        var browsing = await sdk.SpaceBrowseAsync(session, space, "/", CancellationToken.None);

        Assert.False(existed);
        Assert.IsType<ProcessingState.IdleState>(state);
        Assert.Empty(validation.FailedTasks);
        Assert.Contains(browsing.Files, f => f.Name == fileName && f.FileSizeBytes > 0);
        Assert.Equal(fileName, Assert.IsType<FileOrigin.Linked>(project.FileOrigin).ProjectPath.TrimStart('/', '\\'));
    }
}
