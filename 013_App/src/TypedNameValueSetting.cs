using System.Xml.Linq;
using Morph.CSContracts.Util;

/// <summary>
/// Represents a named value with a value kind.
/// </summary>
internal sealed partial class TypedNameValueSetting : NameValueSetting
{
	/// <summary>
	/// Type attribute.
	/// </summary>
	private ValueKind valueKind;
	/// <summary>
	/// Creates a new instance with the default kind.
	/// </summary>
	public TypedNameValueSetting()
	{
	}
	/// <summary>
	/// Creates a new instance with the given kind.
	/// </summary>
	public TypedNameValueSetting(ValueKind kind)
	{
		SetKind(kind);
	}
	/// <summary>
	/// Reads the data into this setting from the specified XML element. Name, Value and Type are obtained from the XML attributes.
	/// </summary>
	public override void Read(XElement element)
	{
		base.Read(element);
		// A missing Type attribute reads as ValueKind.TextOrNumber, so XML that only has Name and
		// Value still loads.
		SetKind(XmlUtil.GetXAttributeEnumValue(element, "Type", ValueKind.TextOrNumber));
	}
	/// <summary>
	/// Saves the data in this setting to an XML element. Name, Value and Type are saved as XML attributes.
	/// </summary>
	public override XElement Save(string elementName)
	{
		// The base element already holds Name and Value, so Type is added as a third attribute on
		// the same element.
		XElement element = base.Save(elementName);
		element.Add(XmlUtil.CreateAttribute("Type", GetKind()));
		return element;
	}
}
