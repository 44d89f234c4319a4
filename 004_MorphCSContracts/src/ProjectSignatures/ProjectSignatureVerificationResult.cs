using System;

namespace Morph.CSContracts.ProjectSignatures
{
    /// <summary>
    /// The outcome of checking a project's signature: signed and valid, signed but not matching, or
    /// a project kind that carries no signature.
    /// </summary>
    [Serializable]
    public abstract class ProjectSignatureVerificationResult
    {
        private ProjectSignatureVerificationResult()
        {
        }

        /// <summary>
        /// The project carries no signature that can be checked.
        /// </summary>
        [Serializable]
        public sealed class SignatureNotSupported : ProjectSignatureVerificationResult
        {
            public SignatureNotSupported()
            {
            }
        }

        /// <summary>
        /// The signature matches the project's content; it names who edited the project last and when.
        /// </summary>
        [Serializable]
        public sealed class ValidSignature : ProjectSignatureVerificationResult
        {
            /// <summary>
            /// The text shown in place of a signature when a project is not validly signed.
            /// </summary>
            public const string NotSignedMessage = "Not signed";

            public ValidSignature(string signatureString, string editedBy, DateTime lastEdited)
            {
                SignatureString = signatureString;
                EditedBy = editedBy;
                LastEdited = lastEdited;
            }

            public string SignatureString { get; }
            public string EditedBy { get; }
            public DateTime LastEdited { get; }
        }

        /// <summary>
        /// The project is signed, but the signature does not match its content.
        /// </summary>
        [Serializable]
        public sealed class SignatureMismatch : ProjectSignatureVerificationResult
        {
            public SignatureMismatch(string reason)
            {
                Reason = reason;
            }

            public string Reason { get; }
        }
    }
}
