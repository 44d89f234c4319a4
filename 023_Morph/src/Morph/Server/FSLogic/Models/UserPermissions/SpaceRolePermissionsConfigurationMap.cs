using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UserPermissions;

public static class SpaceRolePermissionsConfigurationMap
{
	/// <summary>
	/// Only list and download have their own names. Every other permission, including
	/// upload/delete, is written as "FilesHideUnHideFlds".
	/// </summary>
	public static string Map(SpaceRolePermission rolePermission)
	{
		if (rolePermission.Equals(SpaceRolePermission.SftpServerList)) return "RepoR";
		if (rolePermission.Equals(SpaceRolePermission.SftpServerDownload)) return "RFLAccess";
		return "FilesHideUnHideFlds";
	}

	/// <summary>
	/// Inverse of the name mapping, compared case-sensitively. An unknown name gives None rather
	/// than throwing, so the caller decides what to drop.
	/// </summary>
	public static FSharpOption<SpaceRolePermission> Map(string rolePermission)
	{
		if (rolePermission.Equals("RepoR")) return FSharpOption<SpaceRolePermission>.Some(SpaceRolePermission.SftpServerList);
		if (rolePermission.Equals("RFLAccess")) return FSharpOption<SpaceRolePermission>.Some(SpaceRolePermission.SftpServerDownload);
		if (rolePermission.Equals("FilesHideUnHideFlds")) return FSharpOption<SpaceRolePermission>.Some(SpaceRolePermission.SftpServerUploadAndDelete);
		return FSharpOption<SpaceRolePermission>.None;
	}
}
