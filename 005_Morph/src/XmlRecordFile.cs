/*
 * Loads an XML file into memory and tracks its Metadata element and how many Property children it
 * holds. New Property records are appended while a count attribute is kept in step, and Save
 * writes the whole document back to the same path. The root element's namespace is applied to
 * every element read or created. Nothing reaches disk until Save is called.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Xml;

internal sealed class XmlRecordFile
{
    private string filePath;
    private XDocument document;
    private XNamespace ns;
    private XmlNamespaceManager namespaceManager;
    private XElement metadataElement; // can be null
    private int propertyCount;

    private XmlRecordFile(string filePath, XDocument document)
    {
        if (filePath == null) throw new ArgumentNullException(nameof(filePath));
        if (document == null) throw new ArgumentNullException(nameof(document));
        this.filePath = filePath;
        this.document = document;
        ns = document.Root.Name.Namespace;
        namespaceManager = new XmlNamespaceManager(new NameTable());
        namespaceManager.AddNamespace("sd", ns.NamespaceName);
        // Metadata may be absent; it then stays null and propertyCount stays zero until the first
        // AppendRecord creates it.
        metadataElement = this.document.Root.Element(ns + "Metadata");
        if (metadataElement != null)
            propertyCount = metadataElement.Elements(ns + "Property").Count();
    }

    public static XmlRecordFile Open(TableManager table)
    {
        if (table == null) throw new ArgumentNullException(nameof(table));
        return Load(table.Source.GetFilePath());
    }

    public static XmlRecordFile Load(string filePath)
    {
        if (filePath == null) throw new ArgumentNullException(nameof(filePath));
        return new XmlRecordFile(filePath, XDocument.Load(filePath));
    }

    public void Save()
    {
        XmlHelpers.SaveXml(filePath, document);
    }

    public int AppendRecord(CountHolder record)
    {
        if (metadataElement == null)
        {
            metadataElement = CreateMetadataElement();
            document.Root.Add(metadataElement);
            propertyCount = 0;
        }

        XElement propElt = new XElement(
            ns + "Property",
            XmlHelpers.CreateBooleanAttribute("isVisible", record.sampleCount.HasValue),
            new XAttribute("time", record.sampleCount.HasValue ? record.sampleCount.Value.ToString() : "0"),
            new XAttribute("value", "0")
        );
        metadataElement.Add(propElt);
        propertyCount++;
        // The count attribute is rewritten after each append so it matches the Property children;
        // with three existing ones, the new record makes it 4 and the method returns index 3.
        metadataElement.SetAttributeValue("count", propertyCount);

        return propertyCount - 1; // propertyCount is a count, not a 0-based last index
    }

    private XElement CreateMetadataElement()
    {
        return new XElement(
            ns + "Metadata",
            new XAttribute("count", "0"));
    }
}
