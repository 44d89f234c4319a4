/*
 * Turns a WaitHandle into an awaitable Task<bool>. A thread-pool wait completes a
 * TaskCompletionSource with true when the handle is signaled, or with false on timeout. The
 * token's callback cancels that source instead. Whichever happens first wins, because both use the
 * Try setters. Both registrations are disposed once the await finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Python
{
	public static class WaitHandleAsyncFactory
	{
		public static Task<bool> FromWaitHandle(WaitHandle handle, CancellationToken token)
		{
			// With an infinite timeout the wait never times out, so this task yields true or ends
			// as cancelled.
			return FromWaitHandle(handle, Timeout.InfiniteTimeSpan, token);
		}

		private static async Task<bool> FromWaitHandle(WaitHandle waitHandle, TimeSpan timeout,
			CancellationToken cancellationToken)
		{
		    // RunContinuationsAsynchronously stops the awaiting code from running inline on the
		    // pool or cancelling thread that completes the source.
		    var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			using (new WaitHandleRegistration(waitHandle,
				timeout,
				tcs))
			using (cancellationToken.Register(s => ((TaskCompletionSource<bool>) s).TrySetCanceled(), tcs))
			{
				return await tcs.Task.ConfigureAwait(false);
			}
		}

		private sealed class WaitHandleRegistration : IDisposable
		{
			private readonly RegisteredWaitHandle registeredWaitHandle;

			public WaitHandleRegistration(WaitHandle waitHandle, TimeSpan timeout, TaskCompletionSource<bool> tcs)
			{
				registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(waitHandle,
					(state, timedOut) => ((TaskCompletionSource<bool>) state).TrySetResult(!timedOut),
					tcs,
					timeout,
					true);
			}

			void IDisposable.Dispose()
			{
				registeredWaitHandle.Unregister(null);
			}
		}
	}
}
