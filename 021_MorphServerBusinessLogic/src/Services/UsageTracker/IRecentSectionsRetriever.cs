/*
 * Returns the recent section items for a user.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.UsageTracker;

public interface IRecentSectionsRetriever
{
    ValueTask<RecentSectionItem[]> GetRecentSectionsForUser(UserId userId);
}
