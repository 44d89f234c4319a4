/*
 * Represents a file-manager location bound to one linked Morph server space. It keeps a snapshot
 * of the link it was created for (host, HTTPS flag, port and space name) and stores it as org_*
 * XML attributes. On each access it compares that snapshot with the link the provider delegate
 * returns now, and calls AssumeDisconnected when the link is missing or differs.
 * UseServerLinkProvider must run before CreateAdapterFor can open a connection. ListCore and every
 * other file task go through that adapter. There are no partitions, and paths are slash-separated
 * with "/" as the root.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager.Attributes;
using Morph.DataDrivers.FileManager.Adapters;
using Morph.DataDrivers.MorphServer;
using Morph.DataDrivers.FileTransfer.Models;

namespace Morph.DataDrivers.FileManager.Locations {

	[MatchesLocationType(LocationType.ServerLink)]
	public class ServerLinkLocation : Location, IServerLinkLocation {

		/// <summary>
		/// Stays null until SetOriginalServerLink or Read sets it. A non-null snapshot may still be
		/// invalid, so every use also checks IsValid.
		/// </summary>
		private ServerLinkSnapshot originalSettings = null;
		/// <summary>
		/// Until UseServerLinkProvider replaces it, this default throws, so reconnect checks and
		/// adapter creation fail with InvalidOperationException.
		/// </summary>
		private FileManagerEngine.ServerLinkProvider serverLinkProvider = () => {
			throw new InvalidOperationException("Server link not found");
		};
		private IServerConnectionProvider connectionProvider;

		public ServerLinkLocation(FileManagerEngine engine) : base(engine) { }

		public override string DisplayName {
			get {
				// A missing or invalid snapshot gives the generic name. For example, host "srv"
				// with space "Sales" shows as "srv/Sales".
				if (!(originalSettings?.IsValid() ?? false)) {
					return "Morph Server";
				} else {
					return $"{originalSettings.Host}/{originalSettings.SpaceName}";
				}
			}
		}

		public override string DisplayPath {
			get {
				// An empty or whitespace path is shown as the root "/".
				return string.IsNullOrWhiteSpace(base.Path) ? "/" : base.Path;
			}
		}

		public override bool HasPartitions {
			get {
				return false;
			}
		}

		protected override async Task<ListCloudFilesResult> ListCore(CancellationToken token) {
			// The detached List task carries only the token. The using declaration disposes the
			// adapter after the awaited List returns.
			using var adapter = await this.CreateAdapterFor(FileTask.CreateDetached(FileTaskKind.List, token));
			return await adapter.List();
		}

		public override Task<Partition[]> GetPartitions(CancellationToken token) {
			return Task.FromResult(Array.Empty<Partition>());
		}

		public override async Task<IFileManagerAdapter> CreateAdapterFor(FileTask fileTask) {
			// GetCurrentServerLink reports the disconnection but returns null instead of throwing,
			// so the throw happens here.
			var serverLink = GetCurrentServerLink() 
				?? throw new InvalidOperationException("Server link not found");
			if (connectionProvider is null) {
				throw new InvalidOperationException("Connection provider not set");
			}
			// Connections are looked up by the current link's space id, and the task's token
			// cancels the wait.
			var connection = await connectionProvider.GetOrOpenConnectionAsync(serverLink.GetSpaceId(), fileTask.Cancellation.Token);
			return new ServerLinkAdapter(fileTask, connection, this);
		}

		/// <summary>
		/// Splits the path into breadcrumb entries, each holding a folder name and its full path.
		/// An empty path is treated as "/".
		/// </summary>
		public override Task<List<NavigationChainItem>> GetNavigationChain(CancellationToken cancellationToken) {
			return Task.FromResult(
				Morph.CSContracts.Util.NixBasedPathUtil.GetNavigationChain(string.IsNullOrWhiteSpace(Path) ? "/" : Path)
					.Select(a => new NavigationChainItem(a.folderName, a.fullPath))
					.ToList()
			);
		}

		/// <summary>
		/// Reads the live link and calls AssumeDisconnected in two cases: a valid snapshot that the
		/// link no longer matches, or no link at all. It returns the link, possibly null, for the
		/// caller to handle.
		/// </summary>
		private ServerLink GetCurrentServerLink() {
			var serverLink = serverLinkProvider();
			if (originalSettings!=null && originalSettings.IsValid() && (serverLink is null || !originalSettings.MatchesServerLink(serverLink))) {
				AssumeDisconnected($"Disconnected from {originalSettings.Host}:{originalSettings.Port}/{originalSettings.SpaceName}");
			}
			if (serverLink is null) {
				AssumeDisconnected($"Morph Server is not linked");
			}
			return serverLink;
		}

		public bool Matches(ServerLink serverLink) {
			// With no snapshot this is false. Host and space compare case-insensitively; HTTPS and
			// port must be equal.
			return originalSettings?.MatchesServerLink(serverLink)??false;
		}

		/// <summary>
		/// Both providers are needed: the delegate supplies the current link and the connection
		/// provider opens the space connection.
		/// </summary>
		public void UseServerLinkProvider(FileManagerEngine.ServerLinkProvider provider, IServerConnectionProvider connectionProvider) {
			serverLinkProvider = provider;
			this.connectionProvider = connectionProvider;
		}

		public void SetOriginalServerLink(ServerLink originalServerLink) {
			this.originalSettings = new ServerLinkSnapshot(originalServerLink);
			// DisplayName is derived from the snapshot, so bindings are told to refresh it.
			OnPropertyChanged(nameof(DisplayName));
		}

		protected override Task<bool> ReconnectIfNeeded(CancellationToken token) {
			// GetCurrentServerLink may already have called AssumeDisconnected; the checks below
			// decide the returned result.
			var serverLink = GetCurrentServerLink();
			if (serverLink is null) {
				AssumeDisconnected("Morph Server is not linked");
				return Task.FromResult(false);
			}
			// AssumeConnected is called only when a valid snapshot matches. Without a valid
			// snapshot, any linked server returns true.
			if (originalSettings != null && originalSettings.IsValid()) {
				if (originalSettings.MatchesServerLink(serverLink)) {
					AssumeConnected();
					return Task.FromResult(true);
				} else {
					AssumeDisconnected($"Disconnected from {originalSettings.Host}:{originalSettings.Port}/{originalSettings.SpaceName}");
					return Task.FromResult(false);
				}
			}
			return Task.FromResult(true);
		}

		public override XElement Save(string name) {
			var el = base.Save(name);
			// Only a valid snapshot is written, so an unbound location saves no org_* attributes.
			if (originalSettings != null && originalSettings.IsValid()) {
				originalSettings.WriteTo(el);
			}
			return el;
		}

		public override void Read(XElement data) {
			base.Read(data);
			// The snapshot is replaced even when the org_* attributes are absent. IsValid later
			// decides whether it counts as a binding.
			this.originalSettings = ServerLinkSnapshot.FromXml(data); ;
		}

		public override ILocation Clone() {
			ILocation baseCloned = base.Clone();
			if (baseCloned is ServerLinkLocation serverLinkLocation) {
				// The clone gets its own snapshot instance, so changing one does not affect the
				// other.
				serverLinkLocation.originalSettings = this.originalSettings?.Copy();
			}
			return baseCloned;
		}

		/// <summary>
		/// Holds the four link fields needed to recognise the same server space later.
		/// </summary>
		private sealed class ServerLinkSnapshot {
			public string Host { get; private set; }
			public bool UseHttps { get; private set; }
			public int Port { get; private set; }
			public string SpaceName { get; private set; }

			private ServerLinkSnapshot() { }

			public ServerLinkSnapshot(ServerLink originalServerLink) {
				SetHost(originalServerLink.Host);
				SetUseHttps(originalServerLink.UseHttps);
				SetPort(originalServerLink.Port);
				SetSpaceName(originalServerLink.SelectedSpaceName);
			}

			public string GetHost() => Host;
			public void SetHost(string value) => Host = value;

			public bool GetUseHttps() => UseHttps;
			public void SetUseHttps(bool value) => UseHttps = value;

			public int GetPort() => Port;
			public void SetPort(int value) => Port = value;

			public string GetSpaceName() => SpaceName;
			public void SetSpaceName(string value) => SpaceName = value;

			/// <summary>
			/// Needs a non-empty host, a non-empty space and a positive port. For example, port 0
			/// makes it invalid.
			/// </summary>
			public bool IsValid() {
				return !string.IsNullOrEmpty(GetHost())
					&& !string.IsNullOrEmpty(GetSpaceName())
					&& GetPort() > 0;
			}

			public static ServerLinkSnapshot FromXml(XElement el) {
				var obj = new ServerLinkSnapshot();
				obj.SetHost(XmlUtil.GetXAttributeValue(el, "org_server", true));
				obj.SetUseHttps(XmlUtil.GetXAttributeBoolValue(el, "org_https"));
				obj.SetPort(XmlUtil.GetXAttributeIntValue(el, "org_port"));
				obj.SetSpaceName(XmlUtil.GetXAttributeValue(el, "org_space", true));
				return obj;
			}

			/// <summary>
			/// These attribute names must stay in step with FromXml, or saved bindings will not
			/// restore.
			/// </summary>
			public void WriteTo(XElement el) {
				el.Add(new XAttribute("org_server", GetHost()));
				el.Add(new XAttribute("org_https", GetUseHttps()));
				el.Add(new XAttribute("org_port", GetPort()));
				el.Add(new XAttribute("org_space", GetSpaceName()));
			}

			public bool MatchesServerLink(ServerLink serverLink) {
				return string.Equals(serverLink.Host, GetHost(), StringComparison.OrdinalIgnoreCase)
						&& serverLink.UseHttps == GetUseHttps()
						&& serverLink.Port == GetPort()
						&& string.Equals(serverLink.SelectedSpaceName, GetSpaceName(), StringComparison.OrdinalIgnoreCase);
			}

			public ServerLinkSnapshot Copy() {
				return new ServerLinkSnapshot() {
					Host = GetHost(),
					UseHttps = GetUseHttps(),
					Port = GetPort(),
					SpaceName = GetSpaceName()
				};
			}
		}

	}
}
