/*
 * Small helpers that shorten attribute writing and element searches for XmlWriter and XmlReader.
 */
using System.Xml;

namespace Morph.DataDrivers.Excel.Export.Xlsx;

public static class XmlStreamExtensions
{
    public static void WriteAttributes(this XmlWriter writer, params (string key, string value)[] attributes) {
        foreach (var (key, value) in attributes) writer.WriteAttributeString(key, value);
    }

    /// <summary>
    /// Writes an empty element in the given namespace with one namespace-less attribute.
    /// </summary>
    public static void WriteElementAndAttribute(this XmlWriter writer, string name, string ns, string attrName, string attrValue) {
        writer.WriteStartElement(name, ns);
        writer.WriteAttributeString(attrName, attrValue);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Returns true at once if the reader already sits on the element. Otherwise it reads forward
    /// and returns false when input ends. Only the local name is compared, so namespaces are
    /// ignored.
    /// </summary>
    public static bool MoveTo(this XmlReader reader, string localName) {
        while (!reader.IsElement(localName)) {
            if (!reader.Read()) return false;
        }
        return true;
    }

    public static bool IsElement(this XmlReader reader, string localName) {
        return reader.NodeType == XmlNodeType.Element && reader.LocalName == localName;
    }
}
