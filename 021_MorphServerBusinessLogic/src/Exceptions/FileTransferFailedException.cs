using System;

namespace Morph.Server.BusinessLogic.Exceptions
{
    /// <summary>
    /// A file transfer ended failed or cancelled, so that no content came back (answered as 500).
    /// </summary>
    public class FileTransferFailedException : Exception
    {
        public FileTransferFailedException(string message)
            : base(message)
        {
        }
    }
}
