using System;
using System.IO;
using System.Text;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// Opening the log file and writing one record: the file is opened on the first record and
    /// appended to (a log setting names one file for every run of the task), each record is
    /// numbered and flushed at once, and a record at Error level marks the log as having errors.
    /// Writing stops when the file cannot be opened or written.
    /// </summary>
    public partial class DiagnosticLogWriter
    {
        public DiagnosticLogWriter(string path)
        {
            this.path = path;
            eventId = new FSharpRef<int>(0);
            canWrite = !string.IsNullOrWhiteSpace(path);
            hasErrors = false;
            _lock = new object();
            fileStream = null;
            streamWriter = null;
        }

        /// <summary>With replace set, the first write starts the file anew instead of appending to it.</summary>
        public DiagnosticLogWriter(string path, bool replace) : this(path)
        {
            this.replace = replace;
        }

        internal bool replace;

        internal void _Write(DateTime timestamp, string message, DiagnosticLogLevel logLevel)
        {
            lock (_lock)
            {
                if (!canWrite)
                {
                    return;
                }
                try
                {
                    if (streamWriter == null)
                    {
                        string folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
                        if (!string.IsNullOrEmpty(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }
                        FileStream stream = new FileStream(path, replace ? FileMode.Create : FileMode.Append, FileAccess.Write, FileShare.Read);
                        fileStream = FSharpOption<FileStream>.Some(stream);
                        streamWriter = FSharpOption<StreamWriter>.Some(new StreamWriter(stream, new UTF8Encoding(false)));
                    }
                    eventId.contents = eventId.contents + 1;
                    DiagnosticLogRecord record = new DiagnosticLogRecord(timestamp, eventId.contents, logLevel, message);
                    StreamWriter writer = streamWriter.Value;
                    writer.WriteLine(FormatLogRecord(record));
                    writer.Flush();
                    if (logLevel.IsError)
                    {
                        hasErrors = true;
                    }
                }
                catch (Exception)
                {
                    canWrite = false;
                }
            }
        }
    }
}
