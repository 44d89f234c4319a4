using Morph.CSContracts.ServerLink;
using Xunit;

namespace Morph.Tests.CSContracts;

// The desktop keeps its server links in its configuration (ServerLinks element, also read by the launcher): the
// links and the selected one come back as saved.
public class ServerLinkCollectionTests
{
    [Fact]
    public void Saved_links_read_back_with_their_selection()
    {
        var links = new ServerLinkCollection();
        links.Add(new ServerLink { Host = "alpha", Port = 6330 });
        var beta = new ServerLink { Host = "beta", Port = 6443, UseHttps = true, SelectedSpaceName = "Sales", AllowInvalidSslCertificate = true, CertificateFingerprint = "AB:CD" };
        links.Add(beta);
        links.SelectedServerLink = beta;

        var read = new ServerLinkCollection();
        read.Read(links.Save("ServerLinks"));

        Assert.Equal(2, read.Count);
        ServerLink selected = read.SelectedServerLink;
        Assert.Same(read.Find("BETA:6443"), selected);
        Assert.Equal(("Sales", true, true, "AB:CD"), (selected.SelectedSpaceName, selected.UseHttps, selected.AllowInvalidSslCertificate, selected.CertificateFingerprint));
        Assert.Same(read[0], new ServerLinkCollection { read[0] }.SelectedServerLink);
    }
}
