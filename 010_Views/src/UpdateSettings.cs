/*
 * Holds update-check preferences, namely the last check time, a mode and a text value, and reads
 * or writes them as child values of a named XML element.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Util;

internal sealed class UpdateSettings
{
	private DateTime? lastChecked;

	private UpdateMode mode;

	/// <summary>
	/// This default name is replaced by the constructor only when the argument is neither null nor
	/// empty.
	/// </summary>
	private string elementName = ResourceStrings.ResolveString(548664720);

	private string value = string.Empty;

	public UpdateSettings(string elementName = null)
	{
		if (!string.IsNullOrEmpty(elementName))
		{
			SetElementName(elementName);
		}
	}

	public string GetElementName()
	{
		return elementName;
	}

	public void SetElementName(string name)
	{
		elementName = name;
	}

	public DateTime? GetLastChecked()
	{
		return lastChecked;
	}

	public void SetLastChecked(DateTime? date)
	{
		lastChecked = date;
	}

	public UpdateMode GetMode()
	{
		return mode;
	}

	public void SetMode(UpdateMode updateMode)
	{
		mode = updateMode;
	}

	public string GetValue()
	{
		return value;
	}

	public void SetValue(string text)
	{
		value = text;
	}

	public void LoadSettings(XElement parent)
	{
		// When the named child is absent, values are read directly from parent, so both nested and
		// flat layouts load.
		XElement element = parent.Element(GetElementName());
		if (element == null)
		{
			element = parent;
		}
		SetLastChecked(element.GetXElementNullableDateTimeValue(ResourceStrings.ResolveString(548585371), null));
		// A missing mode falls back to AutoBugFixes, and a missing value keeps the current one.
		SetMode(element.GetXElementEnumValue(ResourceStrings.ResolveString(548585349), UpdateMode.AutoBugFixes));
		SetValue(element.GetXElementValue(ResourceStrings.ResolveString(548585388), GetValue()));
	}

	/// <summary>
	/// Each call appends a new element, even if parent already has one. The last-checked time is
	/// written only when it has a value, and the text value goes through
	/// AddStringElementIfNotEmpty.
	/// </summary>
	public void SaveSettings(XElement parent)
	{
		XElement element = new XElement(GetElementName());
		parent.Add(element);
		element.Add(new XElement(ResourceStrings.ResolveString(548585349), GetMode()));
		if (GetLastChecked().HasValue)
		{
			element.Add(new XElement(ResourceStrings.ResolveString(548585371), GetLastChecked().Value));
		}
		element.AddStringElementIfNotEmpty(ResourceStrings.ResolveString(548585388), GetValue());
	}
}
