/*
 * Builds manifest resource names from this class's namespace and opens embedded resource streams
 * from its assembly. Model names get a ".Models." segment inserted, while the community lookup
 * file name is appended directly. It also exposes a SelfContainedDb built from the embeddings
 * database file name.
 */
using Morph.Ai.Services;
using System;
using System.IO;
using System.Reflection;

namespace Morph.Ai.Resources
{
    /// <summary>
    /// Describes the root resource folder in Morph.Ai, where all embedded resources are accessible via e.g.
    /// the GetManifestResourceStream calls on the Assembly reference returned from the AiResourcesRoot.Assembly Property.
    /// </summary>
    public static class AiResourcesRoot
    {
        /// <summary>
        /// Both values are computed once on first use and then cached by Lazy.
        /// </summary>
        private static readonly Lazy<string> _resourceRootNamespace = new Lazy<string>(() => typeof(AiResourcesRoot).Namespace);
        private static readonly Lazy<Assembly> _resourceRootAssembly = new Lazy<Assembly>(() => typeof(AiResourcesRoot).Assembly);

        public static string Namespace => _resourceRootNamespace.Value;
        public static Assembly Assembly => _resourceRootAssembly.Value;
        public static string CommunityLookupResourceName => _resourceRootNamespace.Value + "." + ResourceCommunityLookupFilename;

        public static Stream OpenCommunityLookupResourceStream()
        {
            var asm = _resourceRootAssembly.Value;
            // The name resolves to "Morph.Ai.Resources.community.lookup.json", and the result is
            // null if no resource has that name.
            return asm.GetManifestResourceStream(CommunityLookupResourceName);
        }

        public static string GetModelResourceName(string modelName)
        {
            // Example: "x.bin" becomes "Morph.Ai.Resources.Models.x.bin".
            return _resourceRootNamespace.Value + ".Models." + modelName;
        }

        public static Stream OpenModelResourceStream(string modelName)
        {
            var asm = _resourceRootAssembly.Value;
            // GetManifestResourceStream returns null when no resource has that name, so callers
            // must check for null.
            return asm.GetManifestResourceStream(GetModelResourceName(modelName));
        }

        private static Lazy<SelfContainedDb> _embeddingsDb()
        {
            return new Lazy<SelfContainedDb>(() => new SelfContainedDb(EmbeddingsDbFileName));
        }

        public static SelfContainedDb EmbeddingsDb
        {
            get
            {
                return _embeddingsDb().Value;
            }
        }

        /// <summary>
        /// Passed to SelfContainedDb as its file name.
        /// </summary>
        public const string EmbeddingsDbFileName = "embeddings.db";

        public const string ResourceCommunityLookupFilename = "community.lookup.json";

        public static class Domains
        {
            public const string ActionEmbedding = "action-embedding";

        }
    }


}
