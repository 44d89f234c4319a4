// Stand-in for the Rebex base assembly (Rebex is a paid library, not to be used here). Holds the licence key
// field and the log writer base that the server's SFTP logger derives from. Only the members called.
using System;
using System.Text;

namespace Rebex
{
    /// <summary>The licence key the SFTP server assigns before it creates a file server; the stand-in keeps it only.</summary>
    public static class Licensing
    {
        public static string Key { get; set; }
    }

    /// <summary>Log levels, lowest first; Off stops all logging.</summary>
    public enum LogLevel
    {
        Verbose = 0,
        Debug = 10000,
        Info = 20000,
        Error = 30000,
        Off = 100000,
    }

    /// <summary>A log writer: formats a log call into one message and hands it to WriteMessage.</summary>
    public abstract class LogWriterBase
    {
        public LogLevel Level { get; set; } = LogLevel.Error;

        protected bool IsClosed { get; private set; }

        public virtual void Write(LogLevel level, Type objectType, int objectId, string area, string message)
        {
            if (level < Level || IsClosed)
            {
                return;
            }

            WriteMessage($"{level} {objectType?.Name}({objectId}) {area}: {message}");
        }

        public virtual void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length)
        {
            var dump = new StringBuilder(message);
            for (var i = 0; buffer != null && i < length; i++)
            {
                dump.Append(i % 16 == 0 ? "\n " : " ").Append(buffer[offset + i].ToString("X2"));
            }

            Write(level, objectType, objectId, area, dump.ToString());
        }

        protected abstract void WriteMessage(string message);
    }
}
