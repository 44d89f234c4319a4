/*
 * Holds one diagnostic log entry (timestamp, event id, level and message) as an immutable value
 * with equality, hashing and ordering over those four fields. Ordering looks at the timestamp
 * first, then the event id, then the level, then the message, and stops at the first field that
 * differs. Equality checks the same fields in the same order. The writer's FormatLogRecord reads
 * the public properties to build a text line.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections;
using System.Diagnostics;
using Validation;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// The four fields are set only by the constructor, so a record never changes after it is
    /// built, and its hash code stays stable while it sits in a set or dictionary key.
    /// </summary>
    [Serializable]
    [RequireQualifiedAccess]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DiagnosticLogRecord : IEquatable<DiagnosticLogRecord>, IStructuralEquatable, IComparable<DiagnosticLogRecord>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime timeStamp;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int eventId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DiagnosticLogLevel logLevel;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string message;

        /// <summary>
        /// The field indexes 0 to 3 match the order in which CompareTo and Equals test the fields.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public DateTime TimeStamp
        {
            get
            {
                return timeStamp;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int EventId
        {
            get
            {
                return eventId;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public DiagnosticLogLevel LogLevel
        {
            get
            {
                return logLevel;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string Message
        {
            get
            {
                return message;
            }
        }

        /// <summary>
        /// Nothing is checked here. A null message is accepted: it hashes as 0, two null messages
        /// are equal, and CompareOrdinal orders null before any string.
        /// </summary>
        public DiagnosticLogRecord(DateTime timeStamp, int eventId, DiagnosticLogLevel logLevel, string message)
        {
            this.timeStamp = timeStamp;
            this.eventId = eventId;
            this.logLevel = logLevel;
            this.message = message;
        }

        public override string ToString()
        {
            // Builds the F# "%+A" structured formatter on every call and applies it to this
            // record.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DiagnosticLogRecord, string>>(new PrintfFormat<FSharpFunc<DiagnosticLogRecord, string>, Unit, string, string, DiagnosticLogRecord>("%+A")).Invoke(this);
        }

        public int CompareTo(DiagnosticLogRecord obj)
        {
            if (this != null)
            {
                // The typed comparison passes the work to RecordComparison.Compare with a null
                // comparer instead of using the field-by-field code below.
                return RecordComparison.Compare(this, obj, null);
            }
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }

        public int CompareTo(object obj)
        {
            // A non-null object of any other type throws InvalidCastException here, while null is
            // passed on as a null record.
            return CompareTo((DiagnosticLogRecord)obj);
        }

        /// <summary>
        /// The comparer only affects the timestamp and the level. The event id is compared as a
        /// plain number, and the message is compared ordinally whatever comparer is passed in.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            DiagnosticLogRecord diagnosticLogRecord = (DiagnosticLogRecord)obj;
            if (this != null)
            {
                // A null argument ranks below this record, so 1 is returned.
                if ((DiagnosticLogRecord)obj != null)
                {
                    // Any difference in timestamp decides the result at once, and the remaining
                    // fields are not read.
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTime>(comp, timeStamp, diagnosticLogRecord.timeStamp);
                    if (num < 0)
                    {
                        return num;
                    }
                    if (num > 0)
                    {
                        return num;
                    }
                    int num2;
                    int num3 = eventId;
                    int num4 = diagnosticLogRecord.eventId;
                    int num5;
                    // For equal timestamps with event ids 7 and 9, num5 is -1 and is returned, so
                    // the level and message are never compared.
                    if (num3 < num4)
                    {
                        num5 = -1;
                    }
                    else
                    {
                        num5 = ((num3 > num4) ? 1 : 0);
                    }
                    num2 = num5;
                    if (num2 < 0)
                    {
                        return num2;
                    }
                    if (num2 > 0)
                    {
                        return num2;
                    }
                    DiagnosticLogLevel diagnosticLogLevel = logLevel;
                    DiagnosticLogLevel that = diagnosticLogRecord.logLevel;
                    // The level type does its own comparison and receives the same comparer.
                    num3 = diagnosticLogLevel.CompareTo(that, comp);
                    if (num3 < 0)
                    {
                        return num3;
                    }
                    if (num3 > 0)
                    {
                        return num3;
                    }
                    // Ordinal comparison uses UTF-16 code units, so "B" (66) sorts before "a" (97)
                    // and case matters.
                    return string.CompareOrdinal(message, diagnosticLogRecord.message);
                }
                return 1;
            }
            if ((DiagnosticLogRecord)obj != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Folds the message, level, event id and timestamp, in that order, into one value. Each
        /// step computes num = C + (fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2)) with the same
        /// fixed constant C.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                int num2 = -1640531527;
                string str = message;
                int number;
                if (str != null)
                {
                    number = str.GetHashCode();
                }
                else
                {
                    number = 0;
                }
                // num starts at 0, so both shifts are 0 and this step gives C plus the message
                // hash, or just C when the message is null. The message hash uses
                // string.GetHashCode and ignores comp.
                num = num2 + (number + (num << 6) + (num >> 2));
                num = -1640531527 + (logLevel.GetHashCode(comp) + (num << 6) + (num >> 2));
                num = -1640531527 + (eventId + (num << 6) + (num >> 2));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, timeStamp) + (num << 6) + (num >> 2));
                return num;
            }
            return 0;
        }

        /// <summary>
        /// This uses the F# generic equality comparer, so records that Equals treats as equal also
        /// get equal hash codes.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                // A null argument, or one of another type, fails this cast and the method returns
                // false.
                DiagnosticLogRecord diagnosticLogRecord = obj as DiagnosticLogRecord;
                if (diagnosticLogRecord != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime>(comp, timeStamp, diagnosticLogRecord.timeStamp))
                    {
                        if (eventId == diagnosticLogRecord.eventId)
                        {
                            DiagnosticLogLevel diagnosticLogLevel = logLevel;
                            DiagnosticLogLevel obj2 = diagnosticLogRecord.logLevel;
                            if (diagnosticLogLevel.Equals(obj2, comp))
                            {
                                // string.Equals is ordinal and case-sensitive, so "Error" and
                                // "error" make two records unequal.
                                return string.Equals(message, diagnosticLogRecord.message);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return !(obj != null);
        }

        public bool Equals(DiagnosticLogRecord obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // DateTime equality compares ticks only, so two timestamps with the same ticks
                    // but a different Kind count as equal.
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime>(timeStamp, obj.timeStamp))
                    {
                        if (eventId == obj.eventId)
                        {
                            if (logLevel.Equals(obj.logLevel))
                            {
                                return string.Equals(message, obj.message);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return !(obj != null);
        }

        public sealed override bool Equals(object obj)
        {
            // Anything that is not a DiagnosticLogRecord, null included, is unequal. Otherwise the
            // typed Equals decides.
            DiagnosticLogRecord diagnosticLogRecord = obj as DiagnosticLogRecord;
            if (diagnosticLogRecord != null)
            {
                return Equals(diagnosticLogRecord);
            }
            return false;
        }
    }
}
