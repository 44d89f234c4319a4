using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UserPermissions;

public static class SpaceRolePermissionsConfigurationMap
{
	/// <summary>Permission to stored code, filled by App.Connectors.SpaceRolePermissionLabels.</summary>
	internal static IDictionary<SpaceRolePermission, string> map1;

	/// <summary>Stored code to permission, the first table swapped.</summary>
	internal static IDictionary<string, SpaceRolePermission> map2;

	static SpaceRolePermissionsConfigurationMap()
	{
		// Runs the labels' initialisation, which fills both tables.
		_ = App.Connectors.SpaceRolePermissionLabels.InitState;
	}

	/// <summary>
	/// The stored code of a permission; a permission without a code (None) throws.
	/// </summary>
	public static string Map(SpaceRolePermission rolePermission) => map1[rolePermission];

	/// <summary>
	/// Inverse of the name mapping, compared case-sensitively. An unknown name gives None rather
	/// than throwing, so the caller decides what to drop.
	/// </summary>
	public static FSharpOption<SpaceRolePermission> Map(string rolePermission) =>
		map2.TryGetValue(rolePermission, out var permission) ? FSharpOption<SpaceRolePermission>.Some(permission) : FSharpOption<SpaceRolePermission>.None;
}
