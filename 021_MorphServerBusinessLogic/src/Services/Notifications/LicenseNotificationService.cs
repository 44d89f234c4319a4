/*
 * Sends a license-expiry email notice at most once for each license update. OnLicenseChange works
 * out from the new license the local time at which a notice becomes due and stores it as the
 * pending request. A timer ticking every minute checks that request; once it is due, the timer
 * enqueues a render-and-send email command on the event bus and clears the request. The pending
 * request is the only state shared between the license-change path and the timer thread.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Commands;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using Morph.Server.FSLogic.Models.Mail;
using Morph.Engine.Licensing;
using ITimer = Morph.Server.FSLogic.Interfaces.ITimer;
using LicenseResultForClients = Morph.Engine.Licensing.Types.LicenseResultForClients;

# nullable enable

namespace Morph.Server.BusinessLogic.Services.Notifications;

public class LicenseNotificationService : ILicenseNotificationService, IDisposable
{
	private readonly IEventBusPipe<LicenseNotificationService> _eventBus;
	private readonly IDateTimeProvider _dateTimeProvider;

	/// <summary>
	/// Licence check interval.
	/// </summary>
	private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(1);

	/// <summary>
	/// How long to show the notification to users before the license expiration.
	/// </summary>
	private static readonly TimeSpan NotificationTimeRemaining = TimeSpan.FromDays(3);

	private readonly ITimer _timer;

	internal NotificationRequest<LicenseResultForClients.License>? NextNotification => _nextNotification;

	private NotificationRequest<LicenseResultForClients.License>? _nextNotification;

	/// <summary>
	/// Converts the provider's UTC clock to local time so it compares correctly with the local-kind
	/// dates stored in requests.
	/// </summary>
	private DateTime LocalNow => _dateTimeProvider.UtcNow.ToLocalTime();

	public LicenseNotificationService(
		IEventBusPipe<LicenseNotificationService> eventBus,
		IDateTimeProvider dateTimeProvider,
		ITimerFactory timerFactory)
	{
		_eventBus = eventBus;
		_dateTimeProvider = dateTimeProvider;
		_timer = timerFactory.CreateTimer(CheckCallback, null, CheckInterval, CheckInterval);
	}

	public void OnLicenseChange(LicenseFileDetails licenseFileDetails)
	{
		try
		{
			if (licenseFileDetails.LicenseResultForClients is LicenseResultForClients.License validState)
			{
				// Restarting the timer puts the next check a full interval after each license
				// update.
				_timer.Change(CheckInterval, CheckInterval);
				_nextNotification = BuildNotificationRequest(validState);
			}
			else
			{
				// Any state other than a valid license drops a pending notice.
				_nextNotification = null;
			}
		}
		catch (Exception e)
		{
			_eventBus.LogException(e, "Failed to process license update");
		}
	}

	private NotificationRequest<LicenseResultForClients.License>? BuildNotificationRequest(LicenseResultForClients.License license)
	{
		var effectiveExpirationDate = LicensingHelpers.GetExpirationDate(license).AsNullable();
		if (effectiveExpirationDate == null)
		{
			return null;
		}
		// The expiration value is treated as local time; notices start three days before it and
		// stay possible until midnight after the expiry day. Expiry on day D at 14:00 gives a due
		// time of D-3 at 14:00. Before that, the request waits for that time; from then until D+1
		// at 00:00 it is due at once; after that, no request is made.
		var expirationDate = DateTime.SpecifyKind(effectiveExpirationDate.Value, DateTimeKind.Local);
		var externalEndDate = expirationDate.Date.AddDays(1);
		var now = LocalNow;
		var notificationDate = expirationDate.Subtract(NotificationTimeRemaining);
		if (now < notificationDate)
		{
			return NotificationRequest.Create(license, notificationDate);
		}
		if (now <= externalEndDate)
		{
			return NotificationRequest.Create(license, now);
		}
		return null;
	}

	private void CheckCallback(object? state)
	{
		try
		{
			var request = _nextNotification;
			// Reads the field once so the null check, the due-time check and the later compare all
			// use the same request.
			if (request == null || LocalNow < request.NotBefore)
			{
				return;
			}
			QueueNotification(request.Data);
			// Clears the pending request only if it is still the one just sent, so a newer request
			// stored by a concurrent license update is kept.
			Interlocked.CompareExchange(ref _nextNotification, null, request);
		}
		catch (Exception e)
		{
			_eventBus.LogException(e, "Failed to process notification request");
		}
	}

	private void QueueNotification(LicenseResultForClients.License license)
	{
		var renderCommand = new RenderAndEnqueueEmailCommand(
			FSLogic.Models.EmailModels.EmailTemplate.NewLicenseExpiring(
				new FSLogic.Models.EmailModels.LicenseExpiringEmailModel(
					LicensingHelpers.GetExpirationDate(license).Value,
					NotificationTimeRemaining
				)
			),
			FSharpOption<EmailRecipient[]>.None);
		_eventBus.EnqueueEvent(renderCommand);
	}

	public void Dispose()
	{
		_timer.Dispose();
	}
}

public class NotificationRequest<TData>
{
	public TData Data { get; }

	//Time in local timezones
	public DateTime NotBefore { get; }

	public NotificationRequest(TData data, DateTime notBeforeUtc)
	{
		Data = data;
		// The values passed in this file are already local-kind, and ToLocalTime returns those
		// unchanged.
		NotBefore = notBeforeUtc.ToLocalTime();
	}
}

public static class NotificationRequest
{
	public static NotificationRequest<TData> Create<TData>(TData data, DateTime notBeforeUtc)
	{
		return new NotificationRequest<TData>(data, notBeforeUtc);
	}
}
