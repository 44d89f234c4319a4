using System;
using System.IO;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// A result file opened for reading, with what is known about it before it is read; disposed when read.
    /// </summary>
    public interface IResultContainer : IDisposable
    {
        Stream ResultStream { get; }

        string DefaultFileName { get; }

        /// <summary>
        /// The HMAC stored with the file; empty when there is none to check.
        /// </summary>
        byte[] ExpectedHmac { get; }

        string Etag { get; }

        bool IsNotFound { get; }

        long? EstimatedSize { get; }

        /// <summary>
        /// The HMAC computed over the bytes read from ResultStream.
        /// </summary>
        byte[] CalculateHmac();
    }
}
