using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UserPermissions;

/// <summary>
/// Contains surrogate data extraction for a given instance of <see cref="SpaceRolePermissionsConfiguration"/> instance
/// </summary>
public class SpaceRolePermissionsConfigurationReader : ISpaceRolePermissionsConfigurationReader
{
	/// <summary>
	/// Configuration with no permissions, shared by all callers.
	/// </summary>
	internal static SpaceRolePermissionsConfiguration failSafeValue =
		new SpaceRolePermissionsConfiguration(Array.Empty<SpaceRolePermission>());

	internal static int defaultFailSafeValue = 2;

	public static SpaceRolePermissionsConfiguration FailSafeValue => failSafeValue;

	public static int DefaultFailSafeValue => defaultFailSafeValue;

	/// <summary>
	/// Precondition: data has an "RF" child, otherwise this throws once enumerated. Each "F"
	/// element yields its text value.
	/// </summary>
	private static IEnumerable<string> Gather(XElement data)
	{
		var xels = data.Element(XName.Get("RF")).Elements(XName.Get("F"));
		using var xelsEnum = xels.GetEnumerator();

		while (xelsEnum.MoveNext())
		{
			var xel = xelsEnum.Current;
			yield return xel.Value;
		}
	}

	public static SpaceRolePermissionsConfiguration ReadConfiguration(XElement settingsXDataXel)
	{
		// Names without a mapping are dropped silently. So ["RepoR", "X"] reads as just
		// [RepositoryReadConnectors]. Order and duplicates are kept.
		var permissions = Gather(settingsXDataXel)
			.Select(x => SpaceRolePermissionsConfigurationMap.Map(x))
			.Where(x => OptionModule.IsSome(x))
			.Select(x => x.Value)
			.ToArray();

		return new SpaceRolePermissionsConfiguration(permissions);
	}

	/// <summary>
	/// Reads the stored XML (the shape the serializer writes); a value that can't be read gives the
	/// fail-safe configuration, which grants nothing.
	/// </summary>
	public SpaceRolePermissionsConfiguration FromStringSafe(string raw)
	{
		try
		{
			return ReadConfiguration(XElement.Parse(raw));
		}
		catch (Exception)
		{
			return failSafeValue;
		}
	}
}
