/*
 * Writes diagnostic messages to a log file and turns log records into fixed-width text lines.
 * LogMessage passes only non-blank messages on to _Write, and only while canWrite is set.
 * FormatLogRecord uses the shared static dateTimePattern, which may only be read once initState
 * shows static setup has finished. The optional file stream and stream writer are owned by the
 * instance and are flushed and released in Dispose.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Validation;

namespace Morph.Server.FSLogic.Services
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class DiagnosticLogWriter : IDisposable
    {
        internal string path;

        /// <summary>
        /// A mutable cell holding the current event id, which CurrentEventId reads.
        /// </summary>
        internal FSharpRef<int> eventId;

        internal bool canWrite;

        internal bool hasErrors;

        internal static string dateTimePattern;

        internal object _lock;

        /// <summary>
        /// Here null means the option holds no stream. Dispose reads this field and streamWriter to
        /// decide what to release.
        /// </summary>
        internal FSharpOption<FileStream> fileStream;

        internal FSharpOption<StreamWriter> streamWriter;

        internal static int initState;

        public bool CanWrite
        {
            get
            {
                return canWrite;
            }
        }

        public int CurrentEventId
        {
            get
            {
                return eventId.contents;
            }
        }

        public bool HasErrors
        {
            get
            {
                return hasErrors;
            }
        }

        public string Path
        {
            get
            {
                return path;
            }
        }

        /// <summary>
        /// The existence check only avoids a needless call. Any exception from the delete is
        /// swallowed, so the caller cannot tell whether the file was removed.
        /// </summary>
        public void DropLog()
        {
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception)
                {
                }
            }
        }

        public string FileName
        {
            get
            {
                return path;
            }
        }

        [CompilationArgumentCounts(new int[]
        {
            1,
            1,
            1
        })]
        public void LogMessage(DateTime timestamp, string message, DiagnosticLogLevel logLevel)
        {
            DiagnosticLogWriter diagnosticLogWriter = this;
            // Messages that are null, empty or only whitespace are dropped without notice, as is
            // every message while canWrite is false.
            if (canWrite && !string.IsNullOrWhiteSpace(message))
            {
                diagnosticLogWriter._Write(timestamp, message, logLevel);
                return;
            }
        }

        public static string FormatLogRecord(DiagnosticLogRecord record)
        {
            string[] array = new string[6];
            DateTime dateTime = record.TimeStamp;
            // Until initState reaches 4, reading dateTimePattern is not allowed, and the F#
            // library's static-initialisation failure is raised instead.
            if (Volatile.Read(ref initState) < 4)
            {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            // Event id 42 becomes "000042", and a level printing as "Info" is padded to "Info
            // ". Padding never truncates, so longer values push the columns that follow to the
            // right.
            array[0] = dateTime.ToString(dateTimePattern).PadRight(22);
            array[1] = " ";
            array[2] = record.EventId.ToString().PadLeft(6, '0');
            array[3] = " ";
            array[4] = record.LogLevel.ToString().PadRight(10);
            array[5] = record.Message;
            return string.Concat(array);
        }

        public static string GetLoggerDateTimePattern
        {
            get
            {
                // The pattern is built again from the current culture on every read, so it can
                // change if the thread's culture changes.
                string result;
                try
                {
                    DateTimeFormatInfo current = CultureInfo.CurrentCulture.DateTimeFormat;
                    // A short time pattern containing "H" shows the culture uses a 24-hour clock,
                    // so seconds are added in 24-hour form. Otherwise a 12-hour form with an AM/PM
                    // designator is used.
                    string str = current.ShortTimePattern.Contains("H") ? "HH:mm:ss" : "hh:mm:ss tt";
                    char c;
                    // A one-character date separator such as "/" gives switch case 0 and is kept
                    // as is. An empty separator (-1) or a longer one falls back to '-'.
                    switch (current.DateSeparator.Length - 1)
                    {
                        case 0:
                            c = current.DateSeparator[0];
                            break;
                        default:
                            c = '-';
                            break;
                    }
                    char c2 = c;
                    List<string> list = new List<string>();
                    FSharpFunc<char, Unit> action = new RecordComparison.CharToStringSink(list);
                    // Each character of the short date pattern goes to a sink bound to list, and
                    // the list entries are then joined with the chosen separator.
                    SeqModule.Iterate<char>(action, SeqModule.Cast<char>(current.ShortDatePattern));
                    result = string.Join(c2.ToString(), list) + " " + str;
                }
                catch (Exception)
                {
                    // If anything above fails, the culture's own short date and short time
                    // patterns are used, joined by a space.
                    result = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                }
                return result;
            }
        }

        void IDisposable.Dispose()
        {
            FSharpOption<FileStream> fs = fileStream;
            FSharpOption<StreamWriter> sw = streamWriter;
            // Only one or neither of the two is present here, so the one present is disposed and
            // the fields keep their values.
            if (fs == null)
            {
                if (sw != null)
                {
                    StreamWriter value = sw.Value;
                    value.Dispose();
                    return;
                }
                return;
            }
            else
            {
                FSharpOption<FileStream> fSharpOption = fs;
                if (sw == null)
                {
                    FileStream value2 = fSharpOption.Value;
                    value2.Dispose();
                    return;
                }
                FSharpOption<StreamWriter> fSharpOption2 = sw;
                StreamWriter value3 = fSharpOption2.Value;
                FileStream value4 = fSharpOption.Value;
                // The writer is flushed first so its buffered text reaches the stream before the
                // stream is flushed and closed. Only in this branch are both fields cleared
                // afterwards.
                value3.Flush();
                value4.Flush();
                value3.Dispose();
                value4.Dispose();
                fileStream = null;
                streamWriter = null;
                return;
            }
        }

        static DiagnosticLogWriter()
        {
            RecordComparison.initTrigger = 0;
        }
    }
}
