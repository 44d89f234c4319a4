/*
 * Mutable internal statics hold the format version and a fail-safe default, exposed through
 * read-only getters.
 */
namespace Morph.Server.FSLogic.Models.UserPermissions;

public partial class SpaceRolePermissionsConfiguration
{
	internal static int version = 4;

	internal static int defaultFailSafeValue = 1;

	public static int Version => version;

	public static int DefaultFailSafeValue => defaultFailSafeValue;
}
