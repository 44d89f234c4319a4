/*
 * Holds a path together with the kind of source it was opened from, and reads and writes both as
 * attributes of an XML element.
 */
using System.Windows.Media;
using System.Xml.Linq;
using Morph.CSContracts.Util;

internal sealed class ExternalFileReference
{
    private string _path = string.Empty;
    private OpenSource _type;

    public ExternalFileReference()
    {
    }

    public ExternalFileReference(OpenSource type, string path)
    {
        SetSourceKind(type);
        SetPath(path);
    }

    public OpenSource GetSourceKind()
    {
        return _type;
    }

    public void SetSourceKind(OpenSource value)
    {
        _type = value;
    }

    public string GetPath()
    {
        return _path;
    }

    public void SetPath(string value)
    {
        _path = value;
    }

    public bool IsSameAs(ExternalFileReference other)
    {
        // Two references match only when both the path and the source kind are equal, and a null
        // other never matches.
        if (other is null) return false;

        return GetPath() == other.GetPath() && GetSourceKind() == other.GetSourceKind();
    }

    public void ReadXml(XElement element)
    {
        // OpenSource.LocalFile is passed to the attribute reader as the fallback value for the
        // kind attribute.
        SetSourceKind(element.GetXAttributeEnumValue(ResourceStrings.ResolveString(548611484), OpenSource.LocalFile));
        SetPath(element.GetXAttributeValue(ResourceStrings.ResolveString(548603789)));
    }

    public void WriteXml(XElement element)
    {
        element.Add(XmlUtil.CreateAttribute(ResourceStrings.ResolveString(548611484), GetSourceKind()),
            XmlUtil.CreateAttribute(ResourceStrings.ResolveString(548603789), GetPath()));
    }

    public ImageSource Image
    {
        get
        {
            // The default value of OpenSource gets the document image, and every other kind gets
            // the server image.
            if (_type == default)
                return ResourceLoader.GetImageVariant("x_22x22_document_net_framework");
            return ResourceLoader.GetImage("server_22x22");
        }
    }
}
