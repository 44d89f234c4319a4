/*
 * Records feature activity in a space for an initiator, including the elapsed time and the HTTP
 * status.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.UsageTracker;

public interface ISectionUsageTracker
{
    ValueTask RecordFeatureActivityAsync(InitiatorContext initiatorContext, IServerSpace serverSpace,
        TrackedFeature trackedFeature, TimeSpan elapsed, int httpStatus);
}
