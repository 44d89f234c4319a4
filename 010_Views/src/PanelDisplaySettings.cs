/*
 * Holds one panel's display options (value text, filter and visibility flags, and layout, size and
 * hover modes) and reads and writes them as children of one XML element named by elementName. The
 * child names are resolved through ResourceStrings, and the same resolved names are used for
 * loading and saving, so the two stay in step.
 */
using Morph.CSContracts.Util;
using System.Xml.Linq;

internal sealed class PanelDisplaySettings
{
	private bool filtered;

	private ParameterDisplayMode layoutMode;

	private FontSizeSetting sizeMode;

	private HoverMode hoverMode;

	private string elementName = ResourceStrings.ResolveString(548571914);

	private bool visible = true;

	private string valueText = ResourceStrings.ResolveString(548663598);

	public string GetElementName()
	{
		return elementName;
	}

	public void SetElementName(string elementName)
	{
		this.elementName = elementName;
	}

	public bool IsVisible()
	{
		return visible;
	}

	public void SetVisible(bool visible)
	{
		this.visible = visible;
	}

	public bool IsFiltered()
	{
		return filtered;
	}

	public void SetFiltered(bool filtered)
	{
		this.filtered = filtered;
	}

	public string GetValueText()
	{
		return valueText;
	}

	public void SetValueText(string valueText)
	{
		this.valueText = valueText;
	}

	public ParameterDisplayMode GetLayoutMode()
	{
		return layoutMode;
	}

	public void SetLayoutMode(ParameterDisplayMode layoutMode)
	{
		this.layoutMode = layoutMode;
	}

	public FontSizeSetting GetSizeMode()
	{
		return sizeMode;
	}

	public void SetSizeMode(FontSizeSetting sizeMode)
	{
		this.sizeMode = sizeMode;
	}

	public HoverMode GetHoverMode()
	{
		return hoverMode;
	}

	public void SetHoverMode(HoverMode hoverMode)
	{
		this.hoverMode = hoverMode;
	}

	public void LoadFromXml(XElement parent)
	{
		XElement element = parent.Element(GetElementName());
		// A missing element leaves every setting unchanged.
		if (element != null)
		{
			// Missing children are handled unevenly: value text and visibility keep their current
			// values, while filtered falls back to false and the three modes to All, Small and
			// HoverAction.
			SetValueText(XmlUtil.GetXElementValue(element, ResourceStrings.ResolveString(548581812), GetValueText()));
			SetFiltered(XmlUtil.GetXElementBoolValue(element, ResourceStrings.ResolveString(548571963), false));
			SetVisible(XmlUtil.GetXElementBoolValue(element, ResourceStrings.ResolveString(548581838), IsVisible()));
			SetLayoutMode(XmlUtil.GetXElementEnumValue(element, ResourceStrings.ResolveString(548571943), ParameterDisplayMode.All));
			SetSizeMode(XmlUtil.GetXElementEnumValue(element, ResourceStrings.ResolveString(548581793), FontSizeSetting.Small));
			SetHoverMode(XmlUtil.GetXElementEnumValue(element, ResourceStrings.ResolveString(548571850), HoverMode.HoverAction));
		}
	}

	public void SaveToXml(XElement parent)
	{
		// A new element is appended on every call, with no check for an existing one; bools and
		// enums are written in text form, e.g. true or the enum member's name.
		XElement element = new XElement(GetElementName());
		parent.Add(element);
		element.Add(
			new XElement(ResourceStrings.ResolveString(548581812), GetValueText()),
			new XElement(ResourceStrings.ResolveString(548571963), IsFiltered()),
			new XElement(ResourceStrings.ResolveString(548581838), IsVisible()),
			new XElement(ResourceStrings.ResolveString(548571943), GetLayoutMode()),
			new XElement(ResourceStrings.ResolveString(548581793), GetSizeMode()),
			new XElement(ResourceStrings.ResolveString(548571850), GetHoverMode()));
	}
}
