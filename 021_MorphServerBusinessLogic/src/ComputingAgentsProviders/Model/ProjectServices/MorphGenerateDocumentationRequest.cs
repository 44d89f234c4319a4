/*
 * Request and response types for documentation generation. The request pairs repository caching
 * details with a project path, and the response gives the generated file's path and a last-updated
 * time.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Models
{
    public sealed class MorphGenerateDocumentationRequest
    {
        /// <summary>
        /// Leaves both properties unassigned, so callers must set them before use.
        /// </summary>
        public MorphGenerateDocumentationRequest()
        {
        }

        public MorphGenerateDocumentationRequest(RepositoryCachingDetails repositoryToken, string projectPath)
        {
            RepositoryToken = repositoryToken;
            ProjectPath = projectPath;
        }

        public RepositoryCachingDetails    RepositoryToken { get; set; } = null!;
        public string ProjectPath { get; set; } = null!;
    }

    public sealed class MorphGenerateDocumentationResponse
    {
        public string DocumentationFilePath { get; set; } = null!;
        public System.DateTime DocLastUpdated { get; set; }
    }
}
