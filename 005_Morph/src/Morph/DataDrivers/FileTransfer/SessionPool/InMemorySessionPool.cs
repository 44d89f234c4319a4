/*
 * Caches file transfer sessions in memory, keyed by identity, version and shard, so repeated
 * requests reuse one open session. A one-slot semaphore lets one request at a time look up or open
 * a session, so concurrent callers for a key wait instead of opening duplicates. Expired entries
 * are disposed and replaced by a session from the caller's delegate. Dispose disposes the cached
 * sessions that are disposable and the semaphore, after which requests throw.
 */
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.SessionPool
{
	public class InMemorySessionPool : IFileSessionPool
	{
		#region Fields

		private bool _isDisposed = false;

		private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

		private readonly Dictionary<string, FileTransferSession> _sessions = new Dictionary<string, FileTransferSession>();
	
		#endregion

		#region Operations

		public virtual async Task<FileTransferSession> GetOrOpenSession
		(
			string identity, 
			string version, 
			string shard, 
			FileTransferCommandContextBase commandContext,
			OpenSessionDelegate openSession, 
			CancellationToken token
		)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException("Session pool has been disposed.");
			}

			await _semaphore.WaitAsync(token);
			try
			{
				// Null parts count as empty strings, so a null version and an empty one share a
				// cache entry.
				var key = StringUtil.JoinAndEscape('.', identity ?? "", version ?? "", shard ?? "");
				if (_sessions.TryGetValue(key, out var session) && session != null)
				{
					if (!session.IsExpired)
					{
						return session;
					}
					else
					{
						Loggers.Connectors.Verbose("An attempt to reuse expired session {sessionId} is denied.", key);
						((IDisposable)session).Dispose();
						_sessions.Remove(key);
					}
				}

				Loggers.Connectors.Verbose("Creating new session {sessionId}.", key);
				// The delegate runs while the semaphore is held, so a slow open delays lookups for
				// every key; if it throws, nothing is cached and the finally block still releases
				// the semaphore.
				var opened = await openSession(commandContext, token);
				_sessions[key] = opened;
				return opened;
			}
			finally
			{
				_semaphore.Release();
			}
		}

		#endregion

		#region Dispose

		public virtual void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			_isDisposed = true;

			foreach (var disposable in _sessions.Values.OfType<IDisposable>())
			{
				disposable.Dispose();
			}
			_sessions.Clear();
			_semaphore.Dispose();
		}

		#endregion
	}
}
