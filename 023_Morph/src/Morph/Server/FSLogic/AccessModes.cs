/*
 * Three int-backed enums set the access level for desktop repository use, for tasks and for web
 * files. Each starts with Disabled = 0, so a default-initialized value grants no access, and each
 * ends with FullAccess.
 */
namespace Morph.Server.FSLogic
{
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public enum RepositoryAccessForDesktop : int
    {
        Disabled = 0,
        ReadOnly = 1,
        FullAccess = 2,
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public enum TaskAccessMode : int
    {
        Disabled = 0,
        LockTask = 1,
        LockProject = 2,
        FullAccess = 3,
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public enum WebFilesAccessMode : int
    {
        Disabled = 0,
        /// <summary>
        /// The enum has no Flags attribute, so each value is a single mode rather than a set of
        /// bits to combine.
        /// </summary>
        OnlyDownload = 1,
        OnlyUpload = 2,
        FullAccess = 3,
    }
}
