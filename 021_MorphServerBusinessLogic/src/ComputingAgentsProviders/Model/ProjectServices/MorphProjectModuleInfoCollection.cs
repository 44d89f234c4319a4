/*
 * Lists a project's modules, each with a name, a default flag and its parameters, next to the
 * project's default note and signature verification result. Both constructors assign every
 * property at once by tuple deconstruction.
 */
using Morph.CSContracts.ProjectSignatures;

namespace Morph.Server.FSLogic.Models
{
    public sealed class MorphProjectModuleInfoCollection
    {
        /// <summary>
        /// The property initializers run before this body, so a null argument replaces the empty
        /// default; passing null modules yields null, not an empty array.
        /// </summary>
        public MorphProjectModuleInfoCollection(ProjectSignatureVerificationResult projectSignatureVerificationResult, string defaultNote, MorphProjectModuleInfo[] modules) =>
            (ProjectSignatureVerificationResult, DefaultNote, Modules) = (projectSignatureVerificationResult, defaultNote, modules);

        public string DefaultNote { get; set; } = string.Empty;

        public MorphProjectModuleInfo[] Modules { get; set; } = System.Array.Empty<MorphProjectModuleInfo>();
        
        public ProjectSignatureVerificationResult ProjectSignatureVerificationResult { get; set; } = new ProjectSignatureVerificationResult.SignatureNotSupported();
    }
    public sealed class MorphProjectModuleInfo
    {
        public MorphProjectModuleInfo(string moduleName, bool isDefault, MorphParameter[] parameters) =>
            (ModuleName, IsDefault, Parameters) = (moduleName, isDefault, parameters);
        /// <summary>
        /// Has no initializer, so it holds only what the constructor passed.
        /// </summary>
        public string           ModuleName { get; set; }
        public bool             IsDefault { get; set; }
        public MorphParameter[]    Parameters { get; set; } = System.Array.Empty<MorphParameter>();
    }
}
