/*
 * Fixed sign-in scope sets and the SFTP permission set, built once as static properties when each
 * class is first used.
 */
namespace Morph.Server.FSLogic.Models.UserPermissions;


public static class SignInScopePermissionsLimit
{
	/// <summary>
	/// The three SFTP server permissions: download, list, and upload-and-delete.
	/// </summary>
	public static SpaceRolePermission[] SftpFeatureLimitedScope { get; } = [
		SpaceRolePermission.SftpServerDownload,
		SpaceRolePermission.SftpServerList,
		SpaceRolePermission.SftpServerUploadAndDelete
	];
}

public static class PredefinedSignInScope
{
	public static SignInScopes GenericFeatures { get; } =
		new([SignInScope.GenericFeatures]);
	
	public static SignInScopes SftpFeature { get; } =
		new([SignInScope.SftpFeature]);

	public static SignInScopes GenericFeaturesAndAdmin { get; } =
		new([SignInScope.GenericFeatures, SignInScope.ServerAdmin]);
	
	/// <summary>
	/// Both feature scopes, without ServerAdmin.
	/// </summary>
	public static SignInScopes FeaturesOnly { get; } =
		new([SignInScope.GenericFeatures, SignInScope.SftpFeature]);

	/// <summary>
	/// All three scopes in one set.
	/// </summary>
	public static SignInScopes Everything { get; } =
		new([SignInScope.GenericFeatures, SignInScope.SftpFeature, SignInScope.ServerAdmin]);
}
