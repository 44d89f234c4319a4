/*
 * A web-task sync error whose type is fixed to GatewayUnreachable. Its message array must not be
 * null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public sealed class GatewayUnreachableErrorDto : WebTaskSyncErrorDto
{
    public GatewayUnreachableErrorDto(string[] errorMessage) : base (WebTaskSyncErrorTypeDto.GatewayUnreachable, errorMessage)
    {
    }
}
