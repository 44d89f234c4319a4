/*
 * Suspends ACL entries by id: at least one id, plus an optional reason capped at 1000 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;

public class WebSpaceAclBatchSuspendRequestDto
{
    [MinLength(1)]
    public string[] Ids { get; set; } = null!;
    
    [MaxLength(1000, ErrorMessage = "Maximum Suspension Reason length (1000 characters) exceeded.")]
    public string? SuspensionReason { get; set; }
}
