using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// The file-level helpers of the diagnostic log: its static initialization (the date-time
    /// pattern of the log lines, set when DiagnosticLogWriter is first used), the record
    /// comparison, and the sink that turns the culture's short date pattern into its fixed-width
    /// parts (dd, MM, yyyy in the culture's order), which the writer joins with the date separator.
    /// </summary>
    internal static class RecordComparison
    {
        internal static int initTrigger;

        static RecordComparison()
        {
            DiagnosticLogWriter.dateTimePattern = DiagnosticLogWriter.GetLoggerDateTimePattern;
            Volatile.Write(ref DiagnosticLogWriter.initState, 4);
        }

        internal static int Compare(DiagnosticLogRecord record, DiagnosticLogRecord other, IComparer comparer)
        {
            return record.CompareTo(other, comparer ?? LanguagePrimitives.GenericComparer);
        }

        internal sealed class CharToStringSink : FSharpFunc<char, Unit>
        {
            internal readonly List<string> parts;

            internal CharToStringSink(List<string> parts)
            {
                this.parts = parts;
            }

            public override Unit Invoke(char c)
            {
                string part = c switch
                {
                    'd' => "dd",
                    'M' => "MM",
                    'y' => "yyyy",
                    _ => null
                };
                if (part != null && !parts.Contains(part))
                {
                    parts.Add(part);
                }
                return null;
            }
        }
    }
}
