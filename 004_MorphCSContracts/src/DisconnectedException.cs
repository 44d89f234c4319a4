/*
 * Signals a lost database connection, with a default message or a caller-supplied one.
 */
using System;

namespace Morph.CSContracts
{
    public class DisconnectedException : Exception
    {
        public DisconnectedException() : base("Connection to the database throw exception and got disconnected.")
        {
        }

        public DisconnectedException(string message) : base(message)
        {
        }
    }
}
