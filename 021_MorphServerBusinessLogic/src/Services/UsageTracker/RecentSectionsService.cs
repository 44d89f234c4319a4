/*
 * Keeps each user's most recent sections, per space and feature, in the user data repository. A
 * visit first passes several filters. ApplyVisit then rewrites the stored list, most recent first,
 * inside the repository's update call. Reads map the stored records back to items and stop at six.
 * Removing a user or a space deletes their stored records and adds a five-minute entry to a TTL
 * dictionary, so any visit for that user or space in those five minutes is dropped.
 */
namespace Morph.Server.BusinessLogic.Services.UsageTracker;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.UserData;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

public class RecentSectionsService : IRecentSectionsService, IRecentSectionsRetriever
{
	private const int Capacity = 6;

	/// <summary>
	/// If the newest entry was first visited less than this long ago, a visit to a new section
	/// replaces that entry instead of pushing it down the list.
	/// </summary>
	private static readonly TimeSpan QuickSwitchWindow = TimeSpan.FromSeconds(10);

	private readonly ITTLConcurrentDictionary<UserId, object> _removedUsers;

	private readonly ITTLConcurrentDictionary<string, object> _removedSpaces;

	private readonly UserDataRepository _userData;

	private readonly IServerLogger _logger;

	public RecentSectionsService(ITTLConcurrentDictionary<UserId, object> removedUsers, ITTLConcurrentDictionary<string, object> removedSpaces, UserDataRepository userData, IServerLogger logger)
	{
		_removedUsers = removedUsers;
		_removedSpaces = removedSpaces;
		_userData = userData;
		_logger = logger;
	}

	public ValueTask RecordRecentSectionVisitAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, TrackedFeature trackedFeature, DateTime visitAt, int httpStatus)
	{
		// Visits by the anonymous and legacy space-password identities are never stored.
		if (initiatorContext.UserIdentity.UserId.Equals(WellKnownUserId.Anonymous) || initiatorContext.UserIdentity.UserId.Equals(WellKnownUserId.SpacePwdLegacy))
		{
			return new ValueTask();
		}
		if (_removedUsers.TryGetValue(initiatorContext.UserIdentity.UserId, out var _) || _removedSpaces.TryGetValue(serverSpace.NameNormalized, out var _))
		{
			return new ValueTask();
		}
		if (httpStatus < 200 || httpStatus >= 300)
		{
			return new ValueTask();
		}
		// Only user initiators of the web subtype count; other kinds of initiator are ignored.
		if (!(initiatorContext.Initiator is InitiatorType.User u) || !u.u.Subtype.IsWeb)
		{
			return new ValueTask();
		}
		try
		{
			string userId = initiatorContext.UserIdentity.UserId.AsString();
			// The lambda receives the current list and returns the new one. Any failure here is
			// logged and the visit is lost; nothing is thrown to the caller.
			_userData.UpdateRecentPlacesForUser(userId, (IReadOnlyList<RecentPlaceRecord> current) => ApplyVisit(current, userId, serverSpace.Name, trackedFeature.ToString(), visitAt));
		}
		catch (Exception ex)
		{
			_logger.LogException(ex, "Failed to record a recent place visit");
		}
		return new ValueTask();
	}

	public ValueTask<RecentSectionItem[]> GetRecentSectionsForUser(UserId userId)
	{
		try
		{
			IReadOnlyList<RecentPlaceRecord> readOnlyList = _userData.GetRecentPlacesForUser(userId.AsString());
			List<RecentSectionItem> list = new List<RecentSectionItem>(readOnlyList.Count);
			foreach (RecentPlaceRecord item in readOnlyList)
			{
				RecentSectionItem? recentSectionItem = TryMapToItem(item);
				if (recentSectionItem.HasValue)
				{
					list.Add(recentSectionItem.Value);
				}
				// Stops after six mapped items. Records that fail to map do not count toward that
				// limit.
				if (list.Count >= 6)
				{
					break;
				}
			}
			return new ValueTask<RecentSectionItem[]>(list.ToArray());
		}
		catch (Exception ex)
		{
			_logger.LogException(ex, "Failed to read recent places for a user");
			return new ValueTask<RecentSectionItem[]>(Array.Empty<RecentSectionItem>());
		}
	}

	public ValueTask RemoveUserAsync(UserId userId)
	{
		_removedUsers.AddOrUpdate(userId, null, DateTime.UtcNow.AddMinutes(5.0));
		try
		{
			_userData.DeleteRecentPlacesForUser(userId.AsString());
		}
		catch (Exception ex)
		{
			_logger.LogException(ex, "Failed to delete recent places for a removed user");
		}
		return new ValueTask();
	}

	public ValueTask RemoveSpaceAsync(IServerSpace space)
	{
		_removedSpaces.AddOrUpdate(space.NameNormalized, null, DateTime.UtcNow.AddMinutes(5.0));
		try
		{
			_userData.DeleteRecentPlacesForSpace(space.Name);
		}
		catch (Exception ex)
		{
			_logger.LogException(ex, "Failed to delete recent places for a removed space");
		}
		return new ValueTask();
	}

	private static List<RecentPlaceRecord> ApplyVisit(IReadOnlyList<RecentPlaceRecord> currentMostRecentFirst, string userId, string spaceName, string featureType, DateTime nowUtc)
	{
		List<RecentPlaceRecord> list = new List<RecentPlaceRecord>(currentMostRecentFirst);
		// Example: with [A,B], most recent first, a visit to B gives [B,A], keeping B's
		// first-visit time and setting its last visit to now.
		int num = list.FindIndex((RecentPlaceRecord e) => e.SpaceName == spaceName && e.FeatureType == featureType);
		if (num >= 0)
		{
			RecentPlaceRecord recentPlaceRecord = list[num];
			list.RemoveAt(num);
			list.Insert(0, new RecentPlaceRecord(userId, spaceName, featureType, recentPlaceRecord.FirstVisitAt, nowUtc));
			return list;
		}
		// Example: front entry A was first visited at t. A visit to a new section C at t+5s
		// replaces A with C. The same visit at t+15s inserts C ahead of A.
		if (list.Count > 0 && nowUtc - list[0].FirstVisitAt < QuickSwitchWindow)
		{
			list[0] = new RecentPlaceRecord(userId, spaceName, featureType, nowUtc, nowUtc);
			return list;
		}
		list.Insert(0, new RecentPlaceRecord(userId, spaceName, featureType, nowUtc, nowUtc));
		if (list.Count > 6)
		{
			// Only the insert path makes the list longer, so trimming to six is needed only here.
			list.RemoveRange(6, list.Count - 6);
		}
		return list;
	}

	private static RecentSectionItem? TryMapToItem(RecentPlaceRecord record)
	{
		TrackedFeature trackedFeature;
		// The caller skips any record whose stored feature name does not parse as a
		// TrackedFeature.
		if (!Enum.TryParse<TrackedFeature>(record.FeatureType, out trackedFeature))
		{
			return null;
		}
		return new RecentSectionItem(record.SpaceName, trackedFeature, record.FirstVisitAt, record.LastVisitAt);
	}
}
