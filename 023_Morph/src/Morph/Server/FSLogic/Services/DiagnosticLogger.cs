/*
 * Forwards action lifecycle events and free-text messages to an optional diagnostic log writer,
 * and does nothing when no writer is set. Begin, end and failed events turn the action's location
 * description into a "BEGIN", "END" or "FAILED" line. Preamble lines and plain strings pass
 * through unchanged. Every method reads the same writer field, and Dispose releases that writer.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Locations;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Services
{
    [Serializable]
    public partial class DiagnosticLogger : IDisposable
    {
        /// <summary>
        /// F# represents None as null, so a null field means logging is off and each method returns
        /// at once.
        /// </summary>
        internal FSharpOption<DiagnosticLogWriter> logWriter = null;
        public void BeginAction(DateTime timeStamp, ActionBase action)
        {
            if (logWriter == null)
            {
                return;
            }
            DiagnosticLogWriter value = logWriter.Value;
            Location location = Location.Of(action);
            // This works like F# sprintf "BEGIN %s": the format yields a string-to-string
            // function, so a description "Step 3" becomes "BEGIN Step 3".
            PrintfFormat<FSharpFunc<string, string>, Unit, string, string> printfFormat = new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("BEGIN %s");
            value.LogMessage(timeStamp, PrintfModule.PrintFormatToStringThen(printfFormat).Invoke(location.Description), Morph.Server.FSLogic.Models.DiagnosticLogLevel.Info);
        }

        public void FailedAction(DateTime timeStamp, ActionBase action)
        {
            if (logWriter == null)
            {
                return;
            }
            DiagnosticLogWriter value = logWriter.Value;
            Location location = Location.Of(action);
            // Failures use the same message shape as begin and end, but they are logged at Error
            // level so they stand apart from the Info lines.
            PrintfFormat<FSharpFunc<string, string>, Unit, string, string> printfFormat = new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("FAILED %s");
            value.LogMessage(timeStamp, PrintfModule.PrintFormatToStringThen(printfFormat).Invoke(location.Description), Morph.Server.FSLogic.Models.DiagnosticLogLevel.Error);
        }

        public void EndAction(DateTime timeStamp, ActionBase action)
        {
            if (logWriter == null)
            {
                return;
            }
            DiagnosticLogWriter value = logWriter.Value;
            Location location = Location.Of(action);
            PrintfFormat<FSharpFunc<string, string>, Unit, string, string> printfFormat = new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("END %s");
            value.LogMessage(timeStamp, PrintfModule.PrintFormatToStringThen(printfFormat).Invoke(location.Description), Morph.Server.FSLogic.Models.DiagnosticLogLevel.Info);
        }

        public void WritePreamble(DateTime timeStamp, string[] messages)
        {
            if (logWriter == null)
            {
                return;
            }
            DiagnosticLogWriter writer = logWriter.Value;
            string[] array = messages;
            // This null check comes after the writer check, so a null array only throws when
            // logging is enabled.
            if (array == null) { throw new ArgumentNullException("array"); }
            int num = 0;
            for (;;)
            {
                int num2 = num;
                string[] array2 = array;
                if (num2 >= array2.Length)
                {
                    break;
                }
                // Every preamble line shares the caller's single timestamp and Info level and is
                // written in array order.
                writer.LogMessage(timeStamp, array2[num], Morph.Server.FSLogic.Models.DiagnosticLogLevel.Info);
                num++;
            }
        }

        public void WriteString(string message)
        {
            if (logWriter == null)
            {
                return;
            }
            // Free-text messages are stamped with local DateTime.Now at call time instead of a
            // caller-supplied time.
            logWriter.Value.LogMessage(DateTime.Now, message, Morph.Server.FSLogic.Models.DiagnosticLogLevel.Info);
        }

        public void WriteError(string message)
        {
            if (logWriter == null)
            {
                return;
            }
            logWriter.Value.LogMessage(DateTime.Now, message, Morph.Server.FSLogic.Models.DiagnosticLogLevel.Error);
        }

        public void Dispose()
        {
            if (logWriter == null)
            {
                return;
            }
            // Only the writer is released, and when logging is off there is nothing to dispose.
            DiagnosticLogWriter value = logWriter.Value;
            ((IDisposable)value).Dispose();
        }
    }
}
