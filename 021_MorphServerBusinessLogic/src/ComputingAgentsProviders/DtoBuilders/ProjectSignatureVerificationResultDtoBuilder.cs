/*
 * Converts project signature verification results between the shared contract model and the RPC
 * DTO. It matches one of three cases (mismatch, valid signature or unsupported) and rebuilds the
 * same case on the other side. Any other case throws NotSupportedException.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

using Dto = Morph.AgentContracts.RPCModels.ProjectServices.ProjectSignatureVerificationResultDto;
using Model = Morph.CSContracts.ProjectSignatures.ProjectSignatureVerificationResult;

public static class ProjectSignatureVerificationResultDtoBuilder
{
    public static Model ToModel(Dto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }
        
        switch (dto)
        {
            case Dto.SignatureMismatch mismatch:
                return new Model.SignatureMismatch(mismatch.Reason);
            case Dto.ValidSignature validSignature:
                // Signature string, editor and last-edit time are passed by position, in the order
                // the model constructor takes them.
                return new Model.ValidSignature(validSignature.SignatureString, validSignature.EditedBy, validSignature.LastEdited);
            // The unsupported case carries no data, so only its type is matched.
            case Dto.SignatureNotSupported _:
                return new Model.SignatureNotSupported();
            default:
                throw new NotSupportedException("specified type of ProjectSignatureVerificationResultDto is not supported");
        }
    }
    
    public static Dto ToDto(Model model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }
        
        switch (model)
        {
            case Model.SignatureMismatch mismatch:
                return new Dto.SignatureMismatch()
                {
                    Reason = mismatch.Reason
                };
            case Model.ValidSignature validSignature:
                // All three fields of the valid case are copied across by name.
                return new Dto.ValidSignature()
                {
                    SignatureString = validSignature.SignatureString,
                    EditedBy = validSignature.EditedBy,
                    LastEdited = validSignature.LastEdited
                };
            case Model.SignatureNotSupported _:
                return new Dto.SignatureNotSupported();
            default:
                throw new NotSupportedException("specified type of ProjectSignatureVerificationResultDto is not supported");
        }
    }
}
