/*
 * Carries the parameters, error messages, signature check and result table produced for a project.
 * Empty builds a new instance on every access, with empty arrays and both nested results null, so
 * callers may change it freely.
 */
using Morph.CSContracts.ProjectSignatures;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    public class ParameterInfoResult
    {
        public static ParameterInfoResult Empty => new ParameterInfoResult { Parameters = System.Array.Empty<MorphParameter>(), Errors = System.Array.Empty<string>(), EditorInfo = null, ResultTable = null };

        public MorphParameter[] Parameters { get; set; }  = System.Array.Empty<MorphParameter>();
        public string[] Errors { get; set; } = System.Array.Empty<string>();
        public ProjectSignatureVerificationResult EditorInfo { get; set; }

        public ProjectResultTableEvaluationResult ResultTable { get; set; }
    }
}
