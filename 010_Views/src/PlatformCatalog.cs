using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

/// <summary>
/// The releases that the update check's version page lists, one per platform (UpdateCheckerBase reads the page's text
/// into it): an XML document whose root holds a release element for each processor architecture, named as .NET names
/// the architecture (X64, X86, Arm64 ...).
/// </summary>
internal sealed class PlatformCatalog
{
	private readonly XElement root;

	public PlatformCatalog(string infoString)
	{
		root = XDocument.Parse(infoString).Root!;
	}

	/// <summary>
	/// The release of this process's architecture; a page without one throws (the update check then shows nothing).
	/// </summary>
	public ReleaseInfo FindByArchitecture()
	{
		string architecture = RuntimeInformation.ProcessArchitecture.ToString();
		XElement element = root.Elements().FirstOrDefault(x => string.Equals(x.Name.LocalName, architecture, StringComparison.OrdinalIgnoreCase))
			?? throw new InvalidOperationException("The version page lists no release for " + architecture);
		ReleaseInfo info = new ReleaseInfo();
		info.LoadReleaseInfo(element);
		return info;
	}
}
