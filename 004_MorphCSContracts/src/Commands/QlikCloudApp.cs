/*
 * Identifies a Qlik Cloud app by id, display name and an optional space name, and persists them as
 * three XML attributes. Identity rests on Id alone: IsEmpty, Equals and IsNullOrEmpty all look
 * only at it. Name and SpaceName serve display through FullName.
 */
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands;

public class QlikCloudApp
{
    /// <summary>
    /// All three fields start empty, not null, so a new app reports IsEmpty and FullName returns an
    /// empty name.
    /// </summary>
    private string id = string.Empty;

    private string name = string.Empty;

    private string spaceName = string.Empty;

    public string Id
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    public string SpaceName
    {
        get
        {
            return spaceName;
        }
        set
        {
            spaceName = value;
        }
    }

    public string FullName
    {
        get
        {
            // With no space, the name is returned alone. With space "Sales" and name "Q1", the
            // result is "Sales", the separator text, then "Q1".
            if (string.IsNullOrEmpty(SpaceName))
            {
                return Name;
            }
            return SpaceName + ProtectedStrings.Get(14763319) + Name;
        }
    }

    /// <summary>
    /// An app that has a name but no Id still counts as empty.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(Id);

    public QlikCloudApp()
    {
    }

    public QlikCloudApp(string id, string name, string spaceName)
    {
        Id = id;
        Name = name;
        SpaceName = spaceName;
    }

    public void ValidateProperties(ErrorCollection res)
    {
        // Both checks pass required false, and SpaceName is not checked at all.
        ValidationUtil.ValidateRequiredStringProperty(res, Id, ProtectedStrings.Get(14738084), required: false);
        ValidationUtil.ValidateRequiredStringProperty(res, Name, ProtectedStrings.Get(14738097), required: false);
    }

    public void Read(XElement data)
    {
        Id = XmlUtil.GetXAttributeValue(data, ProtectedStrings.Get(14784277), returnEmptyStringIfNotFound: false);
        Name = XmlUtil.GetXAttributeValue(data, ProtectedStrings.Get(14769669), returnEmptyStringIfNotFound: false);
        SpaceName = XmlUtil.GetXAttributeValue(data, ProtectedStrings.Get(14738048), returnEmptyStringIfNotFound: false);
    }

    public XElement Save(string name)
    {
        return new XElement(name,
            XmlUtil.CreateAttribute(ProtectedStrings.Get(14784277), Id),
            XmlUtil.CreateAttribute(ProtectedStrings.Get(14769669), Name),
            XmlUtil.CreateAttribute(ProtectedStrings.Get(14738048), SpaceName));
    }

    /// <summary>
    /// Only Id is compared, so two apps with the same Id but different names are equal. This is an
    /// overload, not an override of object.Equals, so default-equality collections do not use it.
    /// </summary>
    public bool Equals(QlikCloudApp other)
    {
        if (other != null)
        {
            return Id == other.Id;
        }
        return false;
    }

    public QlikCloudApp Clone()
    {
        // A shallow copy is enough because every field is a string.
        return (QlikCloudApp)MemberwiseClone();
    }

    /// <summary>
    /// A null reference and an app without an Id are treated alike.
    /// </summary>
    public static bool IsNullOrEmpty(QlikCloudApp app)
    {
        if (app != null)
        {
            return app.IsEmpty;
        }
        return true;
    }
}
