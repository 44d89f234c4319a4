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

        /// <summary>
        /// Default note text, also carried by MorphProjectModuleInfoCollection.
        /// </summary>
        internal string defaultNote;

        /// <summary>
        /// Calculated parameters live in their own array, separate from parameters.
        /// </summary>
        internal MorphParameter[] calculatedParameters;

        internal bool acceptsUploads;
    }
}
