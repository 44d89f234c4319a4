/*
 * Stores a window's location and size, its maximized flag and its title, and reads or writes them
 * under a named XML child element.
 */
using System.Xml.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

internal sealed class WindowLayoutSettings4
{
	private string elementName = ResourceStrings.ResolveString(548581938);

	/// <summary>
	/// Stays null until ResetLayout runs; LoadLayout and SaveLayout both call methods on it, so
	/// ResetLayout must be called first.
	/// </summary>
	private LocationAndSize layout;

	private bool isMaximized;

	private string defaultTitle = ResourceStrings.ResolveString(548581848);

	public string GetElementName()
	{
		return elementName;
	}

	public void SetElementName(string name)
	{
		elementName = name;
	}

	public LocationAndSize GetLayout()
	{
		return layout;
	}

	private void SetLayout(LocationAndSize value)
	{
		layout = value;
	}

	public bool GetIsMaximized()
	{
		return isMaximized;
	}

	public void SetIsMaximized(bool value)
	{
		isMaximized = value;
	}

	public string GetDefaultTitle()
	{
		return defaultTitle;
	}

	public void SetDefaultTitle(string value)
	{
		defaultTitle = value;
	}

	public void ResetLayout()
	{
		// The default layout is 1024 by 768, stored under the default element name.
		SetLayout(new LocationAndSize(ResourceStrings.ResolveString(548581938), 1024, 768));
	}

	public void LoadLayout(XElement parent)
	{
		XElement xElement = parent.Element(GetElementName());
		// If the element is missing, every value stays as it was. If it is present but has no flag
		// or title child, the current values serve as defaults.
		if (xElement != null)
		{
			GetLayout().Read(xElement);
			SetIsMaximized(xElement.GetXElementBoolValue(ResourceStrings.ResolveString(548581856), GetIsMaximized()));
			// The title is read from the child element that is saved below.
			SetDefaultTitle(xElement.GetXElementValue(ResourceStrings.ResolveString(548581884), GetDefaultTitle()));
		}
	}

	public void SaveLayout(XElement parent)
	{
		// Each call appends a new element to parent, even if one already exists.
		XElement xElement = new XElement(GetElementName());
		parent.Add(xElement);
		GetLayout().Save(xElement);
		// The maximized flag is written under the same name as the one read in LoadLayout.
		xElement.Add(new XElement(ResourceStrings.ResolveString(548581856), GetIsMaximized()), new XElement(ResourceStrings.ResolveString(548581884), GetDefaultTitle()));
	}
}
