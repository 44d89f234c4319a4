using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.Encryption;
using Morph.Server.FSLogic.Interfaces;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The webhook gateway key pairs of the started program, kept in the server vault: a generated pair
// exported, removed and imported again is back under its hash; an export whose public key was changed is refused.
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
}
