/*
 * Records who last edited something and when, and reads and writes that pair as the edited_by and
 * last_edited XML attributes. Update fills both from the environment's domain and user names and
 * from the UTC clock. Clone gives an independent copy, since both fields are immutable strings.
 */
using Morph.CSContracts.Util;
using System;
using System.Xml.Linq;

namespace Morph.CSContracts;

public class EditorInfo
{
    private System.String _editedBy = System.String.Empty;
    private System.String _lastEdited = System.String.Empty;

    public EditorInfo()
    {
    }

    public System.String EditedBy
    {
        get => this._editedBy;
        set => this._editedBy = value;
    }

    public System.String LastEdited
    {
        get => this._lastEdited;
        set => this._lastEdited = value;
    }

    public void Read(XElement data)
    {
        this.EditedBy = XmlUtil.GetXAttributeValue(data, "edited_by", true, false);
        this.LastEdited = XmlUtil.GetXAttributeValue(data, "last_edited", true, false);
    }

    public void Save(XElement data)
    {
        data.Add(
            XmlUtil.CreateAttribute("edited_by", this.EditedBy),
            XmlUtil.CreateAttribute("last_edited", this.LastEdited)
        );
    }

    public void Update()
    {
        this.EditedBy = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
        // Uses a two-digit year, abbreviated month name, day and 24-hour time. The month name
        // comes from the current culture, because no format provider is passed.
        this.LastEdited = System.DateTime.UtcNow.ToString("yy-MMM-dd HH:mm:ss");
    }

    public EditorInfo Clone() => (EditorInfo)this.MemberwiseClone();
}
