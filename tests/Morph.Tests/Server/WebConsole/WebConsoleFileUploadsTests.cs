using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Morph.CSContracts.Parameters;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.UserPermissions;
using Newtonsoft.Json.Linq;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSpaceTasksTests;

namespace Morph.Tests.Server.WebConsole;

// Uploads by upload ticket in the started program (api/v1/space/{space}/uploads): an upload context asked for a task of
// the space gets a slot for each upload parameter of the task's project (read by the space's agent); a file sent into
// that slot is kept in the context, which lists it. Handed in as the tasks tests hand them in (see WebConsoleSpaceTasksTests).
[Collection("Licensing service")]
public class WebConsoleFileUploadsTests
{
    [Fact]
    public async Task A_file_uploaded_by_ticket_into_a_task_slot_is_listed_in_its_context()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        var project = new Morph.CSContracts.Project();
        project.StartModule.Parameters.Add(new FileUploadsParameter("Invoices"));
        var projectFile = Path.Combine(systemFolder, "invoices" + Morph.CSContracts.Project.STR_FileExtension);
        project.SaveFile(projectFile);
        using var factory = WebConsoleSpaceTasksTests.Server(systemFolder);
        using var client = await SignedIn(factory, SpaceRolePermission.FilesUploadAndDelete);
        var tasks = (await TaskFeature(factory.Services)).ServerTasksRepository.SpaceTasks;
        var job = tasks.BuildEmptyJob();
        job.ProjectPath = projectFile;
        job.Parameters.Add(new JobParameter("Invoices", ""));
        tasks.AddNewJob(job);

        var created = await client.PostAsJsonAsync("/api/v1/space/default/uploads/context", new { targetType = "Task", taskId = job.ID.ToString() });
        var context = JObject.Parse(await created.Content.ReadAsStringAsync());
        var ticket = WebConsoleSignInTests.Field(context, "id");
        var slot = WebConsoleSignInTests.Field(context["slots"]![0]!, "id");
        var uploaded = await client.PostAsync($"/api/v1/space/default/uploads/context/{ticket}/slot/{slot}",
            new MultipartFormDataContent { { new StringContent("a,b"), "file", "march.csv" } });
        var read = await client.GetStringAsync("/api/v1/space/default/uploads/context/" + ticket);

        Assert.True(uploaded.IsSuccessStatusCode, await uploaded.Content.ReadAsStringAsync());
        Assert.Equal("march.csv", (string)JObject.Parse(read).SelectTokens("slots[0].files[*].originalFileName").Single());
    }
}
