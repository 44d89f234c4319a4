using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Tableau;
using Morph.Tests.Server.WebConsole;
using Tableau.HyperAPI;
using Xunit;
using static Morph.Tests.Engine.ConnectorRunnerTests;

namespace Morph.Tests.Engine;

// Steps whose host is a stand-in that refuses (stubs/): the dispatch reaches it and the run ends in its refusal.
[Collection("Licensing service")]
public class RefusingHostRunnerTests
{
    // Export to a Tableau Hyper file: the driver writes the listed columns through the Hyper API, whose stand-in
    // starts no Hyper server (hyper.exe, which the writer looks for beside the drivers, is an empty file here).
    [Fact]
    public void Tableau_export_to_a_hyper_file_ends_in_the_hyper_refusal()
    {
        string hyperExe = Path.Combine(Path.GetDirectoryName(typeof(TableauExportDriver).Assembly.Location)!, "hyper.exe");
        string target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".hyper");
        File.WriteAllBytes(hyperExe, []);
        try
        {
            var tableau = new ExportTableauAction { Mode = TableauExportMode.File, UseHyper = true, FileName = new TypifiedPath(target, false) };
            tableau.Columns.Add(new ExportColumn("Id", Morph.DataServices.ColumnType.Number));
            var context = Place(tableau, null, null);

            var error = Assert.Throws<HyperException>(() => DispatchedRunnerTests.Dispatch(tableau, context));

            Assert.StartsWith("The Hyper database server is not available", error.Message);
            Assert.False(File.Exists(target));
        }
        finally
        {
            File.Delete(hyperExe);
        }
    }

    // Incoming webhooks, receive: the messages are asked of the server the connector names (the started web console),
    // which, its gateway set up, asks the webhook gateway through its client, whose stand-in has no gateway to reach.
    [Fact]
    public void Incoming_webhooks_receive_ends_in_the_gateway_refusal_of_the_server()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-webhooks-").FullName;
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", systemFolder).UseSetting("port", "0")
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, ServerRepositoryProviderTests.DesktopClientHeaders>()));
        factory.UseKestrel();
        factory.StartServer();
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http"));
        var (gateway, gatewayUrl) = Listen();
        using var _ = gateway;
        factory.Services.GetRequiredService<Morph.Server.FSLogic.IWebHookGatewaySettingResolver>().Update(new Morph.Server.FSLogic.SaveWebHookGatewaySettingsRequest(
            FSharpOption<Uri>.Some(new Uri(gatewayUrl)), FSharpOption<string>.Some("tenant-1"), null));
        var webhooks = new IncomingWebhooksAction();
        webhooks.CommandReceive.MaxMessages = 5;
        webhooks.CommandReceive.RequestBody = true;
        var context = Place(webhooks, webhooks, new WebhookEndpointDataConnector { ServerUrl = address, WebhookId = "wh-1", WebhookSecretKey = "secret" });

        var error = Assert.ThrowsAny<Exception>(() => DispatchedRunnerTests.Dispatch(webhooks, context));

        Assert.Equal("No webhook gateway configured: the gateway clients are not available here", error.Message);
    }
}
