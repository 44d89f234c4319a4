/*
 * Runs remote calls so that a transport failure is retried once and service faults surface as
 * ordinary .NET exceptions. Each of the four wrappers (async or sync, with or without a result)
 * invokes the delegate. On a CommunicationException or TimeoutException that is not a
 * FaultException, it calls the delegate a second time. Any other first failure, or any failure of
 * the retry, is passed through Map and thrown. Map turns typed fault details into IO, access or
 * generic exceptions.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCContracts.Worker;
using Morph.AgentContracts.RPCModels;

namespace Morph.AgentContracts.RPCContracts.Shared
{
	public abstract class RemoteAgentInteractionBase
	{
		public static async Task UnMapResultAsync(Func<Task> f)
		{
			try
			{
				await f();
			}
			catch (Exception ex)
			{
				// FaultException derives from CommunicationException, so this exclusion keeps
				// faults reported by the service from being retried.
				if ((ex is CommunicationException || ex is TimeoutException) && !(ex is FaultException)) // faulted channel? try again once
				{
					try
					{
						await f();
					}
					catch (Exception ex1)
					{
						throw Map(ex1);
					}
				}
				else
				{
					throw Map(ex);
				}
			}
		}

		public static async Task<T> UnMapResultAsync<T>(Func<Task<T>> f)
		{
			try
			{
				return await f();
			}
			catch (Exception e)
			{
				// Faults are handled first here, so the retry test below needs no FaultException
				// exclusion and matches the other wrappers.
				FaultException exception = e as FaultException;
				if (exception != null)
				{
					throw Map(exception);
				}
				else
				{
					if (e is CommunicationException || e is TimeoutException) // faulted channel? try again once
					{
						try
						{
							return await f();
						}
						catch (Exception e1)
						{
							throw Map(e1);
						}
					}
					else throw Map(e);
				}
			}
		}

		public static T UnMapResult<T>(Func<T> f)
		{
			try
			{
				return f();
			}
			catch (Exception e)
			{
				if ((e is CommunicationException || e is TimeoutException) && !(e is FaultException)) // faulted channel? try again once
				{
					try
					{
						return f();
					}
					catch (Exception e1)
					{
						throw Map(e1);
					}
				}
				else throw Map(e);
			}
		}

		public static void UnMapResult(Action f)
		{
			try
			{
				f();
			}
			catch (Exception e)
			{
				if ((e is CommunicationException || e is TimeoutException) && !(e is FaultException)) // faulted channel? try again once
				{
					try
					{
						f();
					}
					catch (Exception e1)
					{
						throw Map(e1);
					}
				}
				else throw Map(e);
			}
		}

		/// <summary>
		/// Returns, rather than throws, the mapped exception. An unrecognised file fault code is
		/// the one case where this method throws (NotSupportedException).
		/// </summary>
		internal static Exception Map(Exception ex)
		{
			FaultException<FileOperationFault> fileFaultException = ex as FaultException<FileOperationFault>;
			FaultException<GenericFault> genericFaultException = ex as FaultException<GenericFault>;
			if (fileFaultException != null) // FileOperationFault from an Worker/Master; map to .NET Exception
			{
				// Codes arrive as strings and are matched against WorkerFaultCode member names.
				// For example, "DirectoryNotFoundException" becomes
				// System.IO.DirectoryNotFoundException carrying the fault's message.
				switch (fileFaultException.Detail.FileOperationFaultCode)
				{
					case nameof(WorkerFaultCode.DirectoryAlreadyExists):
						return new System.IO.IOException(fileFaultException.Detail.Message);
					case nameof(WorkerFaultCode.FileExistsException):
						return new System.IO.IOException(fileFaultException.Detail.Message);
					case nameof(WorkerFaultCode.FileEmptyException):
						return new System.IO.IOException(fileFaultException.Detail.Message);
					case nameof(WorkerFaultCode.DirectoryNotFoundException):
						return new System.IO.DirectoryNotFoundException(fileFaultException.Detail.Message);
					case nameof(WorkerFaultCode.FileNotFoundException):
						return new System.IO.FileNotFoundException(fileFaultException.Detail.Message);
					case nameof(WorkerFaultCode.UnauthorizedAccessException):
						return new System.UnauthorizedAccessException(fileFaultException.Detail.Message);
					case nameof(WorkerFaultCode.IOException):
						return new System.IO.IOException(fileFaultException.Detail.Message);
					default:
						throw new NotSupportedException("Worker Fault code '" + fileFaultException.Detail.FileOperationFaultCode + "' not supported");
				}
			}
			// Only the detail message is kept; the fault type is lost.
			if (genericFaultException != null)
				return new Exception(genericFaultException.Detail.Message);
			// Includes untyped FaultExceptions, which are returned unchanged.
			return ex; // some other exception (no mapping done)
		}
	}
}
