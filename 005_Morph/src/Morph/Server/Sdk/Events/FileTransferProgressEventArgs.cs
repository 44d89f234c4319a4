using System;

namespace Morph.Server.Sdk.Events
{
    public enum FileProgressState
    {
        Starting,
        Processing,
        Finishing,
        Cancelled
    }

    /// <summary>How far a download or an upload has come.</summary>
    public class FileTransferProgressEventArgs : EventArgs
    {
        public FileTransferProgressEventArgs(FileProgressState state, string fileName, long? fileSize, long processedBytes)
        {
            State = state;
            FileName = fileName;
            FileSize = fileSize;
            ProcessedBytes = processedBytes;
        }

        public FileProgressState State { get; }

        public string FileName { get; }

        /// <summary>Null when the server did not say how long the file is.</summary>
        public long? FileSize { get; }

        public long ProcessedBytes { get; }

        /// <summary>0 to 100, or 0 while the size is not known.</summary>
        public double Percent => FileSize is long size && size > 0 ? Math.Min(100.0, ProcessedBytes * 100.0 / size) : 0.0;
    }
}
