/*
 * Wraps remote agent calls with retries, exception mapping and log context. Each public
 * UnMapResult overload pushes service, method and a fresh correlation GUID onto the Serilog log
 * context, then passes the call to Retry or RetryAsync. Those make up to three attempts and map
 * each failure through Map. Failures still typed as FaultException, CommunicationException or
 * TimeoutException after mapping are retried, and any other failure is thrown at once. Faults
 * whose codes Map recognizes are turned into IO or cancellation exceptions, so they are never
 * retried and never logged here. The no-log variants push an extra marker property and turn off
 * the error log in the retry loop.
 */
using System;
using System.Net.WebSockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels;
using Morph.CSContracts.Logging;
using Serilog.Context;

namespace Morph.AgentContracts.RPCContracts.Shared
{
	public abstract class RemoteAgentInteractionBase
	{
		/// <summary>
		/// Pause between async attempts in milliseconds; with three attempts, a call that keeps
		/// timing out waits 2 × 250 = 500 ms in total before the final throw.
		/// </summary>
		const int RetryAsyncMs = 250;
		/// <summary>
		/// Pause between synchronous attempts, one millisecond, taken with Thread.Sleep on the
		/// calling thread.
		/// </summary>
		const int RetrySyncMs = 1;
		
		#region Private methods

		/// <summary>
		/// Awaits async Task action with simple retries and exception mapping and logging
		/// </summary>
		private static async Task<T> RetryAsync<T>(Func<Task<T>> action, string service, string method, bool noLog = false)
		{
			// Stays default(T) only until an attempt succeeds; a run of failures always ends in a
			// throw, so the default is never returned.
			var res = default(T);
			var attemptWasAborted = false;
			var maxAttempts = 3;
			// Trace: attempt 1 throws TimeoutException, it is retryable and 1 < 3, so after a
			// delay attempt 2 runs; if attempt 3 fails as well, the exception is logged unless
			// suppressed and then thrown.
			for (int attempt = 1; attempt <= maxAttempts; attempt++)
			{
				try
				{
					res = await action().ConfigureAwait(false);
					break;
				}
				catch (Exception e)
				{
					// Mapping happens before the retry decision, so the check below sees the
					// mapped type, not the raw WCF exception.
					var (exc, notRaiseError) = Map(e);
					
					if (exc is FaultException or CommunicationException or TimeoutException)
						attemptWasAborted = true;
					else
						attemptWasAborted = false;
					
					// A non-retryable failure is thrown on its first occurrence, and a retryable
					// one only after the last attempt.
					if (!attemptWasAborted || attempt >= maxAttempts)
					{
						if (!notRaiseError && !noLog)
							Loggers.Wcf.Error(exc, "UnMapResultAsync failed");
						throw exc;
					}
				}
				
				// Reached only after a caught, retryable failure, because success breaks out of
				// the loop first.
				await Task.Delay(RetryAsyncMs).ConfigureAwait(false);
			}

			return res;
		}
		
		/// <summary>
		/// Calls action with simple retries and exception mapping and logging
		/// </summary>
		private static T Retry<T>(Func<T> action, string service, string method, bool noLog = false)
		{
			var res = default(T);
			var attemptWasAborted = false;
			var maxAttempts = 3;
			for (int attempt = 1; attempt <= maxAttempts; attempt++)
			{
				try
				{
					res = action();
					break;
				}
				catch (Exception e)
				{
					var (exc, notRaiseError) = Map(e);
					
					if (exc is FaultException or CommunicationException or TimeoutException)
						attemptWasAborted = true;
					else
						attemptWasAborted = false;
					
					if (!attemptWasAborted || attempt >= maxAttempts)
					{
						if (!notRaiseError && !noLog)
							Loggers.Wcf.Error(exc, "UnMapResult failed");
						throw exc;
					}
				}
				
				// Thread.Sleep blocks the caller; the pause is kept to a single millisecond.
				Thread.Sleep(RetrySyncMs);	
			}
			
			return res;
		}
		
		#endregion
		
		#region Public static methods

		public static async Task UnMapResultAsync(Func<Task> f, string service, string method)
		{
			// The three properties are attached to every log event raised inside this scope and
			// removed on dispose, so all retry attempts of one call share the same correlation
			// GUID.
			using (LogContext.PushProperty("wcf-service", service))
			using (LogContext.PushProperty("wcf-method", method))
			using (LogContext.PushProperty("wcf-correlation", Guid.NewGuid().ToString()))
			{
				// The lambda returns a dummy 1 so the void-returning call can reuse the generic
				// retry loop.
				await RetryAsync(
					async () => { await f().ConfigureAwait(false); return 1; },
					service,
					method
					).ConfigureAwait(false);
			}
		}
		
		public static async Task<T> UnMapResultAsync<T>(Func<Task<T>> f, string service, string method)
		{
			using (LogContext.PushProperty("wcf-service", service))
			using (LogContext.PushProperty("wcf-method", method))
			using (LogContext.PushProperty("wcf-correlation", Guid.NewGuid().ToString()))
			{
				return await RetryAsync(f, service, method).ConfigureAwait(false);
			}
		}

		public static T UnMapResult<T>(Func<T> f, string service, string method)
		{
			using (LogContext.PushProperty("wcf-service", service))
			using (LogContext.PushProperty("wcf-method", method))
			using (LogContext.PushProperty("wcf-correlation", Guid.NewGuid().ToString()))
			{
				return Retry(f, service, method);
			}
		}

		public static void UnMapResult(Action f, string service, string method)
		{
			using (LogContext.PushProperty("wcf-service", service))
			using (LogContext.PushProperty("wcf-method", method))
			using (LogContext.PushProperty("wcf-correlation", Guid.NewGuid().ToString()))
			{
				Retry(
					() => { f(); return 1; },
					service,
					method
				);
			}
		}

		#endregion
		
		#region No-logging variants

		protected void UnMapResultWithStrictNoLog(Action f)
		{
			// Pushes the marker property with a null value for the scope, and noLog true keeps
			// Retry from writing its own error log.
			using (LogContext.PushProperty("options-channel-wcf-no-log-policy", null))
			{
				Retry(
					() => { f(); return 1; },
					string.Empty,
					string.Empty,
					true
				);
			}
		}

		protected static async Task UnMapResultAsyncWithStrictNoLog(Func<Task> f)
		{
			using (LogContext.PushProperty("options-channel-wcf-no-log-policy", null))
			{
				await RetryAsync(
					async () => { await f().ConfigureAwait(false); return Task.FromResult(1); },
					string.Empty,
					string.Empty,
					true
				).ConfigureAwait(false);
			}
		}
		
		#endregion

		#region Exception mapping

		/// <summary>
		/// Turns typed worker faults into ordinary .NET exceptions by fault code. The flag is true
		/// for recognized codes so callers skip logging them; unknown codes become
		/// NotSupportedException with the flag false. Example: code "FileNotFoundException" yields
		/// (FileNotFoundException(detail message), true).
		/// </summary>
		internal static (Exception exception, bool notLogIt) Map(Exception ex)
		{
			if (ex is FaultException<FileOperationFault> fileFault)
			{
				switch (fileFault.Detail.FileOperationFaultCode)
				{
					case "DirectoryAlreadyExists": return (new System.IO.IOException(fileFault.Detail.Message), true);
					case "FileExistsException": return (new System.IO.IOException(fileFault.Detail.Message), true);
					case "FileEmptyException": return (new System.IO.IOException(fileFault.Detail.Message), true);
					case "DirectoryNotFoundException": return (new System.IO.DirectoryNotFoundException(fileFault.Detail.Message), true);
					case "FileNotFoundException": return (new System.IO.FileNotFoundException(fileFault.Detail.Message), true);
					case "UnauthorizedAccessException": return (new System.UnauthorizedAccessException(fileFault.Detail.Message), true );
					case "IOException": return (new System.IO.IOException(fileFault.Detail.Message), true );
					default: return (new System.NotSupportedException($"Worker Fault code '{fileFault.Detail.FileOperationFaultCode}' not supported"), false);
				}
			}

			if (ex is FaultException<GenericFault> genFault)
			{
				switch (genFault.Detail.OperationFaultCode)
				{
					case "Generic_Generic": return (new Exception(genFault.Detail.Message), true);
					case "Generic_OperationCancelled": return (new OperationCanceledException(genFault.Detail.Message), true);
					default: return (new System.NotSupportedException($"Worker Fault code '{genFault.Detail.OperationFaultCode}' not supported"), false);
				}
			}
			
			// Anything else is passed through unchanged with logging enabled, so raw
			// CommunicationException and TimeoutException remain retryable.
			return (ex, false);
		}

		#endregion
	}
}
