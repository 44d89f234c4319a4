using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.Encryption;
using Morph.Server.FSLogic.Interfaces;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The webhook gateway key pairs of the started program, kept in the server vault: a generated pair
// exported, removed and imported again is back under its hash; an export whose public key was changed is refused.
// Over the administration API the same: the first administrator (signed in through the rescue login, which the export
// asks for) exports a pair the server generated, removes it and imports the exported file again.
public class WebConsoleGatewayKeystoreTests
{
    [Fact]
    public void An_exported_key_pair_imports_back_and_a_changed_one_is_refused()
    {
        using var factory = new StartedWebConsole()
            .WithWebHostBuilder(host => host.UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-keys-").FullName));
        using var client = factory.CreateClient();
        var keystore = factory.Services.GetRequiredService<IWebhookGatewayKeystore>();

        var hash = keystore.GenerateNew().PublicKeyHash;
        var exported = keystore.Export(hash).ResultValue.Bytes;
        keystore.Remove(hash);
        Assert.Empty(keystore.GetKeyPairs());

        var imported = keystore.Import(new MemoryStream(exported));
        Assert.Equal(hash, imported.ResultValue.PublicKeyHash);
        Assert.Equal(hash, keystore.GetKeyPairs().Single().PublicKeyHash);

        var other = keystore.Export(keystore.GenerateNew().PublicKeyHash).ResultValue.Bytes;
        var otherPublicKey = System.Xml.Linq.XDocument.Parse(Encoding.UTF8.GetString(other)).Root!.Element("PublicKey")!.Value;
        var changed = System.Xml.Linq.XDocument.Parse(Encoding.UTF8.GetString(exported));
        changed.Root!.Element("PublicKey")!.Value = otherPublicKey;
        Assert.True(keystore.Import(new MemoryStream(Encoding.UTF8.GetBytes(changed.ToString()))).IsError);
    }

    [Fact]
    public async Task The_first_administrator_exports_a_key_pair_over_the_api_and_imports_it_back()
    {
        var (factory, systemFolder) = WebConsoleNewUserTests.Start();
        using (factory)
        using (var client = WebConsoleNewUserTests.Tcp(factory))
        using (var admin = WebConsoleNewUserTests.AdminSocket(systemFolder))
        {
            var token = await WebConsoleNewUserTests.Administrator(client, admin);
            const string path = "/api/v1/admin/gateway/configuration/";
            await client.SendAsync(WebConsoleNewUserTests.Post(token, path + "generateKeyPair", new { }));
            var id = Field((await Json(await client.SendAsync(Get(path + "keypairs", token))))["values"]![0]!, "keyPairId");

            var exported = await client.SendAsync(WebConsoleNewUserTests.Post(token, path + "exportKeyPair", new { KeyPairId = id }));
            var file = await exported.Content.ReadAsByteArrayAsync();
            await client.SendAsync(WebConsoleNewUserTests.Post(token, path + "deletekeypair", new { KeyPairId = id }));
            var imported = await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, path + "importKeyPair")
                { Headers = { { "X-TordaNix-Auth", token } }, Content = new MultipartFormDataContent { { new ByteArrayContent(file), "file", "pair.key" } } });

            Assert.True(exported.IsSuccessStatusCode, Encoding.UTF8.GetString(file));
            Assert.Equal(id, Field(await Json(imported), "publicKeyHash"));
        }
    }
}
