/*
 * Converts the result of a project signature check into an EditorInfoDto that reports who last
 * edited the project and when, or why the check failed.
 */
using Morph.CSContracts.ProjectSignatures;
using Morph.Server.Dto.V1.Projects;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class EditorInfoDtoBuilder
    {
        public static EditorInfoDto ToDto(ProjectSignatureVerificationResult verificationResult)
        {
            if (verificationResult == null) throw new ArgumentNullException("verificationResult");

            // A mismatch fills only ErrorText. A valid signature fills the editor and time and
            // clears the error. An unsupported signature returns an empty DTO. Any other result
            // type throws.
            switch (verificationResult)
            {
                case ProjectSignatureVerificationResult.SignatureMismatch notSigned:
                    return new EditorInfoDto
                    {
                        ErrorText = notSigned.Reason
                    };
                case ProjectSignatureVerificationResult.ValidSignature signed:
                    return new EditorInfoDto
                    {
                        EditedBy = signed.EditedBy,
                        ErrorText = null,
                        LastEdited = signed.LastEdited
                    };
                case ProjectSignatureVerificationResult.SignatureNotSupported:
                    return new EditorInfoDto();
                default:
                    throw new NotSupportedException("ProjectSignatureVerificationResult not supported");
            }
        }
    }
}
