/*
 * Exception type whose constructors pass an optional message and inner exception straight to the
 * base Exception, adding no state of its own.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents
{
    public class RunAsAccountAlreadyExistsException : Exception
    {
        public RunAsAccountAlreadyExistsException(string message) : base(message)
        {
        }

        public RunAsAccountAlreadyExistsException() : base()
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, preserving the underlying failure.
        /// </summary>
        public RunAsAccountAlreadyExistsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
