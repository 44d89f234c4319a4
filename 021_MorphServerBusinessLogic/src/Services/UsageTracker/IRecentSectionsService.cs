/*
 * Extends the retriever with recording a section visit, including its time and HTTP status, and
 * with removing a user or a space.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.UsageTracker;

public interface IRecentSectionsService : IRecentSectionsRetriever
{
    ValueTask RecordRecentSectionVisitAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, TrackedFeature trackedFeature, DateTime visitAt, int httpStatus);
    ValueTask RemoveUserAsync(UserId userId);
    
    ValueTask RemoveSpaceAsync(IServerSpace space);
}
