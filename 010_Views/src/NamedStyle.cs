/*
 * A named style paired with a CategoryInfo mode. ReadFromXml and WriteToXml use the same two
 * attributes, "name" and "Type", so a written style reads back as the same values.
 */
using Morph.CSContracts.Util;
using System.Xml.Linq;

internal sealed class NamedStyle
{
	/// <summary>
	/// Starts out empty rather than null when the parameterless constructor is used.
	/// </summary>
	private string name = string.Empty;

	private CategoryInfo itemMode;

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

	public NamedStyle()
	{
	}

	public NamedStyle(string name, CategoryInfo type)
	{
		Name = name;
		SetItemMode(type);
	}

	public CategoryInfo GetItemMode()
	{
		return itemMode;
	}

	public void SetItemMode(CategoryInfo b)
	{
		itemMode = b;
	}

	public void ReadFromXml(XElement b)
	{
		Name = XmlUtil.GetXAttributeValue(b, "name", true, false);
		// A missing Type attribute falls back to CategoryInfo.Normal.
		SetItemMode(XmlUtil.GetXAttributeEnumValue(b, "Type", CategoryInfo.Normal));
	}

	public void WriteToXml(XElement b)
	{
		b.Add(XmlUtil.CreateAttribute("name", Name), XmlUtil.CreateAttribute("Type", GetItemMode()));
	}
}
