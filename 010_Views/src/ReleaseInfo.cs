/*
 * Holds one release's version numbers, title, timestamp, description and list of entry texts, and
 * compares that version with the running application's version. LoadReleaseInfo sets each field
 * from a child value, falling back to zero, an empty string or the default date. It then refills
 * the entries with the text of each matching descendant element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Util;

internal sealed class ReleaseInfo
{
	private int major;

	private int minor;

	private int build;

	private string title = string.Empty;

	private DateTime timestamp;

	private string description = string.Empty;

	private List<string> entries;

	/// <summary>
	/// Entries starts as an empty list, so GetEntries never returns null here, and the same list
	/// object is kept for the life of the instance.
	/// </summary>
	public ReleaseInfo()
	{
		SetEntries(new List<string>());
	}

	public int GetMajor()
	{
		return major;
	}

	public void SetMajor(int value)
	{
		major = value;
	}

	public int GetMinor()
	{
		return minor;
	}

	public void SetMinor(int value)
	{
		minor = value;
	}

	public int GetBuild()
	{
		return build;
	}

	public void SetBuild(int value)
	{
		build = value;
	}

	public string GetTitle()
	{
		return title;
	}

	public void SetTitle(string value)
	{
		title = value;
	}

	public DateTime GetTimestamp()
	{
		return timestamp;
	}

	public void SetTimestamp(DateTime value)
	{
		timestamp = value;
	}

	public string GetDescription()
	{
		return description;
	}

	public void SetDescription(string value)
	{
		description = value;
	}

	public List<string> GetEntries()
	{
		return entries;
	}

	private void SetEntries(List<string> value)
	{
		entries = value;
	}

	public void LoadReleaseInfo(XElement element)
	{
		SetMajor(element.GetXElementIntValue(ResourceStrings.ResolveString(548433967), 0));
		SetMinor(element.GetXElementIntValue(ResourceStrings.ResolveString(548433955), 0));
		SetBuild(element.GetXElementIntValue(ResourceStrings.ResolveString(548435927), 0));
		SetTitle(element.GetXElementValue(ResourceStrings.ResolveString(548435915), string.Empty));
		SetTimestamp(element.GetXElementDateTimeValue(ResourceStrings.ResolveString(548435964), default(DateTime)));
		SetDescription(element.GetXElementValue(ResourceStrings.ResolveString(548435946), string.Empty));
		// Clearing the list first stops a second load from adding to the entries of an earlier
		// one; callers holding the list see the new contents.
		GetEntries().Clear();
		foreach (XElement item in element.Descendants(ResourceStrings.ResolveString(548435864)))
		{
			GetEntries().Add(item.Value);
		}
	}

	public bool IsSameAsAppVersion()
	{
		Version version = AppUtil.GetApplicationVersion();
		// The non-short-circuit & evaluates all three comparisons; the result is true only when
		// major, minor and build all match.
		return (version.Major == GetMajor()) & (version.Minor == GetMinor()) & (version.Build == GetBuild());
	}

	/// <summary>
	/// Compares major, then minor; build is never looked at, so 2.3.9 against an app at 2.3.1
	/// returns false.
	/// </summary>
	public bool IsNewerThanApp()
	{
		Version version = AppUtil.GetApplicationVersion();
		if (GetMajor() <= version.Major)
		{
			if (GetMajor() == version.Major)
			{
				return GetMinor() > version.Minor;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns true when the major is higher, or when the major is equal and the minor is higher,
	/// or when both are equal and the build is higher. For example, 2.4.0 against an app at 2.3.5
	/// returns true, and 2.3.5 against 2.3.5 returns false.
	/// </summary>
	public bool IsOlderThanApp()
	{
		Version version = AppUtil.GetApplicationVersion();
		if (GetMajor() <= version.Major)
		{
			if (GetMajor() == version.Major)
			{
				if (GetMinor() <= version.Minor)
				{
					if (GetMajor() == version.Major && GetMinor() == version.Minor)
					{
						return GetBuild() > version.Build;
					}
					return false;
				}
				return true;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// The same separator string is placed between major and minor and between minor and build.
	/// </summary>
	public string ToVersionString()
	{
		return GetMajor().ToString() + ResourceStrings.ResolveString(548617795) + GetMinor().ToString() + ResourceStrings.ResolveString(548617795) + GetBuild().ToString();
	}
}
