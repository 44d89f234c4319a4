/*
 * Turns feature activity into recent-section updates through one event queue.
 * RecordFeatureActivityAsync wraps each call in a RecordFeatureActivity event and enqueues it.
 * HandleAsync later sends that event to the recent-sections service, along with user account
 * deletions and space deletions.
 */
namespace Morph.Server.BusinessLogic.Services.UsageTracker;

using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

public class RecordFeatureActivity : InternalServiceEvent
{
	public InitiatorContext InitiatorContext { get; }

	public IServerSpace ServerSpace { get; }

	public TrackedFeature TrackedFeature { get; }

	public TimeSpan Elapsed { get; }

	public int HttpStatus { get; }

	public RecordFeatureActivity(InitiatorContext initiator, IServerSpace space, TrackedFeature feature, TimeSpan elapsed, int status)
		: base("RecordFeatureActivity", "None")
	{
		InitiatorContext = initiator;
		ServerSpace = space;
		TrackedFeature = feature;
		Elapsed = elapsed;
		HttpStatus = status;
	}
}

public class SectionUsageTrackerCoordinator : ValdelioEventHandlerBase<EventBase>, ISectionUsageTracker
{
	private IRecentSectionsService _recentSectionsService;

	private IMailboxQueue<EventBase> _queue;

	/// <summary>
	/// RecordFeatureActivity is not listed here; it reaches the queue through
	/// RecordFeatureActivityAsync.
	/// </summary>
	public override Type[] KnownMessageTypes => new Type[2]
	{
		typeof(UserAccountDeletedEvent),
		typeof(SpaceDeletedEvent)
	};

	public SectionUsageTrackerCoordinator(IMailboxQueue<EventBase> queue, IServerLogger directLogger, IEventBusService eventBus, IRecentSectionsService recentSectionsService)
		: base(queue, directLogger, eventBus)
	{
		_recentSectionsService = recentSectionsService;
		_queue = queue;
	}

	public async ValueTask RecordFeatureActivityAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, TrackedFeature trackedFeature, TimeSpan elapsed, int httpStatus)
	{
		// The caller waits only for the event to be enqueued, not for the visit to be recorded.
		await _queue.EnqueueAsync(new RecordFeatureActivity(initiatorContext, serverSpace, trackedFeature, elapsed, httpStatus));
	}

	public override async Task HandleAsync(EventBase message)
	{
		if (message is RecordFeatureActivity recordFeatureActivity)
		{
			// The event's Timestamp becomes the visit time.
			await _recentSectionsService.RecordRecentSectionVisitAsync(recordFeatureActivity.InitiatorContext, recordFeatureActivity.ServerSpace, recordFeatureActivity.TrackedFeature, recordFeatureActivity.Timestamp, recordFeatureActivity.HttpStatus);
			return;
		}
		if (message is UserAccountDeletedEvent userAccountDeletedEvent)
		{
			// The deleted account's user id is taken from OriginalUserAccount. Message types not
			// matched by any branch are ignored.
			await _recentSectionsService.RemoveUserAsync(userAccountDeletedEvent.OriginalUserAccount.UserId);
			return;
		}
		if (message is SpaceDeletedEvent spaceDeletedEvent)
		{
			await _recentSectionsService.RemoveSpaceAsync(spaceDeletedEvent.Space);
		}
	}
}
