/*
 * Rename request for a webhook endpoint; the name is capped at 100 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway;

public sealed class WebHookEndpointRenameRequestDto
{
    [MaxLength(100)]
    public string Name { get; set; }
}
