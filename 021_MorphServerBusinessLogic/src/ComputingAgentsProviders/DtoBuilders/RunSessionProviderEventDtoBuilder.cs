/*
 * Maps provider-level run session events between the RPC DTO subclasses and the server model
 * subclasses. Three kinds are handled in each direction: a changed run session count, a failed
 * partial stream upload with its output data token and reason, and an error text. Both methods
 * copy fields one to one and throw NotSupportedException for any other subtype, so a new event
 * kind needs a case in both switches.
 */
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class RunSessionProviderEventDtoBuilder
{
    public static RunSessionProviderEvent ToModel(RunSessionProviderEventDto dto)
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));

        // Matching is on the DTO's runtime subclass, and any subclass not listed falls to the
        // default branch and throws.
        switch (dto)
        {
            case RunSessionProviderEventDto.RunSessionsCountChanged runSessionsCountChanged:
                return new RunSessionProviderEvent.RunSessionsCountChanged(
                    runSessionsCountChanged.RunSessionsCount
                );
            case RunSessionProviderEventDto.PartialStreamUploadFailed
                partialStreamUploadFailed:
                return new RunSessionProviderEvent.PartialStreamUploadFailed(
                    partialStreamUploadFailed.OutputDataToken,
                    partialStreamUploadFailed.Reason
                );
            case RunSessionProviderEventDto.ErrorOccured errorOccured:
                return new RunSessionProviderEvent.ErrorOccured(errorOccured.ErrorText);
            default:
                throw new NotSupportedException();
        }
    }

    public static RunSessionProviderEventDto ToDto(RunSessionProviderEvent model)
    {
        if (model == null) throw new ArgumentNullException(nameof(model));

        switch (model)
        {
            case RunSessionProviderEvent.RunSessionsCountChanged runSessionsCountChanged:
                return new RunSessionProviderEventDto.RunSessionsCountChanged
                {
                    RunSessionsCount = runSessionsCountChanged.RunSessionsCount,
                };
            case RunSessionProviderEvent.PartialStreamUploadFailed partialStreamUploadFailed:
                // The DTO is filled through initializer properties, whereas ToModel passes the
                // token and reason to the model positionally, so argument order matters only on
                // the model side.
                return new RunSessionProviderEventDto.PartialStreamUploadFailed
                {
                    Reason = partialStreamUploadFailed.Reason,
                    OutputDataToken = partialStreamUploadFailed.OutputDataToken,
                };
            case RunSessionProviderEvent.ErrorOccured errorOccured:
                return new RunSessionProviderEventDto.ErrorOccured
                {
                    ErrorText = errorOccured.ErrorText,
                };
            default:
                throw new NotSupportedException();
        }
    }
}
