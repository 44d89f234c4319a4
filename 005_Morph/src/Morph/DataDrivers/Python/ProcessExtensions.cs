using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Python
{
	/// <summary>
	///   Process extensions.
	/// </summary>
	public static class ProcessExtensions
	{
		/// <summary>
		///   Wait for <see cref="Process.Exited" /> event or <see cref="CancellationToken" />
		///   to be canceled.
		/// </summary>
		/// <param name="p">Process to subscribe</param>
		/// <param name="token">Cancellation token</param>
		/// <returns>Task</returns>
		public static Task<int> WaitForProcessExitAsync(this Process p, CancellationToken token = default)
		{
			if (p == null)
			{
				throw new ArgumentNullException(nameof(p));
			}

			// An already exited process completes at once with its exit code and never subscribes
			// to events.
			if (p.HasExited)
			{
				return Task.FromResult(p.ExitCode);
			}

			// Continuations run asynchronously so that completing from the Exited event thread
			// never runs caller code inline.
			var tcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
			p.EnableRaisingEvents = true;

			// Because subscription to cancellation token will keep this scope
			// alive, lets add as less as possible to them, otherwise GC might
			// become as heavy as your microwave on full power.
			EventHandler handler = (_, __) => tcs.TrySetResult(p.ExitCode);
			p.Exited += handler;

			// Cancellation only cancels the returned task; the process itself keeps running.
			var cancellationTokenReg = token.Register(() => tcs.TrySetCanceled(token));

			// Unsubscribes and releases the registration once the task settles either way, so
			// neither the process nor the token keeps the closure alive.
			tcs.Task.ContinueWith(_ =>
			{
				p.Exited -= handler;
				cancellationTokenReg.Dispose();
			}, TaskScheduler.Default);

			/* This is important part not to miss, as Exited can happen before
			 * subscription, and we will never set result then.
			 */
			if (p.HasExited)
			{
				tcs.TrySetResult(p.ExitCode);
			}

			return tcs.Task;
		}
	}
}
