using System;
using System.Threading;
using System.Threading.Tasks;

using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;

namespace Morph.Server.BusinessLogic.Services
{
	/// <summary>
	/// Validates the locations of a space once its computing agent has started.
	/// </summary>
	public class SpaceValidationService : ISpaceValidationService
	{
		readonly ILocationsResolvingService _spaceLocationsResolvingService;
		readonly IRunAsAccountsManager _runAsAccountsManager;
		readonly IEventBusPipe<SpaceValidationService> _eventBusPipe;

		/// <summary>
		/// Initializes a new instance of the <see cref="SpaceValidationService"/> class.
		/// </summary>
		public SpaceValidationService(
			ILocationsResolvingService spaceLocationsResolvingService,
			IRunAsAccountsManager runAsAccountsManager,
			IEventBusPipe<SpaceValidationService> eventBusPipe)
		{
			_spaceLocationsResolvingService = spaceLocationsResolvingService;
			_runAsAccountsManager = runAsAccountsManager;
			_eventBusPipe = eventBusPipe;
		}

		/// <summary>
		/// Handles the appearance of a space.
		/// </summary>
		public void SpaceAppeared(IServerSpace e)
		{
			try
			{
				// Validation is deferred until the space's computing agent has finished starting.
				// A space with no known agent for its run-as account is never validated.
				if (_runAsAccountsManager.TryGetComputingAgent(e.SpaceSecurity.RunAsAccountRef, out var computingAgent))
				{
					// The callback runs later. Exceptions from it are caught inside
					// ValidateSpaceAsync, not by the surrounding try.
					computingAgent.OnStartupComplete(async agent =>
					{
						await ValidateSpaceAsync(e).ConfigureAwait(false);
					});
				}
			}
			catch (Exception exn)
			{
				// Failures are logged instead of rethrown, so one bad space cannot break the
				// handling of space appearance.
				_eventBusPipe.LogException(exn, "Unable to handle OnSpaceAppeared ");
			}
		}

		async Task ValidateSpaceAsync(IServerSpace space)
		{
			try
			{
				var locationItems = await _spaceLocationsResolvingService.ForSpace(space).GetSpaceLocationItemsAsync(CancellationToken.None).ConfigureAwait(false);
				// Only network and local drives are checked. Other location kinds pass silently,
				// and a missing drive only produces a warning, not a failure.
				foreach (var li in locationItems)
				{
					switch (li.Location)
					{
						case Location.NetworkDrive l:
							// When network drive is mapped but it's not available, a system process won't be able to obtain full network path, so it's smarter to warn
							if (li.Availability.IsMissing)
								_eventBusPipe.LogWarn($"Drive '{l.mappedDrive.NetworkDrive}' is no longer available in space '{space.Name}'");
							break;
						case Location.LocalDrive l:
							// When local drive is not available, a system process will successfully pass the IsPathAvailable check,  so it's smarter to warn
							if (li.Availability.IsMissing)
								_eventBusPipe.LogWarn($"Local drive '{l.localDrive.LocalDrive}' is no longer available in space '{space.Name}'");
							break;
					}
				}
			}
			catch (Exception exn)
			{
				// space may be null here, in which case the message carries an empty name.
				_eventBusPipe.LogException(exn, "Space \"" + space?.Name + "\" validation failed.");
			}
		}
	}
}
