using System.Xml.Linq;

namespace Morph.CSContracts.Encryption;

/// <summary>
/// A database signature key kept in the server's credential vault: its id and the XML that holds it.
/// </summary>
public sealed class DbSignatureCredentialContainer
{
    public DbSignatureCredentialContainer(string id, XDocument xDocument)
    {
        this.Id = id;
        this.XDocument = xDocument;
    }

    public string Id { get; set; }

    public XDocument XDocument { get; set; }
}
