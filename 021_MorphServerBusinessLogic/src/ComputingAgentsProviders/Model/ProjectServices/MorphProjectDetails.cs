/*
 * Holds what is known about one project: its default note, optional full path, parameters,
 * result-table outcome and signature verification result. The result-table outcome is one of three
 * nested subtypes, told apart by type test: Success carries the table, Error carries a message,
 * and Skipped carries nothing.
 */
using System;
using Morph.CSContracts.ProjectSignatures;

namespace Morph.Server.FSLogic.Models
{
    public abstract class ProjectResultTableEvaluationResult
    {
        public class Success : ProjectResultTableEvaluationResult
        {
            public Success(string resultTable)
            {
                this.ResultTable = resultTable;
            }

            public string ResultTable { get; set; }
        }
        public class Error : ProjectResultTableEvaluationResult
        {
            public Error(string error)
            {
                this.ErrorMessage = error;
            }

            public string ErrorMessage { get; set; }
        }
        public class Skipped : ProjectResultTableEvaluationResult
        {
        }
    }
    public sealed class MorphProjectDetails
    {

        public string DefaultNote { get; set; } = string.Empty;
        public string? FullPath { get; set; } = null;
        public Morph.Server.BusinessLogic.ComputingAgentsProviders.ProjectServices.MorphParameter[] Parameters { get; set; }=Array.Empty<Morph.Server.BusinessLogic.ComputingAgentsProviders.ProjectServices.MorphParameter>();
        /// <summary>
        /// An instance whose result table was never set reads as Skipped rather than null;
        /// signature verification likewise defaults to SignatureNotSupported.
        /// </summary>
        public ProjectResultTableEvaluationResult ResultTable { get; set; } = new ProjectResultTableEvaluationResult.Skipped();
        public ProjectSignatureVerificationResult ProjectSignatureVerificationResult { get; set; } = new ProjectSignatureVerificationResult.SignatureNotSupported();
    }
}
