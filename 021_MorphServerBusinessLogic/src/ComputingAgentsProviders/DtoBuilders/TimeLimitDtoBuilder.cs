using System;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.Engine;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

/// <summary>
/// Provides builder methods to transform to external time limit DTOs (<see cref="RunSessionTimeLimitDto"/>).
/// and internal time limit models (<see cref="RunSessionTimeLimit"/>)
/// </summary>
public static class TimeLimitDtoBuilder
{
    /// <summary>
    /// Creates a model from the given DTO.
    /// </summary>
    /// <param name="dto">The DTO to convert.</param>
    /// <returns>The created model.</returns>
    /// <exception cref="ArgumentNullException">Thrown if the DTO is null.</exception>
    /// <exception cref="NotSupportedException">Thrown if the DTO is not supported.</exception>
    public static RunSessionTimeLimit ToModel(RunSessionTimeLimitDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        switch (dto)
        {
            case RunSessionTimeLimitDtoNoLimit:
            {
                return RunSessionTimeLimit.NoLimit;
            }
            case RunSessionTimeLimitDtoCancelAfter cancelAfter:
            {
                // Ticks are put into a TimeSpan as they are, so a zero or negative value reaches
                // the model without checks.
                return RunSessionTimeLimit.NewCancelAfter(new TimeSpan(cancelAfter.TimeSpanTicks));
            }
            case RunSessionTimeLimitDtoFailAfter failAfter:
            {
                return RunSessionTimeLimit.NewFailAfter(new TimeSpan(failAfter.TimeSpanTicks));
            }
        }

        // A DTO subtype with no case above lands here.
        throw new NotSupportedException();
    }
    
    /// <summary>
    /// Creates a DTO from the given model.
    /// </summary>
    /// <param name="model">The model to convert.</param>
    /// <returns>The created DTO.</returns>
    /// <exception cref="ArgumentNullException">Thrown if the model is null.</exception>
    /// <exception cref="NotSupportedException">Thrown if the model is not supported.</exception>
    public static RunSessionTimeLimitDto ToDto(RunSessionTimeLimit model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        switch (model)
        {
            // No limit is a case without fields, so it is tested through its flag instead of by
            // type.
            case var _ when model.IsNoLimit:
            {
                return new RunSessionTimeLimitDtoNoLimit();
            }
            case RunSessionTimeLimit.CancelAfter cancelAfter:
            {
                return new RunSessionTimeLimitDtoCancelAfter(cancelAfter.Item);
            }
            case RunSessionTimeLimit.FailAfter failAfter:
            {
                return new RunSessionTimeLimitDtoFailAfter(failAfter.Item);
            }
        }

        throw new NotSupportedException();
    }
}
