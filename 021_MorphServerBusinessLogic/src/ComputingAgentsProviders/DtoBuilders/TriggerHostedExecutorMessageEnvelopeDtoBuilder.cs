namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

using System;
using Morph.AgentContracts.RPCModels.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

/// <summary>
/// The class responsible for building dtos out of model and vice versa for the HostedExecutorMessageEnvelope type.
/// </summary>
public static class TriggerHostedExecutorMessageEnvelopeDtoBuilder
{
    /// <summary>
    /// Converts the <paramref name="envelope"/> into dto.
    /// </summary>
    /// <exception cref="NotSupportedException">Unsupported payload dto type.</exception>
    public static HostedExecutorMessageEnvelopeDto ToDto(this HostedExecutorMessageEnvelope envelope)
    {
        // No null check: a null envelope throws NullReferenceException. The payload conversion
        // rejects unsupported payloads.
        return new HostedExecutorMessageEnvelopeDto
            {
                HostedExecutorId = envelope.HostedExecutorId.AsString(),
                Payload = envelope.Payload.ToDto()
            };
    }

    /// <summary>
    /// Converts the <paramref name="envelopeDto"/> into model.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="envelopeDto"/> is null and cannot be converted into a model.</exception>
    /// <exception cref="NotSupportedException">Unsupported payload model type.</exception>
    public static HostedExecutorMessageEnvelope ToModel(this HostedExecutorMessageEnvelopeDto envelopeDto)
    {
        if (envelopeDto == null) throw new ArgumentNullException(nameof(envelopeDto));

        return new HostedExecutorMessageEnvelope(
            TriggerExecutorInstanceKey.FromString(envelopeDto.HostedExecutorId),
            envelopeDto.Payload.ToModel()
        );
    }
}
