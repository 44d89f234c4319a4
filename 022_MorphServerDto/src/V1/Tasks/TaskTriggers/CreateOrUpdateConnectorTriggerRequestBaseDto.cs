/*
 * Adds a required connector name, up to 1000 characters, to poller trigger requests that go
 * through a connector.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class CreateOrUpdateConnectorTriggerRequestBaseDto<TFilter> :
    CreateOrUpdatePollerTriggerRequestBaseDto<TFilter>
    where TFilter : PollerFilterBaseDto
{
    [MaxLength(1000)]
    [Required]
    public string? ConnectorName { get; set; } = null!;
}
