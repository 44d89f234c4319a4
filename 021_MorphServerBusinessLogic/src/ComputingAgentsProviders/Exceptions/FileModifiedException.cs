/*
 * Exception carrying only a message, passed straight to the base Exception.
 */
using System;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.Exceptions
{
    public class FileModifiedException : Exception
    {
        public FileModifiedException(string message) : base(message)
        {
        }
    }
}
