using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.Engine;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Tests.Server.WebConsole;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Engine;

// The server command (MorphServerCommandAction) as the dispatch runs it, against the started web console: the
// connector names the console's address and its Default space, signed in anonymously.
[Collection("Licensing service")]
public class MorphServerCommandRunnerTests
{
    // Run task waits for the task's run: it starts the task (POST computations/start/task with the task's id), polls the
    // computation until it is finished, reads its result and acknowledges it. The server's run stops at its licence
    // refusal (no licence key here), so the step fails naming the task, with the server's error beside it.
    [Fact]
    public async Task Run_task_waits_for_the_tasks_result_and_fails_with_the_errors_of_its_run()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-srvcmd-").FullName;
        var requests = new WebConsoleSdkWireTests.Requests();
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", systemFolder).UseSetting("port", "0")
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter>(requests)));
        factory.UseKestrel();
        factory.StartServer();
        await WebConsoleSdkWireTests.AnonymousTaskUser(factory.Services);
        var defaultSpace = factory.Services.GetRequiredService<ISpacesManager>().GetSpace("Default");
        var security = defaultSpace.SpaceSecurity.Clone();
        security.SetUnsignedProjectsAllowance(true); // the project saved here carries no signature
        defaultSpace.SetSpaceSecurity(security);
        var project = Path.Combine(systemFolder, "nightly" + Project.STR_FileExtension);
        new Project().SaveFile(project);
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http"));
        using var http = new HttpClient { BaseAddress = new Uri(address) };
        var taskId = (string)JObject.Parse(await (await http.PostAsJsonAsync("/api/v1/space/default/tasks", new { projectFile = project })).Content.ReadAsStringAsync())["id"]!;
        var action = new MorphServerCommandAction { CommandType = MorphServerCommandType.RunTask };
        action.CommandRunTask.Task = new Morph.CSContracts.Commands.MorphServerTask { Type = MorphServerTaskType.List, Id = Guid.Parse(taskId) };
        var context = Place(action, address);

        var error = await Assert.ThrowsAsync<AggregateException>(() => Task.Run(() => DispatchedRunnerTests.Dispatch(action, context)));

        var failures = error.Flatten().InnerExceptions;
        Assert.Contains(failures, e => e.Message == "The task \"nightly\" has run with errors. Please check the task logs for details.");
        Assert.StartsWith("The licence key file does not hold a readable licence key.", Assert.Single(failures.OfType<TaskException>().Single().Errors).Message);
        var paths = requests.Seen.Select(r => r.Path.ToString()).ToArray();
        Assert.Contains("/api/v1/space/Default/computations/start/task", paths);
        Assert.Contains(paths, p => p.StartsWith("/api/v1/space/Default/workflows-result/") && p.EndsWith("/ack"));
    }

    // List files reads the server folder's files into the step's columns, named after the columns asked for.
    [Fact]
    public async Task List_files_gives_the_files_of_the_server_folder_as_rows()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-srvcmd-").FullName).UseSetting("port", "0"));
        factory.UseKestrel();
        factory.StartServer();
        await WebConsoleSpaceFilesTests.AllowAnonymousFiles(factory.Services);
        await WebConsoleSpaceFilesTests.AgentRunning(factory.Services);
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http"));
        using var http = new HttpClient { BaseAddress = new Uri(address) };
        using var content = new MultipartFormDataContent { { new ByteArrayContent("a,b\n1,2\n"u8.ToArray()), "file", "sales.csv" } };
        (await http.PostAsync("/api/v1/space/Default/files", content)).EnsureSuccessStatusCode();
        var action = new MorphServerCommandAction { CommandType = MorphServerCommandType.ListFiles };
        action.CommandListFiles.Columns = new FileColumnCollection { FileColumn.FileNameWithPath, FileColumn.Size };
        var context = Place(action, address);

        var result = await Task.Run(() => DispatchedRunnerTests.Dispatch(action, context));

        Assert.Equal(new[] { "File name with full path", "Size" }, result.Fields.Select(f => f.Name));
        Assert.Equal(new[] { Morph.FSContracts.Cell.NewText("/sales.csv"), Morph.FSContracts.Cell.NewNumber(8m) }, result.Fields.Select(f => f[0]));
    }

    // Rename file onto a name the folder holds, with overwrite, of a file that is not there (missing files let pass):
    // the file at the new name is moved aside for the rename and gets its name back when there is nothing to rename.
    [Fact]
    public async Task Rename_of_a_missing_file_onto_an_existing_one_keeps_the_existing_file()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-srvcmd-").FullName).UseSetting("port", "0"));
        factory.UseKestrel();
        factory.StartServer();
        await WebConsoleSpaceFilesTests.AllowAnonymousFiles(factory.Services);
        await WebConsoleSpaceFilesTests.AgentRunning(factory.Services);
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http"));
        var publicFolder = factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace().SpaceSettings.PublicFolder;
        File.WriteAllText(Path.Combine(publicFolder, "sales.csv"), "a,b\n1,2\n");
        var action = new MorphServerCommandAction { CommandType = MorphServerCommandType.RenameFile };
        action.CommandRenameFile.OldFilePath = new TypifiedText(TypifiedTextType.Text) { Value = "/sales-old.csv" };
        action.CommandRenameFile.NewName = new TypifiedText(TypifiedTextType.Text) { Value = "sales.csv" };
        action.CommandRenameFile.FileExistsOption = FileExistsOption.Overwrite;
        action.CommandRenameFile.FileNotFoundOption = FileNotFoundOption.None;
        var context = Place(action, address);

        await Task.Run(() => DispatchedRunnerTests.Dispatch(action, context));

        Assert.Equal(new[] { "sales.csv" }, Directory.GetFiles(publicFolder).Select(Path.GetFileName));
        Assert.Equal("a,b\n1,2\n", File.ReadAllText(Path.Combine(publicFolder, "sales.csv")));
    }

    // The step placed as ConnectorRunnerTests.Place places it, run as morph-cmd runs a project (a client that is no
    // server: the driver gets no server execution context).
    private static EvaluationContext Place(MorphServerCommandAction action, string address)
    {
        var placed = ConnectorRunnerTests.Place(action, action,
            new MorphServerDataConnector { ServerUrl = address, Space = "Default", AuthenticationType = MorphServerAuthenticationType.SpacePassword });
        return new EvaluationContext(placed.Model, new RunSessionConfig(placed.RunSessionConfig.SharedConnectorSet, null,
            EngineClient.NewCLW(new RunEnv(null)), null, null, null), System.Threading.CancellationToken.None, null, "test");
    }
}
