/*
 * Base exception that only forwards its message to System.Exception's constructor.
 */
using System;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.Exceptions
{
    public class SimplifiedException : Exception
    {
        public SimplifiedException(string message) : base(message)
        {
        }
    }
}
