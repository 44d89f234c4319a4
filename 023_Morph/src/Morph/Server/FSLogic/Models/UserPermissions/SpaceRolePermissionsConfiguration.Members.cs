using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.FSLogic.Models.UserPermissions;

/// <summary>
/// The permissions a space role grants, in their stored order.
/// </summary>
[Serializable]
public partial class SpaceRolePermissionsConfiguration : IEnumerable<SpaceRolePermission>
{
	internal readonly SpaceRolePermission[] permissions;

	public SpaceRolePermissionsConfiguration(SpaceRolePermission[] permissions)
	{
		this.permissions = permissions ?? Array.Empty<SpaceRolePermission>();
	}

	public SpaceRolePermission[] Permissions => this.permissions;

	/// <summary>A role that grants nothing.</summary>
	public static SpaceRolePermissionsConfiguration None() => new SpaceRolePermissionsConfiguration(Array.Empty<SpaceRolePermission>());

	/// <summary>A role that grants every space permission (None is not one).</summary>
	public static SpaceRolePermissionsConfiguration AllowAll() =>
		new SpaceRolePermissionsConfiguration(Enum.GetValues<SpaceRolePermission>().Where(x => x != SpaceRolePermission.None).ToArray());

	public IEnumerator<SpaceRolePermission> GetEnumerator() => ((IEnumerable<SpaceRolePermission>)this.permissions).GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

	public override bool Equals(object obj) => obj is SpaceRolePermissionsConfiguration other && this.permissions.SequenceEqual(other.permissions);

	public override int GetHashCode() => this.permissions.Aggregate(17, (h, p) => h * 31 + (int)p);
}
