/*
 * Gathers what a user interface shows about one project: assignable and calculated parameters,
 * upload acceptance, a default note, the full path, a result-table evaluation and a signature
 * verification result. The constructor copies each argument into its field without checks, and
 * each property returns one field.
 */
using System;

using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.CSContracts.ProjectSignatures;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Represents <see cref="MorphProject"/> information for use within user interfaces
    /// </summary>
    [Serializable]
    public sealed class MorphProjectDetails
    {
        internal ProjectResultTableEvaluationResult resultTable;

        internal ProjectSignatureVerificationResult projectSignatureVerificationResult;

        internal MorphParameter[] parameters;

        internal string fullPath;

        internal string defaultNote;

        internal MorphParameter[] calculatedParameters;

        /// <summary>
        /// This flag is passed to the constructor on its own; nothing here derives it from the
        /// parameter arrays, so a caller must keep the flag and the parameters consistent.
        /// </summary>
        internal bool acceptsUploads;

        /// <summary>
        /// The argument order differs from the field order, and the two parameter arrays share a
        /// type, so swapping assignable and calculated parameters compiles silently.
        /// </summary>
        public MorphProjectDetails(MorphParameter[] assignableParameters, MorphParameter[] calculatedParameters,
            bool acceptsUploads, string defaultNote, string fullPath, ProjectResultTableEvaluationResult resultTable,
            ProjectSignatureVerificationResult projectSignatureVerificationResult)
        {
            // The assignableParameters argument lands in the field named parameters, which
            // AssignableParameters returns.
            this.parameters = assignableParameters;
            this.calculatedParameters = calculatedParameters;
            this.acceptsUploads = acceptsUploads;
            this.defaultNote = defaultNote;
            this.fullPath = fullPath;
            this.resultTable = resultTable;
            this.projectSignatureVerificationResult = projectSignatureVerificationResult;
        }

        /// <summary>The parameters a run can be given values for.</summary>
        public MorphParameter[] AssignableParameters => parameters;

        public MorphParameter[] CalculatedParameters => calculatedParameters;

        /// <summary>Whether the project takes uploaded files (it has an uploads parameter).</summary>
        public bool AcceptsUploads => acceptsUploads;

        public string DefaultNote => defaultNote;

        public string FullPath => fullPath;

        public ProjectResultTableEvaluationResult ResultTable => resultTable;

        public ProjectSignatureVerificationResult ProjectSignatureVerificationResult => projectSignatureVerificationResult;
    }
}
