using System;
using System.Linq;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.UserPermissions;

/// <summary>
/// A helper class which will help serialize a given instance of <see cref="SpaceRolePermissionsConfiguration"/>
/// </summary>
public static class SpaceRolePermissionsConfigurationSerializer
{
	/// <summary>
	/// Writes &lt;SFPRX&gt;&lt;RF&gt;&lt;F&gt;name&lt;/F&gt;…&lt;/RF&gt;&lt;/SFPRX&gt;, the shape
	/// ReadConfiguration parses. An empty configuration gives an empty RF element.
	/// </summary>
	public static XElement Serialize(SpaceRolePermissionsConfiguration settings)
	{
		// Null is rejected here, before the lazy Select would hit it.
		if (settings is null) throw new ArgumentNullException(nameof(settings));

		var foldOverFilterator =
			settings.Select(x => SpaceRolePermissionsConfigurationMap.Map(x));

		return new XElement(
			XName.Get("SFPRX"),
			new XElement(
				XName.Get("RF"),
				foldOverFilterator.Select(item => new XElement(XName.Get("F"), item)).ToArray()));
	}
}
