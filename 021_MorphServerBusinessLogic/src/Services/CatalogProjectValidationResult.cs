/*
 * Describes the outcome of validating a catalog project as one base type with four nested
 * subclasses, each setting only the properties that apply to its case. Only Ok sets IsSuccess to
 * true. The other three leave it false and carry either a message or a list of parameter names.
 */
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services
{
    public class CatalogProjectValidationResult
    {
        public bool IsSuccess { get; protected set; }
        public string Message { get; protected set; }
        /// <summary>
        /// Null unless the result is MissingParameters or NotAssignableParameters.
        /// </summary>
        public string[] ParameterNames { get; protected set; }

        public class Ok : CatalogProjectValidationResult
        {
            public Ok()
            {
                IsSuccess = true;
            }
        }

        public class ProjectFileIssues : CatalogProjectValidationResult
        {
            public ProjectFileIssues(string message)
            {
                Message = message;
            }
        }

        public class MissingParameters : CatalogProjectValidationResult
        {
            public MissingParameters(IEnumerable<string> parameterNames)
            {
                // A null sequence becomes an empty array, so this case never has null names;
                // ToArray copies, so later changes to the source are not seen.
                ParameterNames = parameterNames?.ToArray() ?? System.Array.Empty<string>();
            }
        }

        public class NotAssignableParameters : CatalogProjectValidationResult
        {
            public NotAssignableParameters(IEnumerable<string> parameterNames)
            {
                ParameterNames = parameterNames?.ToArray() ?? System.Array.Empty<string>();
            }
        }
    }

}
