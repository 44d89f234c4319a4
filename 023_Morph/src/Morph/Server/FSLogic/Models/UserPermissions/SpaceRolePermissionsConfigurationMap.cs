using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UserPermissions;

public static class SpaceRolePermissionsConfigurationMap
{
	/// <summary>Permission to stored code, filled by App.Connectors.SpaceRolePermissionLabels.</summary>
	internal static IDictionary<SpaceRolePermission, string> permissionToCode;

	/// <summary>Stored code to permission, the first table swapped.</summary>
	internal static IDictionary<string, SpaceRolePermission> codeToPermission;

	static SpaceRolePermissionsConfigurationMap()
	{
		// Runs the labels' initialisation, which fills both tables.
		_ = App.Connectors.SpaceRolePermissionLabels.InitState;
	}

	/// <summary>
	/// The stored code of a permission; a permission without a code (None) throws.
	/// </summary>
	public static string Map(SpaceRolePermission rolePermission) => permissionToCode[rolePermission];

	/// <summary>
	/// Inverse of the name mapping, compared case-sensitively. An unknown name gives None rather
	/// than throwing, so the caller decides what to drop.
	/// </summary>
	public static FSharpOption<SpaceRolePermission> Map(string rolePermission) =>
		codeToPermission.TryGetValue(rolePermission, out var permission) ? FSharpOption<SpaceRolePermission>.Some(permission) : FSharpOption<SpaceRolePermission>.None;
}
