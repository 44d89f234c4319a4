/*
 * Holds an API server credential record: an id, an optional last-use time and an XML document.
 * Clone copies the fields, then gives the copy its own deep copy of the document, so edits to
 * either XML tree stay separate.
 */
using System;
using System.Xml.Linq;

namespace Morph.CSContracts.Encryption;

public sealed class ApiServerCredentialContainer
{
    public ApiServerCredentialContainer(System.String id, XDocument xDocument, DateTime? lastUsed)
    {
        this.Id = id;
        this.LastUsed = lastUsed;
        this.XDocument = xDocument;
    }

    public System.String Id { get; set; }

    public DateTime? LastUsed { get; set; }

    public XDocument XDocument { get; set; }

    public ApiServerCredentialContainer Clone()
    {
        var copy = (ApiServerCredentialContainer)MemberwiseClone();
        copy.XDocument = new XDocument(XDocument);

        return copy;
    }
}
