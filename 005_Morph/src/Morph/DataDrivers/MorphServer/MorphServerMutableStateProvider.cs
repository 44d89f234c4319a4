/*
 * Stores and reads mutable states in one server space, reached through the injected connection
 * provider. Each server-backed operation first gets or opens a connection for the fixed space
 * identifier. It then calls the API client with that connection's session and space name and
 * unwraps the reply with GetOrThrow. A private cache is shared across calls: SetState fills it,
 * DeleteState drops an entry, and the GetState overloads read it only when allowCache is true.
 * Instances come only from UsingConnectionProvider, since the constructor is private.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.FSContracts;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.MorphServer.Requests;

namespace Morph.DataDrivers.MorphServer
{
	public class MorphServerMutableStateProvider : MutableStateProviderBase
	{
		private readonly IServerConnectionProvider connectionProvider;
		private readonly ServerSpaceIdentifier spaceIdentifier;
		/// <summary>
		/// Keyed by MutableStateCompositeKey. States fetched from the server in GetState are
		/// returned without being stored here, so only SetState adds entries.
		/// </summary>
		private readonly MutableStateCache myCache = new MutableStateCache();

		private MorphServerMutableStateProvider(IServerConnectionProvider conn, ServerSpaceIdentifier spaceIdentifier)
		{
			connectionProvider = conn;
			this.spaceIdentifier = spaceIdentifier;
		}

		/// <summary>
		/// The state's cell is cast to Cell.Number and its Item is sent as the amount. A non-number
		/// cell throws InvalidCastException after the connection is obtained but before the
		/// increment request. The cache is not touched.
		/// </summary>
		public async Task<Cell> SharedMemoryAdd(string key, SharedMemoryState value, MissingKeyBehavior missingKeyBehavior, CancellationToken token)
		{
			var conn = await connectionProvider.GetOrOpenConnectionAsync(spaceIdentifier, token);
			var res = await conn.ApiClient.SharedMemoryIncrement(conn.ApiSession, conn.SpaceName, key, ((Cell.Number)value.ToCell()).Item, missingKeyBehavior, token);

			return res.GetOrThrow();
		}

		public static MutableStateProviderBase UsingConnectionProvider(IServerConnectionProvider connectionProvider, ServerSpaceIdentifier spaceIdentifier)
		{
			return new MorphServerMutableStateProvider(connectionProvider, spaceIdentifier);
		}

		/// <summary>
		/// Does no setup and reports false; each operation obtains its own connection through
		/// GetOrOpenConnectionAsync.
		/// </summary>
		public override Task<bool> Initialize(CancellationToken token)
		{
			return Task.FromResult(false);
		}

		public override async Task<TMutableState> GetState<TMutableState>(Guid connectorId, string dynamicId, bool allowCache, CancellationToken token)
		{
			var identifier = MutableStateCompositeKey.ForMutableStateType<TMutableState>(connectorId, dynamicId);

			// A cache hit returns without opening a connection. The cached MutableState is cast to
			// TMutableState, and the cast throws if it holds another type.
			if (allowCache && myCache.TryGet(identifier, out var cached))
				return (TMutableState)cached;

			var conn = await connectionProvider.GetOrOpenConnectionAsync(spaceIdentifier, token);
			var res = await conn.ApiClient.MutableStateGet(conn.ApiSession, conn.SpaceName, identifier, token);

			return (TMutableState)res.GetOrThrow();
		}

		public override async Task<MutableState> GetState(Guid connectorId, string typeId, string dynamicId, bool allowCache, CancellationToken token)
		{
			// Follows the same path as the generic overload, but the key is built from an explicit
			// type id and the result stays untyped.
			var identifier = MutableStateCompositeKey.ForTypeId(connectorId, typeId, dynamicId);
			if (allowCache && myCache.TryGet(identifier, out var cached))
				return cached;

			var conn = await connectionProvider.GetOrOpenConnectionAsync(spaceIdentifier, token);
			var res = await conn.ApiClient.MutableStateGet(conn.ApiSession, conn.SpaceName, identifier, token);

			return res.GetOrThrow();
		}

		/// <summary>
		/// Awaits each id before starting the next, so N ids cost up to N round trips. Results keep
		/// the order of dynamicIds, each paired with its id, and an empty array gives an empty
		/// list. Each id goes through the generic GetState, so the cache rules apply per id.
		/// </summary>
		public override async Task<List<Tuple<string, TMutableState>>> GetStates<TMutableState>
			(Guid connectorId, string[] dynamicIds, bool allowCache, CancellationToken token)
		{
			var r = new List<Tuple<string, TMutableState>>();

			foreach (var id in dynamicIds)
			{
				r.Add(await GetState<TMutableState>(connectorId, id, allowCache, token)
				    .ContinueWith(a => new Tuple<string, TMutableState>(id, a.Result), token));
			}

			return r;
		}

		/// <summary>
		/// Asks the server to delete the connector's states and returns the server's count; no
		/// cache entries are invalidated here.
		/// </summary>
		public override async Task<long> DeleteStates(Guid connectorId, CancellationToken token)
		{
			var conn = await connectionProvider.GetOrOpenConnectionAsync(spaceIdentifier, token);
			var res = await conn.ApiClient.MutableStatesDelete(conn.ApiSession, conn.SpaceName, connectorId, token);
			return res.GetOrThrow();
		}

		public override async Task<long> DeleteState(MutableStateCompositeKey stateKey, bool softDelete, CancellationToken token)
		{
			// The entry is dropped first, even when no server call follows.
			myCache.Invalidate(stateKey);

			// A dynamic id of "null" in any letter case, or "<unknown>", is never sent to the
			// server; for those the method returns 0.
			if (stateKey.DynamicId.ToLower() != "null" && stateKey.DynamicId != "<unknown>")
			{
				var conn = await connectionProvider.GetOrOpenConnectionAsync(spaceIdentifier, token);
				var res = await conn.ApiClient.MutableStateDelete(conn.ApiSession, conn.SpaceName, stateKey, softDelete, token);

				return res.GetOrThrow();
			}

			return 0;
		}

		protected override async Task<(List<Tuple<MutableStateCompositeKey, MutableState>>, bool)>
			GetStatesListPage(Guid connectorId, string typeId, string dynamicIdPrefix,
				int startOffset, int maxCount, CancellationToken token)
		{
			var conn = await connectionProvider.GetOrOpenConnectionAsync(spaceIdentifier, token);
			var result = (await conn.ApiClient.MutableStateGetListAsync(conn.ApiSession, conn.SpaceName, connectorId, typeId, dynamicIdPrefix,
					startOffset, maxCount, token)).GetOrThrow();

			// The server tells the last page; the base asks for more while hasMore.
			return (result.states, !result.isLastPortion);
		}

		/// <summary>
		/// updateStrategy, which defaults to OnlyIfNewer, and overwriteBehavior are passed
		/// unchanged to the server call.
		/// </summary>
		public override async Task<MutableState> SetState(
			MutableState state,
			Guid connectorId,
			string dynamicId,
			OverwriteBehavior overwriteBehavior,
			CancellationToken token,
			UpdateStrategy updateStrategy = UpdateStrategy.OnlyIfNewer)
		{
			var id = MutableStateCompositeKey.ForMutableState(state, connectorId, dynamicId);

			// The local cache is updated before the server write, and the state it returns is the
			// one sent on. (The ids of disposable states were carried over from a locally kept copy
			// for an update-then-create write: a strategy and a subscriber cache this version has not.)
			myCache.Set(id, state);

			var conn = await connectionProvider.GetOrOpenConnectionAsync(spaceIdentifier, token);
			return (await conn.ApiClient.MutableStateSet(conn.ApiSession, conn.SpaceName, state, connectorId, dynamicId,
				updateStrategy, overwriteBehavior, token)).GetOrThrow();
		}

		public override async Task<MutableStateSnapshot> GetStatesSnapshot(Guid connectorId, CancellationToken token)
		{
			var conn = await connectionProvider.GetOrOpenConnectionAsync(spaceIdentifier, token);
			var res = await conn.ApiClient.MutableStateGetSnapshot(conn.ApiSession, conn.SpaceName, connectorId, token);

			return res.GetOrThrow();
		}

		public override bool CanBeMerged => false;
		public override bool CanBeDetached => true;
		public override bool IsAvailable => true;
		/// <summary>
		/// Merging is not supported (CanBeMerged is false), so this returns a completed task
		/// holding null instead of a provider.
		/// </summary>
		public override Task<MutableStateProviderBase> Merge(MutableStateProviderBase targetProvider, CancellationToken token) => Task.FromResult<MutableStateProviderBase>(null);
	}
}
