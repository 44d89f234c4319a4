/*
 * An exception type that carries only a message and adds no members to Exception.
 */
using System;

namespace Morph.DataDrivers.Ssh.Exceptions
{
    public class PrivateKeyWrongPasswordException : Exception
    {
        public PrivateKeyWrongPasswordException(string message) : base(message) { }
    }
}
