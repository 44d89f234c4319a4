/*
 * Wraps an exception as an error whose localized message appends the exception's own Message text.
 */
using System;
using Morph.CSContracts.Locations;

namespace Morph.CSContracts.Errors
{
	public class UnhandledExceptionError : Error
	{
		public UnhandledExceptionError(Exception exception)
		{
			Exception = exception;
		}
		public override string Message
		{
			get {
				return string.Format(Localize(/*>alr*/"An unhandled error occurred. {0}"/*lar<*/), Exception.Message);
			}
		}
	}
}
