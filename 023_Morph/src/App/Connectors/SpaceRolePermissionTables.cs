/*
 * Fills the static tables of SpaceRolePermissionsDependencyResolver with the usable space-role
 * permissions and with a map from each permission to the permissions it requires, and supplies
 * small F# function objects that work over such tables. The static constructor writes
 * allPermissions, then dependencies, then readOnlyDict, and advances the resolver's InitStage
 * after each step so that a later step can check that an earlier one finished. NoneFilter is the
 * chooser that drops the None value while allPermissions is built. DependencyLookup turns a
 * dictionary lookup into an F# option, and UnionCollector merges permission arrays into one
 * HashSet that its creator keeps a reference to.
 */
namespace App.Connectors;

/// <summary>
/// The permission data lives on SpaceRolePermissionsDependencyResolver's static fields, which the
/// static constructor below assigns. The nested classes are separate types, so using them on their
/// own does not run this class's static constructor.
/// </summary>
internal static class SpaceRolePermissionTables
{
    /// <summary>
    /// A stage counter of this class itself, hidden from debugger variable windows; it is distinct
    /// from the resolver's InitStage, which is the counter the static constructor advances.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static int InitStage;

    /// <summary>
    /// Runs at most once per application domain, and the runtime makes other threads that touch
    /// this class wait until it finishes, so the three resolver fields are assigned in order
    /// without any locking here. If a step throws, the runtime wraps the error in a
    /// TypeInitializationException, and every later use of this class throws that exception again.
    /// </summary>
    static SpaceRolePermissionTables()
    {
        // Takes every named value of SpaceRolePermission through Enum.GetValues, casts the untyped
        // Array to a typed sequence, and keeps each value for which NoneFilter returns Some, so
        // only values equal to None are dropped. Enum.GetValues sorts by unsigned underlying
        // value, and the result keeps that order. For example, values None, A, B give the array
        // [A, B]. Choose is lazy, but ToArray forces it here, so allPermissions is a fully built
        // array rather than a deferred sequence.
        global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermissionsDependencyResolver.allPermissions = Microsoft.FSharp.Collections.SeqModule.ToArray<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>(Microsoft.FSharp.Collections.SeqModule.Choose<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>(global::App.Connectors.SpaceRolePermissionTables.NoneFilter.Instance, Microsoft.FSharp.Collections.SeqModule.Cast<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>(global::System.Enum.GetValues(typeof(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission))))!);
        // InitStage records how far this initializer has got. It is 1 once allPermissions is set, 2 once
        // dependencies is set and 3 when readOnlyDict is ready. The check before readOnlyDict
        // depends on these steps running in this order.
        global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermissionsDependencyResolver.InitStage = 1;
        // Builds the dependency table from a literal list of pairs: the key is a permission and
        // the array holds the permissions it requires. Each array names the whole chain, not only
        // the nearest step: CatalogCreateComputedAssets lists CatalogReadAssets and
        // CatalogCreateStaticAssets, and QuerybooksModifyAndSave lists QuerybooksOpenAndRunQueries
        // and QuerybooksModify, so one lookup yields every prerequisite with no recursion. To keep
        // this, a new entry must also list its prerequisites' prerequisites. Keys without
        // prerequisites map to an empty array. BoardsSee appears only as a prerequisite, never as
        // a key. The F# dict result is read-only.
        global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermissionsDependencyResolver.dependencies = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.CreateDictionary<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryReadConnectors, global::System.Array.Empty<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>()), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryCreateEditDeleteConnectors, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[1] { global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryReadConnectors }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryCopyConnectors, global::System.Array.Empty<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>()), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryConfigureBaseSettings, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[1] { global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryReadConnectors }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryAuthorizePerSpace, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[1] { global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryReadConnectors }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryAuthorizePerUser, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[1] { global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RepositoryReadConnectors }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.CatalogReadAssets, global::System.Array.Empty<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>()), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.CatalogCreateStaticAssets, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[1] { global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.CatalogReadAssets }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.CatalogCreateComputedAssets, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[2]
        {
            global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.CatalogReadAssets,
            global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.CatalogCreateStaticAssets
        }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.TasksSeeAndRun, global::System.Array.Empty<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>()), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.TasksEditNotProjectPath, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[1] { global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.TasksSeeAndRun }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.TasksEditProjectPath, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[2]
        {
            global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.TasksSeeAndRun,
            global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.TasksEditNotProjectPath
        }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.FilesDownload, global::System.Array.Empty<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>()), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.FilesUploadAndDelete, global::System.Array.Empty<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>()), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.FilesSeeHideUnHideFolders, global::System.Array.Empty<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>()), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.SftpServerList, global::System.Array.Empty<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>()), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.SftpServerDownload, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[1] { global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.SftpServerList }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.SftpServerUploadAndDelete, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[1] { global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.SftpServerList }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.WebAutomationManageExternalUsers, global::System.Array.Empty<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>()), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.WebAutomationViewAddEditDeleteWebTasks, global::System.Array.Empty<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>()), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.RemoteFilesLocationsAccess, global::System.Array.Empty<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>()), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.BoardsCreateEditDelete, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[1] { global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.BoardsSee }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.IssuesCreateModifyForwardSnooze, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[1] { global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.BoardsSee }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.IssuesArchiveAndRestore, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[1] { global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.BoardsSee }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.QuerybooksOpenAndRunQueries, global::System.Array.Empty<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>()), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.QuerybooksModify, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[1] { global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.QuerybooksOpenAndRunQueries }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Cons(new global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.QuerybooksModifyAndSave, new global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[2]
        {
            global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.QuerybooksOpenAndRunQueries,
            global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.QuerybooksModify
        }), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>.Empty))))))))))))))))))))))))))));
        global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermissionsDependencyResolver.InitStage = 2;
        // InitStage is set to 2 just above, so this guard never fires here; it stops readOnlyDict from
        // being built on a resolver whose dependencies table has not yet been assigned.
        if (global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermissionsDependencyResolver.InitStage < 2)
        {
            // static initializer for SpaceRolePermissionsDependencyResolver.readOnlyDict
            global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
        }
        // ReadOnlyDictionary wraps dependencies rather than copying it, so both fields return the
        // very same array instances for a given key. The wrapper guards only the dictionary, not
        // the arrays stored in it.
        global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermissionsDependencyResolver.readOnlyDict = new global::System.Collections.ObjectModel.ReadOnlyDictionary<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermissionsDependencyResolver.dependencies);
        // Reaching this line means all three resolver fields are assigned; if an earlier step
        // throws, InitStage stays at the last stage that was reached.
        global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermissionsDependencyResolver.InitStage = 3;
    }

    /// <summary>
    /// Chooser for Seq.choose that maps a permission to an F# option, keeping the value as Some or
    /// dropping it as None. It holds no state, so the single shared Instance can serve every call.
    /// </summary>
    [global::System.Serializable]
    internal sealed class NoneFilter : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>>
    {
        /// <summary>
        /// Internal, so code outside the assembly uses Instance; the attribute makes the debugger
        /// step over it.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal NoneFilter()
        {
        }

        /// <summary>
        /// Returns Some(elem) for every permission except None, for which it returns null. Null is
        /// the run-time form of an F# None option, which Choose reads as "skip this element". For
        /// example, Invoke(None) gives null and Invoke(TasksSeeAndRun) gives Some(TasksSeeAndRun).
        /// </summary>
        public override global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission> Invoke(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission elem)
        {
            switch (elem)
            {
                case global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission.None:
                    // Null stands for the option None here; Seq.choose only tests for it and moves
                    // to the next element.
                    return null!;
                default:
                    return global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission>.Some(elem);
            }
        }

        /// <summary>
        /// Created by NoneFilter's own type initializer, which the runtime runs before the outer
        /// static constructor reads this field, so the chooser exists by the time allPermissions is
        /// built.
        /// </summary>
        internal static readonly global::App.Connectors.SpaceRolePermissionTables.NoneFilter Instance = new global::App.Connectors.SpaceRolePermissionTables.NoneFilter();
    }

    /// <summary>
    /// An F# function of type array-to-unit that adds each array's items into one HashSet. The set
    /// is held by reference, so every call changes the same set that the creator passed in and
    /// still holds. Its only output is that changed set, because Invoke returns unit.
    /// </summary>
    [global::System.Serializable]
    internal sealed class UnionCollector : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[], global::Microsoft.FSharp.Core.Unit>
    {
        /// <summary>
        /// The set that receives the union. It is public and mutable, so assigning a new set after
        /// construction sends later Invoke calls to that new set.
        /// </summary>
        public global::System.Collections.Generic.HashSet<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission> result;

        /// <summary>
        /// Stores the caller's set, not a copy; the caller reads the merged result through its own
        /// reference once the calls are done.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal UnionCollector(global::System.Collections.Generic.HashSet<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission> result) : base()
        {
            this.result = result;
        }

        public override global::Microsoft.FSharp.Core.Unit Invoke(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[] other)
        {
            // UnionWith ignores items that are already present, so overlapping arrays merge
            // without duplicates. For example, starting from {CatalogReadAssets},
            // Invoke([CatalogReadAssets, CatalogCreateStaticAssets]) leaves {CatalogReadAssets,
            // CatalogCreateStaticAssets}. An empty array leaves the set unchanged, and a null
            // array makes UnionWith throw ArgumentNullException.
            result.UnionWith(other);
            // Null is how the F# unit value is represented at run time, so returning it ends the
            // call with unit.
            return null!;
        }
    }

    /// <summary>
    /// Turns dictionary lookups into F# options: a permission maps to Some of its prerequisite
    /// array when the dictionary has that key, or to None when it does not. It reads whichever
    /// IDictionary it was given at construction, for example dependencies or readOnlyDict.
    /// </summary>
    [global::System.Serializable]
    internal sealed class DependencyLookup : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>>
    {
        /// <summary>
        /// The dictionary that Invoke searches, hidden from debugger views. It is held by
        /// reference, so later calls see any changes made to it after construction.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::System.Collections.Generic.IDictionary<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]> objectArg;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DependencyLookup(global::System.Collections.Generic.IDictionary<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]> objectArg) : base()
        {
            // Stores the reference as given; nothing is read from the dictionary until Invoke
            // runs.
            this.objectArg = objectArg;
        }

        public override global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]> Invoke(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission value)
        {
            // Out variable for TryGetValue; its initial null is replaced when the key is found and
            // is not used otherwise.
            global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[] dependsOn = null!;
            // A key that maps to an empty array still succeeds, so Some(empty) means "no
            // prerequisites" and differs from the None returned for an unknown key. With the
            // dependencies table, TasksEditNotProjectPath gives Some([TasksSeeAndRun]),
            // FilesDownload gives Some([]), and BoardsSee gives None.
            if (this.objectArg.TryGetValue(value, out dependsOn))
            {
                return global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceRolePermission[]>.Some(dependsOn);
            }
            // Null is the F# None option. It is returned for any key the dictionary lacks, which
            // with the dependencies table includes BoardsSee and the None permission value.
            return null!;
        }
    }
}
