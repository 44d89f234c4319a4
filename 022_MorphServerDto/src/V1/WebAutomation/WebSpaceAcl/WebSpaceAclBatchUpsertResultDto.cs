/*
 * Reports succeeded and skipped-duplicate counts, plus any per-email validation errors.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;

public class WebSpaceAclBatchUpsertResultDto
{
    public int Succeeded { get; set; }

    public int DuplicatesSkipped { get; set; }

    public UpdateManyWebSpaceAclErrorDto[]? ValidationErrors { get; set; }
}
