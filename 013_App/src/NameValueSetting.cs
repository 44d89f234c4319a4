using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Util;

/// <summary>
/// Represents a named value that is persisted as XML attributes.
/// </summary>
internal class NameValueSetting : IXmlPersistable
{
	/// <summary>
	/// Backing field for Name, call that instead.
	/// </summary>
	private string? name = string.Empty;
	/// <summary>
	/// Backing field for Value, call that instead.
	/// </summary>
	private string? value = string.Empty;
	private string? context = string.Empty;
	/// <summary>
	/// The error a run found in this value (App.Controls.MainWindow sets it when a command cannot fill the value).
	/// </summary>
	private string? error;
	/// <summary>
	/// Name attribute
	/// </summary>
	public string? Name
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
	/// <summary>
	/// Value attribute
	/// </summary>
	public string? Value
	{
		get
		{
			return this.value;
		}
		set
		{
			this.value = value;
		}
	}
	/// <summary>
	/// Reads the data into this setting from the specified XML element. Name and Value attributes are obtained from the XML attributes.
	/// </summary>
	public virtual void Read(XElement element)
	{
		// Name and Value are read with the same flags, so both attributes are handled alike when
		// one of them is missing.
		Name = XmlUtil.GetXAttributeValue(element, "Name", true, false);
		Value = XmlUtil.GetXAttributeValue(element, "Value", true, false);
	}
	/// <summary>
	/// Saves the data in this setting to an XML element. Name and Value attributes are saved as XML attributes.
	/// </summary>
	public virtual XElement Save(string elementName)
	{
		// The element name comes from the caller, so one setting type can be saved under different
		// parent layouts and read back by Read.
		return new(elementName, XmlUtil.CreateAttribute("Name", Name), XmlUtil.CreateAttribute("Value", Value));
	}
	/// <summary>
	/// Marks this value with the error a run found in it.
	/// </summary>
	public void SetError(string? message)
	{
		error = message;
	}
	/// <summary>
	/// The error a run found in this value (SetError), which the run tab's ParameterListPanel shows on the value's
	/// editor (the older launcher's ParameterPanel reads JobParameter.ErrorMessage at the same step).
	/// </summary>
	public string? GetMissingReplacementOption()
	{
		return error;
	}
}
