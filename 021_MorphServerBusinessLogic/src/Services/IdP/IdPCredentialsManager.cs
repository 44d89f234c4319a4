/*
 * Keeps identity-provider credentials in the provider-credentials vault and serves them from an
 * in-memory map keyed by IdPId. The map is loaded lazily on first use, after a default
 * internal-provider entry is written to the vault if none exists. Writes go to the vault first and
 * then replace the map with a new copy under a lock, so readers use whichever map reference is
 * current without locking.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Encryption;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP;

public class IdPCredentialsManager : IIdPCredentialsManager
{
	private readonly IProviderCredentialsVault _credentialsVault;
	private readonly IIdPProvidersFactory _idPProvidersFactory;
	private readonly object _writeLock = new();
	private readonly Lazy<bool> _lazyInitialization;
	private Dictionary<IdPId, IIdPCredentials> _dictionary = null!;

	public IdPCredentialsManager(IProviderCredentialsVault credentialsVault, IIdPProvidersFactory idPProvidersFactory)
	{
		_credentialsVault = credentialsVault;
		_idPProvidersFactory = idPProvidersFactory;
		// With PublicationOnly, concurrent first callers may each run Initialize. The lock inside
		// Initialize serialises those runs, and only one result is kept.
		_lazyInitialization = new Lazy<bool>(Initialize, System.Threading.LazyThreadSafetyMode.PublicationOnly);
	}

	public IIdPCredentials[] GetAllCredentials()
	{
		_ = _lazyInitialization.Value;
		return _dictionary.Values.ToArray();
	}

	public IIdPCredentials? GetCredentials(IdPId id)
	{
		_ = _lazyInitialization.Value;
		return _dictionary.TryGetValue(id, out IIdPCredentials? credentials) ? credentials : null;
	}

	public void UpsertCredentials(IIdPCredentials credentials)
	{
		_ = _lazyInitialization.Value;
		var container = ToContainer(credentials);
		lock (_writeLock)
		{
			_credentialsVault.UpsertProviderCredentials(container);
			// Copy-on-write: the existing dictionary is never modified, so a reader that is
			// already iterating it is not affected by the update.
			_dictionary = new Dictionary<IdPId, IIdPCredentials>(_dictionary)
			{
				[credentials.IdPId] = credentials,
			};
		}
	}

	public void RemoveCredentials(IdPId idPId)
	{
		_ = _lazyInitialization.Value;
		lock (_writeLock)
		{
			_credentialsVault.DeleteProviderCredentials(idPId.AsString());
			_dictionary = _dictionary
				.Where(v => !v.Key.Equals(idPId))
				.ToDictionary(v => v.Key, v => v.Value);
		}
	}

	private static ProviderCredentialsContainer ToContainer(IIdPCredentials credentials)
	{
		return new ProviderCredentialsContainer(
			credentials.IdPId.AsString(), 
			credentials.ToXml());
	}

	private bool Initialize()
	{
		lock (_writeLock)
		{
			EnsureMandatorySettingsArePresent();
			PopulateDictionary();    
		}
		return true;
	}

	private void EnsureMandatorySettingsArePresent()
	{
		var defaultProvider = _credentialsVault.GetProviderCredentials(WellKnownIdPId.IntIdPId.AsString());
		if (defaultProvider is null)
		{
			var settings = new IntIdPSettings();
			_credentialsVault.UpsertProviderCredentials(ToContainer(settings));
		}
	}

	private void PopulateDictionary()
	{
		_dictionary = _credentialsVault.GetAllProviderCredentials()
			.Select(c => _idPProvidersFactory.CreateCredentials(c.XDocument)).ToDictionary(x => x.IdPId, x => x);
	}
}
