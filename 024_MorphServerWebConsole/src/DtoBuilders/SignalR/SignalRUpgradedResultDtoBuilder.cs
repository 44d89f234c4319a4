/*
 * Builds the SignalR upgrade response DTO, either from the upgraded feature flags or as an
 * error-only result.
 */
using System;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto;
using Morph.Server.Dto.Error;
using Morph.Server.Dto.SignalR;

namespace Morph.Server.WebConsole.DtoBuilders.SignalR;

public static class SignalRUpgradedResultDtoBuilder
{
    public static SignalRUpgradedResultDto ToResultDto(SignalRUpgradedFeatures signalRUpgradedFeatures)
    {
        // A null argument throws rather than producing an empty DTO.
        if (signalRUpgradedFeatures is null) {
            throw new ArgumentNullException(nameof(signalRUpgradedFeatures));
        }

        // Only the computations causality-id flag is copied into the DTO.
        var dto = new SignalRUpgradedResultDto
        {
            Computations = new ComputationFeaturesDto
            {
                UseCausalityId = signalRUpgradedFeatures.ComputationsUseCausalityId
            }
        };

        return dto;
    }

    /// <summary>
    /// Sets only Error, with the GeneralError code and the given message; no feature data is filled
    /// in.
    /// </summary>
    public static SignalRUpgradedResultDto BuildGeneralError(string message)
        => new SignalRUpgradedResultDto
        {
            Error = new Error
            {
                code = ReadableErrorTopCode.GeneralError, message = message
            }
        };
}
