using System.IO;
using Microsoft.Extensions.DependencyInjection;
using MorphCmd.Common.Configuration;
using MorphCmd.Common.RunOptions;
using MorphCmd.Common.Services;
using Xunit;

namespace Morph.Tests.MorphCmd;

// The licensing service is one per process: the tests that start it run one after another.
[Collection("Licensing service")]
public class ProjectRunnerLicenceTests : System.IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-cmd-run").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void A_run_without_a_licence_key_ends_in_the_licence_refusal()
    {
        var projectFile = Path.Combine(_folder, "small.morph");
        File.WriteAllText(projectFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?><project />");
        // As in a fresh process: no licensing service started yet (the runner starts it once).
        Morph.Engine.Licensing.LicensingService.CurrentService?.Value.Dispose();
        Morph.Engine.Licensing.LicensingService.CurrentService = null;
        var configuration = new ProgramConfiguration();
        var runner = new morph_cmd.ServiceCollectionBuilder(configuration).BuildServices()
            .GetRequiredService<IMorphProjectRunnerService>();
        var error = new StringWriter();
        var previous = System.Console.Error;
        System.Console.SetError(error);
        int exitCode;
        try
        {
            exitCode = runner.Run(new RunProjectOptions(projectFile, new ProjectParameterValue[0])).GetAwaiter().GetResult();
        }
        finally
        {
            System.Console.SetError(previous);
        }

        Assert.Equal(1, exitCode);
        Assert.Contains("The application is not activated by a license key.", error.ToString());
        // The licence is checked before the project is read, and the project log is written
        // beside the project file.
        Assert.True(File.Exists(projectFile + ".log"));
    }

    [Fact]
    public void A_key_file_of_a_wrong_kind_is_refused_with_its_reason()
    {
        var projectFile = Path.Combine(_folder, "small.morph");
        File.WriteAllText(projectFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?><project />");
        var keyFile = Path.Combine(_folder, "licence.txt");
        File.WriteAllText(keyFile, "not a key");
        Morph.Engine.Licensing.LicensingService.CurrentService?.Value.Dispose();
        Morph.Engine.Licensing.LicensingService.CurrentService = null;
        var configuration = new ProgramConfiguration { LicenseKeyFilePath = keyFile };
        var runner = new morph_cmd.ServiceCollectionBuilder(configuration).BuildServices()
            .GetRequiredService<IMorphProjectRunnerService>();

        Assert.Equal(1, runner.Run(new RunProjectOptions(projectFile, new ProjectParameterValue[0])).GetAwaiter().GetResult());
        // The project log tells why the key was refused, not only which key it was.
        Assert.Contains("The licence key file has a wrong extension.", File.ReadAllText(projectFile + ".log"));
    }
}
