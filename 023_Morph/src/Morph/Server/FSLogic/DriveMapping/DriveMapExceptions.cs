using System;

namespace Morph.Server.FSLogic.DriveMapping
{
    /// <summary>
    /// A drive could not be mapped, unmapped or restored; the message says which and why.
    /// </summary>
    [Serializable]
    public class DriveMapException : Exception
    {
        public DriveMapException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The drive letter a map request names is already taken by a mapped drive (or one waiting for
    /// removal).
    /// </summary>
    [Serializable]
    public class DriveAlreadyMappedException : DriveMapException
    {
        public DriveAlreadyMappedException(string message) : base(message)
        {
        }
    }
}
