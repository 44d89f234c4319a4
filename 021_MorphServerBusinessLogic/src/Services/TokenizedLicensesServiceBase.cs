using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services
{
	/// <summary>
	/// Represents a service responsible for obtaining of dynamic licenses.
	/// </summary>
	public abstract class TokenizedLicensesServiceBase<TLicenseResponse, TLicenseType>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TokenizedLicensesServiceBase{TLicenseResponse, TLicenseType}"/> class.
		/// </summary>
		/// <param name="licenseTokenCache">The license token cache.</param>
		public TokenizedLicensesServiceBase(ITTLConcurrentDictionary<string, TLicenseResponse> licenseTokenCache)
		{
			LicenseTokenCache = licenseTokenCache;
		}

		/// <summary>
		/// Clears the cache.
		/// </summary>
		public void ClearCache()
		{
			LicenseTokenCache.Clear();
		}

		/// <summary> Flushes one item from a cache for new activation of license. </summary>
		public virtual async Task ClearItemAsync(string identity, CancellationToken cancellationToken)
		{
			var normalizedIdentity = NormalizedName(identity);
			// Removal takes the same per-identity lock as fetching. A flush therefore cannot
			// interleave with an in-flight obtain for that identity.
			using(await RequestLock.LockAsync(normalizedIdentity, cancellationToken))
				LicenseTokenCache.TryRemoveItem(normalizedIdentity, out _);
		}

		/// <summary>
		/// The license token cache.
		/// </summary>
		protected readonly ITTLConcurrentDictionary<string, TLicenseResponse> LicenseTokenCache;

		/// <summary>
		/// Normalizes the name of the value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		protected abstract string NormalizedName(string value);

		/// <summary>
		/// Maps the license result token.
		/// </summary>
		/// <param name="licenseTokenResult">The license token result.</param>
		/// <returns>FSharpResult&lt;System.Exception&gt;.</returns>
		protected abstract FSharpResult<TLicenseType, Exception> MapLicenseResultToken(TLicenseResponse licenseTokenResult);

		/// <summary>
		/// The request lock.
		/// </summary>
		protected readonly AsyncNamedLock<string> RequestLock = new AsyncNamedLock<string>();

		/// <summary>
		/// The default item cache duration.
		/// </summary>
		protected TimeSpan DefaultItemCacheDuration = TimeSpan.FromMinutes(30);
	}

	/// <summary>
	/// Represents a service responsible for obtaining of dynamic user license.
	/// </summary>
	public class TokenizedUserLicensesService : 
		TokenizedLicensesServiceBase<FSLogic.Models.DynamicLicensing.ObtainLicenseResponse, Engine.Licensing.Types.DynamicLicenseType>,
		ITokenizedUserLicensesService
	{
		readonly FSLogic.DynamicLicensing.IDynamicUserLicensesService _dynamicUserLicensesService;
		readonly IEventBusPipe<TokenizedUserLicensesService> _eventBusPipe;

		/// <summary>
		/// Initializes a new instance of the <see cref="TokenizedUserLicensesService"/> class.
		/// </summary>
		/// <param name="dynamicUserLicensesService">The dynamic license service.</param>
		/// <param name="ttlConcurrentDictionary">The ttl concurrent dictionary.</param>
		/// <param name="eventBusPipe">The event bus pipe.</param>
		public TokenizedUserLicensesService(
			FSLogic.DynamicLicensing.IDynamicUserLicensesService dynamicUserLicensesService,
			ITTLConcurrentDictionary<string, FSLogic.Models.DynamicLicensing.ObtainLicenseResponse> ttlConcurrentDictionary,
			IEventBusPipe<TokenizedUserLicensesService> eventBusPipe) :
			base(ttlConcurrentDictionary)
		{
			_dynamicUserLicensesService = dynamicUserLicensesService;
			_eventBusPipe = eventBusPipe;
		}

		/// <summary>
		/// Obtains a license token for the given user.
		/// </summary>
		/// <param name="userAdIdentity">Identity of the user.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>Task&lt;DynamicLicenseType&gt;.</returns>
		public virtual async Task<FSharpResult<Engine.Licensing.Types.DynamicLicenseType, Exception>> GetUserLicenseAsync(
			string userAdIdentity,
			CancellationToken cancellationToken)
		{
			var normalizedIdentity = NormalizedName(userAdIdentity);
			// This is the fast path with no lock taken. A cached token is returned without
			// contacting the license service.
			if(LicenseTokenCache.TryGetValue(normalizedIdentity, out var licenseTokenResult))
				return MapLicenseResultToken(licenseTokenResult);

			// The lock is per normalized identity, so concurrent requests for the same user make
			// one obtain call between them.
			using (await RequestLock.LockAsync(normalizedIdentity, cancellationToken))
			{
				// The cache is checked again because another caller may have filled it while this
				// one waited for the lock.
				if(LicenseTokenCache.TryGetValue(normalizedIdentity, out licenseTokenResult))
					return MapLicenseResultToken(licenseTokenResult);

				// Now obtain token
				return (await _dynamicUserLicensesService.ObtainLicenseAsync(
						new FSLogic.Models.DynamicLicensing.ObtainLicenseRequest(userAdIdentity, FSLogic.Models.DynamicLicensing.ObtainLicenseInitiator.SystemInternal)))
					.Either(
						ok =>
						{
							// Cache the result
							var expiresAtCache = new DateTime(Math.Min((DateTime.UtcNow + DefaultItemCacheDuration).Ticks, ok.TokenExpiresAt.Ticks), DateTimeKind.Utc);
							// The entry expires at whichever comes first: 30 minutes from now or
							// the token's own expiry. For example, if the token expires in 10
							// minutes, it is cached for 10 minutes.
							LicenseTokenCache.AddOrUpdate(normalizedIdentity, ok, expiresAtCache);
							Debug($"For the user '{userAdIdentity}' issued dynamic license ExpiresAt={ok.TokenExpiresAt.ToISO8601Date()}. Cached till {expiresAtCache.ToISO8601Date()}");

							// Pass it up
							return MapLicenseResultToken(ok);
						},
						e =>
						{
							// Expected obtain failures are only debug-logged, while other errors
							// are logged as exceptions. Errors are never cached, so the next call
							// retries.
							if(e is FSLogic.Models.Exceptions.DynamicLicenseTokenObtainException)
								Debug($"For the user '{userAdIdentity}' dynamic license result is ERROR {e}.");
							else
								_eventBusPipe.LogException(e, $"User '{userAdIdentity}' DynamicLicense error occured");

							return FSharpResult<Engine.Licensing.Types.DynamicLicenseType, Exception>.NewError(e);
						});
			}
		}

		void Debug(string str)
		{
		}

		/// <summary> Checks if user has any of applicable licenses. </summary>
		public async Task<bool> HasApplicableLicenseAsync(string userAdIdentity, Engine.Licensing.Types.DynamicLicenseType[] applicableLicenses, CancellationToken cancellationToken)
		{
			var info = await GetUserLicenseAsync(userAdIdentity, cancellationToken);
			// ResultValue is null when the result is an error. An error, an empty array or a null
			// array all yield false.
			var holder = info.ResultValue;
			return
				holder is not null &&
				(applicableLicenses?.Length ?? 0) > 0 &&
				Array.IndexOf(applicableLicenses, holder.Value) >= 0;
		}

		/// <summary>
		/// Maps the license result token.
		/// </summary>
		/// <param name="licenseTokenResult">The license token result.</param>
		/// <returns>FSharpResult&lt;System.Exception&gt;.</returns>
		protected override FSharpResult<Engine.Licensing.Types.DynamicLicenseType, Exception> MapLicenseResultToken(FSLogic.Models.DynamicLicensing.ObtainLicenseResponse licenseTokenResult)
		{
			if(licenseTokenResult == null)
				throw new ArgumentNullException(nameof(licenseTokenResult));

			// Only the license type is passed up. The rest of the response stays in the cache
			// entry.
			return FSharpResult<Engine.Licensing.Types.DynamicLicenseType, Exception>.NewOk(licenseTokenResult.LicenseToken.LicenseType);
		}

		/// <summary>
		/// Normalizes the name of the value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		protected override string NormalizedName(string value)
		{
			if(value == null)
				throw new ArgumentNullException(nameof(value));

			// " Alice " and "ALICE" map to the same cache key, "alice".
			return value.ToLowerInvariant().Trim();
		}
	}

	/// <summary>
	/// Represents a service responsible for obtaining of dynamic space license.
	/// </summary>
	public class TokenizedSpaceLicensesService : 
		TokenizedLicensesServiceBase<FSLogic.Models.DynamicLicensing.ObtainConsumerSpaceLicenseTicket, bool>,
		ITokenizedSpaceLicensesService
	{
		readonly FSLogic.DynamicLicensing.IDynamicConsumerSpacesLicensesService _dynamicConsumerSpacesLicensesService;
		readonly IEventBusPipe<TokenizedSpaceLicensesService> _eventBusPipe;

		/// <summary>
		/// Initializes a new instance of the <see cref="TokenizedSpaceLicensesService"/> class.
		/// </summary>
		/// <param name="dynamicConsumerSpacesLicensesService">The dynamic consumer spaces license service.</param>
		/// <param name="ttlConcurrentDictionary">The Ttl concurrent dictionary.</param>
		/// <param name="eventBusPipe">The event bus pipe.</param>
		public TokenizedSpaceLicensesService(
			FSLogic.DynamicLicensing.IDynamicConsumerSpacesLicensesService dynamicConsumerSpacesLicensesService,
			ITTLConcurrentDictionary<string, FSLogic.Models.DynamicLicensing.ObtainConsumerSpaceLicenseTicket> ttlConcurrentDictionary,
			IEventBusPipe<TokenizedSpaceLicensesService> eventBusPipe) :
			base(ttlConcurrentDictionary)
		{
			_dynamicConsumerSpacesLicensesService = dynamicConsumerSpacesLicensesService;
			_eventBusPipe = eventBusPipe;
		}

		/// <summary>
		/// Obtains a license token for the given space.
		/// </summary>
		/// <param name="spaceName">name of the space.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>Task&lt;DynamicLicenseType&gt;.</returns>
		public async Task<FSharpResult<bool, Exception>> GetAdvancedSpaceLicenseAsync(
			string spaceName,
			CancellationToken cancellationToken)
		{
			// The null check happens here because spaceName is also sent raw to the service below.
			if(spaceName == null)
				throw new ArgumentNullException(nameof(spaceName));

			var normalizedSpaceName = NormalizedName(spaceName);

			if(LicenseTokenCache.TryGetValue(normalizedSpaceName, out var licenseTokenResult))
				return MapLicenseResultToken(licenseTokenResult);

			// This follows the same double-checked pattern as the user service: one obtain call
			// per normalized space name at a time.
			using(await RequestLock.LockAsync(normalizedSpaceName, cancellationToken))
			{
				if(LicenseTokenCache.TryGetValue(normalizedSpaceName, out licenseTokenResult))
					return MapLicenseResultToken(licenseTokenResult);

				return (await _dynamicConsumerSpacesLicensesService.ObtainLicenseAsync(
						new FSLogic.Models.DynamicLicensing.ObtainConsumerSpaceLicenseRequest(spaceName)))
					.Either(
						ok =>
						{
							// The cache lifetime is capped at the token's expiry, just as for user
							// licenses.
							var expiresAtCache = new DateTime(Math.Min((DateTime.UtcNow + DefaultItemCacheDuration).Ticks, ok.TokenExpiresAt.Ticks), DateTimeKind.Utc);

							LicenseTokenCache.AddOrUpdate(normalizedSpaceName, ok, expiresAtCache);
							Debug($"For the space '{spaceName}' license result is OK ExpiresAt={ok.TokenExpiresAt.ToISO8601Date()}. Cached till {expiresAtCache.ToISO8601Date()}");

							return MapLicenseResultToken(ok);
						},
						e =>
						{
							if(e is FSLogic.Models.Exceptions.DynamicLicenseTokenObtainException)
							{
								Debug($"For the space '{spaceName}' license result is ERROR {e}.");
							}
							else
								_eventBusPipe.LogException(e, $"Space '{spaceName}' DynamicLicense error occured");

							return FSharpResult<bool, Exception>.NewError(e);
						});
			}
		}

		void Debug(string str)
		{
		}

		/// <summary>
		/// Normalizes the name of the value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		protected override string NormalizedName(string value)
		{
			if(value == null)
				throw new ArgumentNullException(nameof(value));

			return SpaceBaseHelper.NormalizeName(value);
		}

		/// <summary>
		/// Maps the license result token.
		/// </summary>
		/// <param name="licenseTokenResult">The license token result.</param>
		/// <returns>FSharpResult&lt;System.Exception&gt;.</returns>
		protected override FSharpResult<bool, Exception> MapLicenseResultToken(FSLogic.Models.DynamicLicensing.ObtainConsumerSpaceLicenseTicket licenseTokenResult)
		{
			if(licenseTokenResult == null)
				throw new System.ArgumentNullException(nameof(licenseTokenResult));

			// Any cached ticket means the space is licensed. The ticket's contents are not
			// inspected.
			return FSharpResult<bool, Exception>.NewOk(true);
		}
	}
}
