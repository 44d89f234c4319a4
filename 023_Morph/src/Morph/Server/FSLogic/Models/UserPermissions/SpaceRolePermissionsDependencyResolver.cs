using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// Which space role permissions each permission needs beside it (editing connectors needs reading them,
    /// and so on). The tables are filled by App.Connectors.SpaceRolePermissionTables.
    /// </summary>
    public static class SpaceRolePermissionsDependencyResolver
    {
        /// <summary>Every grantable permission (the enum without None).</summary>
        internal static SpaceRolePermission[] allPermissions;

        /// <summary>How far the tables are filled (F# static init stage).</summary>
        internal static int InitStage;

        internal static IDictionary<SpaceRolePermission, SpaceRolePermission[]> dependencies;

        internal static ReadOnlyDictionary<SpaceRolePermission, SpaceRolePermission[]> readOnlyDict;

        static SpaceRolePermissionsDependencyResolver()
        {
            // Touching the tables' static field runs their initializer before any member here is read.
            App.Connectors.SpaceRolePermissionTables.InitStage = 0;
            _ = App.Connectors.SpaceRolePermissionTables.InitStage;
        }

        /// <summary>
        /// Each permission with the permissions it depends on.
        /// </summary>
        public static ReadOnlyDictionary<SpaceRolePermission, SpaceRolePermission[]> GetDependencyTree() => readOnlyDict;
    }
}
