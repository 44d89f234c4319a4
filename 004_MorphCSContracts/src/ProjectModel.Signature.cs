using Morph.CSContracts.ProjectSignatures;

namespace Morph.CSContracts
{
    public partial class Project
    {
        /// <summary>
        /// The outcome of checking the project's signature. A project file as this class reads and
        /// writes it carries no signature, so there is nothing to check: SignatureNotSupported (not a
        /// valid signature, so callers that require one refuse the project).
        /// </summary>
        public ProjectSignatureVerificationResult VerificationResult { get; } = new ProjectSignatureVerificationResult.SignatureNotSupported();
    }
}
