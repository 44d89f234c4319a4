using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileManager.Locations
{
    /// <summary>
	/// Base class for locations that use DataConnectors
	/// </summary>
	public abstract class LocationWithDataConnector<TConnector> : Location, ILocationWithDataConnector
		where TConnector : DataConnectorBase
	{
		/// <summary>
		/// Cached instance of the data connector (for use after the task it was obtained in is over).
		/// </summary>
		protected TConnector CachedConnector = null;

		/// <summary>
		/// Auth version for CachedConnector. Used to determine whether reconnect is required.
		/// </summary>
		private string CachedAuthVersion = string.Empty;

        /// <summary>
        /// Name of the connector currently in use or null if connector is not used.
        /// UI updates this property every time user picks a connector from a list.
        /// </summary>
        private string CachedConnectorName = null;
        /// <summary>
        /// Display name can be taken from connector
        /// </summary>
        public override string DisplayName => !string.IsNullOrWhiteSpace(CachedConnectorName) ? CachedConnectorName : ContractsUtil.GetDisplayName(typeof(TConnector));


		public override string DisplayPath => !string.IsNullOrWhiteSpace(this.Path) ? this.Path : "/";

        /// <summary>
        /// Function that returns connector instances by connector name.
        /// </summary>
        private Func<string, Task<DataConnectorBase>> ConnectorProvider = _ => Task.FromResult<DataConnectorBase>(null);

		protected LocationWithDataConnector(FileManagerEngine engine) : base(engine)
		{

		}

		/// <summary>
		/// Uses the specified committed connector instance.
		/// </summary>
		public void UseConnector(DataConnectorBase connector)
        {
            if (connector == null) throw new ArgumentNullException(nameof(connector));
			if (!(connector is TConnector cachedConnector))
				throw new ArgumentException($"Connector '{connector.Name}' cannot be used for file transfer because it is not a {typeof(TConnector).Name}");

			CachedConnector = cachedConnector;
            // A connector without IHasAuthVersion caches an empty auth version, so GetConnector
            // never treats it as stale on auth grounds.
            CachedAuthVersion = (cachedConnector as IHasAuthVersion)?.AuthVersion ?? string.Empty;
            CachedConnectorName = connector.Name;
			OnPropertyChanged(nameof(ConnectorName));
		}

		/// <summary>
		/// Function that returns connector instance by connector name.
		/// </summary>
		public virtual void UseConnectorProvider(Func<string, Task<DataConnectorBase>> connectorProvider)
		{
			ConnectorProvider = connectorProvider ?? throw new ArgumentNullException(nameof(connectorProvider));
		}

		/// <summary>
		/// Get the connector and return it
		/// </summary>
		public async Task<DataConnectorBase> GetConnectorAsync(CancellationToken token)
		{
			return await GetConnector(false, token);
		}

		/// <summary>
		/// A cached connector's own name takes precedence over the configured name.
		/// </summary>
		public string ConnectorName => CachedConnector?.Name ?? CachedConnectorName;

		/// <summary>
		/// Returns the connector using the specified function. 
		/// Uses a cached connector from CachedConnector if its name equals to CachedConnectorName.
		/// </summary>
		protected async Task<TConnector> GetConnector(bool failIfNotFound, CancellationToken token)
		{
			//Possibly connected connector has a different name or is missing
			if (!(CachedConnector is null) && CachedConnector.Name.Equals(CachedConnectorName, StringComparison.OrdinalIgnoreCase)
				&& ((CachedConnector as IHasAuthVersion)?.AuthVersion ?? string.Empty) == CachedAuthVersion)
				return CachedConnector;

			// Every failure path marks the location disconnected first, and throws only when the
			// caller asked for failIfNotFound; otherwise the caller receives null.
			void FailOrAssumeDisconnected(string reason)
			{
				AssumeDisconnected(reason);
				if (failIfNotFound)
					throw new Exception(reason);
			}

			//Running on CS
            if (ConnectorProvider == null)
			{
				FailOrAssumeDisconnected(Localizer.Localize<ILocationWithDataConnector>("Internal error: CS server is missing connector location"));
				return null;
			}

			//No connector was specified in the config.
			//This means the location is not used.
			if (string.IsNullOrEmpty(CachedConnectorName))
			{
				FailOrAssumeDisconnected(Localizer.Localize<ILocationWithDataConnector>("No connector specified in project configuration"));
				return null;
			}

			// The name is copied before the await so that the lookup and the cached result refer
			// to the same name even if CachedConnectorName changes meanwhile.
			string connectorName = CachedConnectorName;
			DataConnectorBase connector = await ConnectorProvider(connectorName);
			if (connector is null)
			{
                FailOrAssumeDisconnected(string.Format(Localizer.Localize<ILocationWithDataConnector>("Connector missing in project documents: {0}"), CachedConnectorName));
                return null;
			}
			if (!(connector is TConnector tConnector))
			{
				FailOrAssumeDisconnected(string.Format(Localizer.Localize<ILocationWithDataConnector>("Connector '{0}' is not {1}"), CachedConnectorName, ContractsUtil.GetDisplayName(typeof(TConnector))));
				return null;
			}

			//Cache the connector
			CachedConnector = tConnector;
            CachedAuthVersion = (tConnector as IHasAuthVersion)?.AuthVersion ?? string.Empty;

			return tConnector;
		}

		/// <summary>
		/// Cache the specified, preconnected connector
		/// </summary>
		protected override async Task<bool> Reconnect(CancellationToken token)
		{
            // Unlike GetConnector, Reconnect has no soft mode: a missing name, connector or wrong
            // type always throws.
            if (CachedConnectorName == null) throw new Exception("CachedConnectorName is NULL. Cannot reconnect. Probably an internal error.");
			string connectorName = CachedConnectorName;
			DataConnectorBase connector = await ConnectorProvider(connectorName);

			if (connector == null)
				throw new Exception(string.Format(Localizer.Localize<ILocationWithDataConnector>("Connector missing in project documents: {0}"), CachedConnectorName));

			if (!(connector is TConnector tConnector))
				throw new Exception(string.Format(Localizer.Localize<ILocationWithDataConnector>("Connector '{0}' is not {1}"), CachedConnectorName, ContractsUtil.GetDisplayName(typeof(TConnector))));

			//Cache the connector
			CachedConnector = tConnector;

			return true;
		}

		/// <summary>
		/// Lists the files and folders at the specified location
		/// </summary>
		protected override async Task<ListCloudFilesResult> ListCore(CancellationToken token)
		{
			// The adapter is disposed once the listing finishes, and the detached task carries
			// only the cancellation token.
			using var adapter = await CreateAdapterFor(FileTask.CreateDetached(FileTaskKind.List, token));
			return await adapter.List();
		}

		/// <summary>
		/// Build a navigation chain with paths
		/// </summary>
		public override Task<List<NavigationChainItem>> GetNavigationChain(CancellationToken cancellationToken)
		{
			// An empty or whitespace path is treated as the root "/", matching DisplayPath.
			return Task.FromResult(NixBasedPathUtil.GetNavigationChain(string.IsNullOrWhiteSpace(Path) ? "/" : Path)
				.Select(item => new NavigationChainItem(item.Item2, item.Item1)).ToList());
		}

		/// <summary>
		/// Saves the location definition as an XML
		/// </summary>
		public override XElement Save(string name)
		{
			var res = base.Save(name);
			// The connectorName element is written only when a name is set, and Read maps its
			// absence back to null, so an unset connector round-trips as unset.
			if (CachedConnectorName != null)
				res.Add(new XElement("connectorName", CachedConnectorName));
			return res;
		}

		/// <summary>
		/// Reads the location definition from an XML
		/// </summary>
		public override void Read(XElement data)
		{
			base.Read(data);
			// This replaces only the name; any previously cached connector stays and is discarded
			// by GetConnector on the next call if the name no longer matches.
			CachedConnectorName = data.Element("connectorName")?.Value;
		}

		/// <summary>
		/// Clone the entire location object
		/// </summary>
		/// <returns>Clone of the location object</returns>
		public override ILocation Clone()
		{
			var result = base.Clone();
			// UseConnector throws ArgumentNullException, so it is called only when a connector has
			// been cached; otherwise the copy is produced without one.
			if (CachedConnector != null && result is LocationWithDataConnector<TConnector> locationWithConnector)
				locationWithConnector.UseConnector(CachedConnector);
			return result;
		}
	}
}
