using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The web console starts from its Program on the system folder given by --sysfolder and answers HTTP.
public class WebConsoleStartTests
{
    [Fact]
    public async Task The_server_starts_on_its_system_folder_and_answers_http()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = new StartedWebConsole()
            .WithWebHostBuilder(host => host.UseSetting("sysfolder", systemFolder));
        using var client = factory.CreateClient();

        var response = await client.GetAsync("/status/page");

        Assert.True(File.Exists(Path.Combine(systemFolder, "config", "settings.xml")));
        Assert.True(Directory.Exists(Path.Combine(systemFolder, "Spaces", "Default", "Tasks")));
        // The status page is what the server shows while it is not ready: always 503, with its page.
        Assert.Equal(503, (int)response.StatusCode);
        Assert.Contains("<html", await response.Content.ReadAsStringAsync());
    }

    // Without --sysfolder the system folder is the one the TORDANIX_SYSFOLDER variable of the server's environment names.
    [Fact]
    public void The_server_starts_on_the_system_folder_of_its_environment_variable()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        System.Environment.SetEnvironmentVariable("TORDANIX_SYSFOLDER", systemFolder);
        try
        {
            using var factory = new StartedWebConsole();
            using var client = factory.CreateClient();

            Assert.True(File.Exists(Path.Combine(systemFolder, "config", "settings.xml")));
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("TORDANIX_SYSFOLDER", null);
        }
    }
}
