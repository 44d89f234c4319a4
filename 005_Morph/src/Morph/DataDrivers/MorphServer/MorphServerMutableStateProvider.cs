using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.ErrorReporting;
using Morph.CSContracts.Logging;
using Morph.FSContracts;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Utilities;
using Morph.DataDrivers.MorphServer.Requests;

namespace Morph.DataDrivers.MorphServer
{
	/// <summary>
	/// Provider that keeps connector state on the server, reaching it through a connection fetched
	/// from the connection provider on each call.
	/// </summary>
	public class MorphServerMutableStateProvider : MutableStateProviderBase
	{
		private readonly IServerConnectionProvider connectionProvider;
		private readonly ServerSpaceIdentifier spaceIdentifier;
		private readonly MutableStateCache myCache = new MutableStateCache();

		/// <summary>
		/// Private so instances are only made through UsingConnectionProvider.
		/// </summary>
		private MorphServerMutableStateProvider(IServerConnectionProvider conn, ServerSpaceIdentifier spaceIdentifier)
		{
			connectionProvider = conn;
			this.spaceIdentifier = spaceIdentifier;
		}

		public async Task<Cell> Refactor_MoveToREST_SharedmemSvc_SharedMemoryAdd(string key, SharedMemoryState value, MissingKeyBehavior missingKeyBehavior, CancellationToken token)
		{
			var conn = await connectionProvider.GetConnection(token);
			var res = await conn.SharedMemoryAdd(key, value, missingKeyBehavior, token);

			return res.OkValue;
		}

		public static MutableStateProviderBase UsingConnectionProvider(IServerConnectionProvider connectionProvider, ServerSpaceIdentifier spaceIdentifier)
		{
			return new MorphServerMutableStateProvider(connectionProvider, spaceIdentifier);
		}

		/// <summary>
		/// Always reports false; no setup is done here.
		/// </summary>
		public override Task<bool> Initialize(CancellationToken token)
		{
			return Task.FromResult(false);
		}

		public override async Task<TMutableState> GetState<TMutableState>(Guid connectorId, string dynamicId, bool allowCache, CancellationToken token)
		{
			var identifier = new MutableStateCompositeKey(connectorId, dynamicId);

			// A cache hit skips the server round trip; the cached object is cast to the requested
			// type, so a mismatched type throws InvalidCastException.
			if (allowCache && myCache.Contains(identifier))
				return (TMutableState)myCache.Get(identifier);

			// Passes the CLR type and a null type id, unlike the non-generic overload, which
			// passes a type id and a null type.
			var res = await (await connectionProvider.GetConnection(token))
				.GetServerState(typeof(TMutableState), connectorId, null, dynamicId, token);

			return (TMutableState)res.OkValue;
		}

		public override async Task<MutableState> GetState(Guid connectorId, string typeId, string dynamicId, bool allowCache, CancellationToken token)
		{
			var identifier = new MutableStateCompositeKey(connectorId, dynamicId);
			if (allowCache && myCache.Contains(identifier))
				return (MutableState)myCache.Get(identifier);

			var res = await (await connectionProvider.GetConnection(token))
				.GetServerState(
					null,
					connectorId,
					typeId,
					dynamicId,
					token);

			return res.OkValue;
		}

		public override async Task<List<Tuple<string, TMutableState>>> GetStates<TMutableState>
			(Guid connectorId, string[] dynamicIds, bool allowCache, CancellationToken token)
		{
			var r = new List<Tuple<string, TMutableState>>();

			// Fetches one state at a time, in the order of dynamicIds; an empty array gives an
			// empty list.
			foreach (var id in dynamicIds)
			{
				// ContinueWith pairs each result with its id; a faulted fetch surfaces when
				// a.Result is read.
				r.Add(await GetState<TMutableState>(connectorId, id, allowCache, token)
				    .ContinueWith(a => new Tuple<string, TMutableState>(id, a.Result), token));
			}

			return r;
		}

		public override async Task<long> DeleteStates(Guid connectorId, CancellationToken token)
		{
			var res = await (await connectionProvider.GetConnection(token))
				.DeleteAllStatesInConnector(connectorId, token);
			return res.OkValue;
		}

		public override async Task<long> DeleteState(MutableStateCompositeKey stateKey, bool softDelete, CancellationToken token)
		{
			var stateKeyAsTuple = new Tuple<Int64, string>(stateKey.ConnectorId.ToInteger64(), stateKey.DynamicId);

			// The local copy is removed before any server call, so it is gone even when the server
			// delete is skipped or fails.
			MutableStateProviderBase.DeleteMutableState(connectionProvider.ServerState, stateKeyAsTuple);

			// The dynamic ids "null" (any case) and "<unknown>" are never sent to the server, and
			// 0 is returned for them. A null DynamicId throws here.
			if (stateKey.DynamicId.ToLower() != "null" && stateKey.DynamicId != "<unknown>")
			{
				var res = await (await connectionProvider.GetConnection(token))
					.DeleteState(stateKey.ConnectorId, stateKey.DynamicId, softDelete, token);

				return res.OkValue;
			}

			return 0;
		}

		protected override async Task<(List<Tuple<MutableStateCompositeKey, MutableState>>, bool)>
			GetStatesListPage(Guid connectorId, string typeId, string dynamicIdPrefix,
				int startOffset, int maxCount, CancellationToken token)
		{
			var result = (await (await connectionProvider.GetConnection(token))
				.GetStatesListPage(connectorId, typeId, dynamicIdPrefix,
					startOffset, maxCount, token));

			return result.OkValue;
		}

		public override async Task<MutableState> SetState(
			MutableState state,
			Guid connectorId,
			string dynamicId,
			OverwriteBehavior overwriteBehavior,
			CancellationToken token,
			UpdateStrategy updateStrategy = UpdateStrategy.UpdateThenCreate)
		{
			var cache = connectionProvider.ServerState;
			var id = new MutableStateCompositeKey(connectorId, dynamicId);
			var mmutableState = cache.MutableStates
				.Find(existing => existing.Item1.ConnectorId.ToGuid() == connectorId && existing.Item1.DynamicId == dynamicId);

			// Only when an entry for this connector and dynamic id already exists locally does the
			// new state take over the existing id.
			if (updateStrategy == UpdateStrategy.UpdateThenCreate && mmutableState != null)
			{
				var connector = cache.Subscribers.Find(s => s.Id.ToGuid() == connectorId);
				// A cached state with no matching subscriber means the subscriber is being
				// removed, so the write is refused.
				if (connector == null)
					throw new MorphExceptionEx(
						RefitClientUtilities.CreateError(ErrorType.StateCacheIntegrityViolatedOnLocalClient),
						"Cannot set state on a subscriber being removed");

				var registeredStates = connector.RegisteredStates;
				var stateid = mmutableState.Item2.Id.ToString();
				if (registeredStates.Contains(stateid))
				{
					// When both states are FromPreviousRunDisposableState, the new state takes the
					// old id and the old entry gets a fresh one, so the two are not confused
					// later.
					if (state is FromPreviousRunDisposableState && mmutableState.Item2 is FromPreviousRunDisposableState)
					{
						state.Id = mmutableState.Item2.Id;
						mmutableState.Item2.Id = Guid.NewGuid();
					}
					else if (state is DisposableState || mmutableState.Item2 is DisposableState)
					{
						state.Id = mmutableState.Item2.Id;
					}
				}
			}

			// The local cache is updated before the server write, and the state it returns is the
			// one sent on.
			state = MutableStateProviderBase.SetMutableState(cache, state, id);

			var conn = await connectionProvider.GetConnection(token);
			return (await conn.SetServerState(state, connectorId, dynamicId,
				overwriteBehavior, updateStrategy, token)).OkValue;
		}

		public override async Task<MutableStateSnapshot> GetStatesSnapshot(Guid connectorId, CancellationToken token)
		{
			var res = await (await connectionProvider.GetConnection(token))
				.GetStatesSnapshot(connectorId, token);

			return res.OkValue;
		}

		/// <summary>
		/// Cannot be merged, so Merge always returns null.
		/// </summary>
		public override bool CanBeMerged => false;
		public override bool CanBeDetached => true;
		public override bool IsAvailable => true;
		public override Task<MutableStateProviderBase> Merge(MutableStateProviderBase targetProvider, CancellationToken token) => Task.FromResult<MutableStateProviderBase>(null);
	}
}
