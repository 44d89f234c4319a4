using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// What the desktop asks the server for about itself as a device, through the extended server SDK client.
public class WebConsoleDeviceConfigurationTests
{
    // The launcher's start (013 AppState.LoadDeviceManagementConfigurationAsync) reads the outgoing SSL settings the
    // server hands its clients (api/v1/space/{space}/device-management-configuration): a new server lets wrong
    // certificates pass and every older protocol is permitted, named as the client names them (ssl30, tls10, tls11).
    // (The SDK names its session header by a hidden-string marker: the signed-in user's token goes in the HTTP
    // client's own headers.)
    [Fact]
    public async Task The_sdk_client_reads_the_device_management_configuration_of_a_space()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        var http = factory.CreateClient();
        http.DefaultRequestHeaders.Add("X-TordaNix-Auth", await WebConsoleSharedConnectorsTests.SignIn(factory.Services, http));
        var endpoints = new ExtendedApiEndpoints(new MorphServerRestClient(http, new Uri("http://localhost/"), null, null, default));

        var result = await endpoints.GetDeviceManagementConfiguration(ApiSession.Anonymous("Default"), "Default", new ProtectionOtpToken("none", ""), CancellationToken.None);

        Assert.True(result.IsSucceed, result.Error?.ToString());
        Assert.Equal("permitAll", result.Data.SslClientSettings.WrongCertificatesBehaviour);
        Assert.Equal(new[] { "ssl30", "tls10", "tls11" }, result.Data.SslClientSettings.PermittedProtocols);
    }
}
