/*
 * Describes how a message search is bounded, as one of three cases: a count of recent messages, a
 * number of recent hours, or a cutoff date and time. Each case is a nested subclass holding one
 * readonly value. The New* factories create the cases, and the Is* properties and the integer Tag
 * identify them. Equality, hashing and ordering all first work out the same case number (0, 1 or
 * 2) and compare stored values only when both sides share a case, so two LastHours(24) values are
 * equal and hash alike. Text for ToString and the debugger comes from F# printf formatting with
 * format strings fetched from StringLookup.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Email
{
    /// <summary>
    /// Abstract root of the three cases; it implements both the generic and the structural equality
    /// and comparison interfaces so it can be used as a key, sorted, or compared through an
    /// IComparer or IEqualityComparer.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class MessagesSearchMode : IEquatable<MessagesSearchMode>, IStructuralEquatable, IComparable<MessagesSearchMode>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The constructor is internal, so code outside this assembly cannot add cases and must
        /// build values through the New* factories.
        /// </summary>
        [DebuggerNonUserCode]
        internal MessagesSearchMode()
        {
        }

        /// <summary>
        /// Builds the count-based case; the int is stored as is, with no range check, so zero or
        /// negative counts are accepted here.
        /// </summary>
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static MessagesSearchMode NewLastMessages(int item)
        {
            return new LastMessages(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public bool IsLastMessages
        {
            [DebuggerNonUserCode]
            get
            {
                return this is LastMessages;
            }
        }

        /// <summary>
        /// Builds the hour-window case; like NewLastMessages it stores the int unchecked.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        public static MessagesSearchMode NewLastHours(int item)
        {
            return new LastHours(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public bool IsLastHours
        {
            [DebuggerNonUserCode]
            get
            {
                return this is LastHours;
            }
        }

        /// <summary>
        /// Builds the cutoff case; the DateTime is stored unchanged, including its Kind.
        /// </summary>
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static MessagesSearchMode NewAfterDateTime(DateTime item)
        {
            return new AfterDateTime(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public bool IsAfterDateTime
        {
            [DebuggerNonUserCode]
            get
            {
                return this is AfterDateTime;
            }
        }

        /// <summary>
        /// Case number used consistently by CompareTo, Equals and GetHashCode: 0 for LastMessages,
        /// 1 for LastHours, 2 for AfterDateTime.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                if (this is AfterDateTime)
                {
                    return 2;
                }
                if (this is LastHours)
                {
                    return 1;
                }
                // Anything that is neither AfterDateTime nor LastHours reports 0, the LastMessages
                // number.
                return 0;
            }
        }

        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // The format string comes from StringLookup and is applied to this value; the text it
            // yields depends entirely on that looked-up format.
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MessagesSearchMode, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528))).Invoke(this);
        }

        public override string ToString()
        {
            // Uses a different looked-up format from __DebugDisplay, so debugger text and ToString
            // text need not match.
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MessagesSearchMode, string>, Unit, string, string, MessagesSearchMode>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Orders cases first by case number, so every LastMessages sorts before every LastHours,
        /// which sorts before every AfterDateTime; within one case the stored values decide. A null
        /// argument sorts before any instance.
        /// </summary>
        public int CompareTo(MessagesSearchMode obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    MessagesSearchMode thisDU = this;
                    int num;
                    if (thisDU is AfterDateTime)
                    {
                        num = 2;
                    }
                    else if (thisDU is LastHours)
                    {
                        num = 1;
                    }
                    else
                    {
                        num = 0;
                    }
                    int tag = num;
                    MessagesSearchMode thisDU2 = obj;
                    int num2;
                    if (thisDU2 is AfterDateTime)
                    {
                        num2 = 2;
                    }
                    else if (thisDU2 is LastHours)
                    {
                        num2 = 1;
                    }
                    else
                    {
                        num2 = 0;
                    }
                    int tag2 = num2;
                    // Only when both sides are the same case are their payloads compared, which
                    // makes the downcasts of obj below valid.
                    if (tag == tag2)
                    {
                        MessagesSearchMode thisDU3 = this;
                        if (!(thisDU3 is LastMessages))
                        {
                            if (thisDU3 is LastHours)
                            {
                                LastHours hoursThis = (LastHours)this;
                                LastHours hoursOther = (LastHours)obj;
                                int hx = hoursThis.Hours;
                                int hy = hoursOther.Hours;
                                // Yields -1, 0 or 1 from two comparisons instead of subtracting,
                                // so extreme values cannot overflow; for example Hours 3 against 7
                                // gives 0 - 1 = -1.
                                return ((hx > hy) ? 1 : 0) - ((hx < hy) ? 1 : 0);
                            }
                            if (thisDU3 is AfterDateTime)
                            {
                                AfterDateTime thisDU5 = (AfterDateTime)this;
                                AfterDateTime thisDU6 = (AfterDateTime)obj;
                                // DateTime.Compare looks only at ticks, so two cutoffs with the
                                // same ticks but different Kind compare as equal.
                                return DateTime.Compare(thisDU5.Cutoff, thisDU6.Cutoff);
                            }
                        }
                        // LastMessages is the path left after the other two cases are ruled out,
                        // so a LastMessages pair reaches this point directly.
                        LastMessages thisDU7 = (LastMessages)this;
                        LastMessages thisDU8 = (LastMessages)obj;
                        int x = thisDU7.Limit;
                        int y = thisDU8.Limit;
                        return ((x > y) ? 1 : 0) - ((x < y) ? 1 : 0);
                    }
                    // Different cases: the difference of case numbers decides, for example
                    // LastHours (1) against AfterDateTime (2) gives -1.
                    return tag - tag2;
                }
                // A non-null instance is greater than null.
                return 1;
            }
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// The cast throws InvalidCastException when obj is a non-null value of another type; a
        /// null obj becomes a null MessagesSearchMode and compares as greater than it.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((MessagesSearchMode)obj);
        }

        /// <summary>
        /// Same ordering as CompareTo(MessagesSearchMode); the comparer argument is not used by any
        /// case, and a non-MessagesSearchMode obj fails at the cast.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            MessagesSearchMode other = (MessagesSearchMode)obj;
            if (this != null)
            {
                if (other != null)
                {
                    MessagesSearchMode messagesSearchMode = this;
                    int num;
                    if (messagesSearchMode is AfterDateTime)
                    {
                        num = 2;
                    }
                    else if (messagesSearchMode is LastHours)
                    {
                        num = 1;
                    }
                    else
                    {
                        num = 0;
                    }
                    int tag = num;
                    MessagesSearchMode messagesSearchMode2 = other;
                    int num2;
                    if (messagesSearchMode2 is AfterDateTime)
                    {
                        num2 = 2;
                    }
                    else if (messagesSearchMode2 is LastHours)
                    {
                        num2 = 1;
                    }
                    else
                    {
                        num2 = 0;
                    }
                    int tag2 = num2;
                    if (tag == tag2)
                    {
                        MessagesSearchMode messagesSearchMode3 = this;
                        if (!(messagesSearchMode3 is LastMessages))
                        {
                            if (messagesSearchMode3 is LastHours)
                            {
                                LastHours lastHours = (LastHours)this;
                                LastHours lastHours2 = (LastHours)other;
                                int hx = lastHours.Hours;
                                int hy = lastHours2.Hours;
                                return ((hx > hy) ? 1 : 0) - ((hx < hy) ? 1 : 0);
                            }
                            if (messagesSearchMode3 is AfterDateTime)
                            {
                                AfterDateTime afterDateTime = (AfterDateTime)this;
                                AfterDateTime afterDateTime2 = (AfterDateTime)other;
                                return DateTime.Compare(afterDateTime.Cutoff, afterDateTime2.Cutoff);
                            }
                        }
                        LastMessages lastMessages = (LastMessages)this;
                        LastMessages lastMessages2 = (LastMessages)other;
                        int x = lastMessages.Limit;
                        int y = lastMessages2.Limit;
                        return ((x > y) ? 1 : 0) - ((x < y) ? 1 : 0);
                    }
                    return tag - tag2;
                }
                return 1;
            }
            if (other != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Mixes the case number into the payload so equal payloads in different cases usually hash
        /// apart; each case starts from its case number, shifts it, adds the payload and a fixed
        /// constant.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                MessagesSearchMode thisDU = this;
                if (!(thisDU is LastMessages))
                {
                    if (thisDU is LastHours)
                    {
                        LastHours hoursDU = (LastHours)this;
                        num = 1;
                        // Worked example: Hours 5 gives num 1, (1 << 6) + (1 >> 2) = 64, 5 + 64 =
                        // 69, and the result is -1640531527 + 69 = -1640531458. The additions wrap
                        // on overflow rather than throw.
                        num = -1640531527 + (hoursDU.Hours + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    if (thisDU is AfterDateTime)
                    {
                        AfterDateTime thisDU2 = (AfterDateTime)this;
                        num = 2;
                        // Only this case hashes its payload through the supplied comparer; the int
                        // payloads of the other two cases are added directly.
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, thisDU2.Cutoff) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                }
                LastMessages thisDU3 = (LastMessages)this;
                num = 0;
                // With case number 0 the shift terms vanish, so Limit 10 hashes to -1640531527 +
                // 10 = -1640531517.
                num = -1640531527 + (thisDU3.Limit + ((num << 6) + (num >> 2)));
                return num;
            }
            return 0;
        }

        /// <summary>
        /// Sealed so every case hashes through the same structural path, which keeps it in step
        /// with Equals for use in dictionaries and sets.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Structural equality: true only when both values are the same case and hold equal
        /// payloads; the comparer argument does not change the result for any case.
        /// </summary>
        public bool Equals(MessagesSearchMode obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    MessagesSearchMode messagesSearchMode = this;
                    int num;
                    if (messagesSearchMode is AfterDateTime)
                    {
                        num = 2;
                    }
                    else if (messagesSearchMode is LastHours)
                    {
                        num = 1;
                    }
                    else
                    {
                        num = 0;
                    }
                    MessagesSearchMode messagesSearchMode2 = obj;
                    int num2;
                    if (messagesSearchMode2 is AfterDateTime)
                    {
                        num2 = 2;
                    }
                    else if (messagesSearchMode2 is LastHours)
                    {
                        num2 = 1;
                    }
                    else
                    {
                        num2 = 0;
                    }
                    int num3 = num2;
                    // Different case numbers mean not equal, even when the stored numbers match,
                    // so LastMessages(24) never equals LastHours(24).
                    if (num == num3)
                    {
                        MessagesSearchMode messagesSearchMode3 = this;
                        if (!(messagesSearchMode3 is LastMessages))
                        {
                            if (messagesSearchMode3 is LastHours)
                            {
                                LastHours lastHours = (LastHours)this;
                                LastHours lastHours2 = (LastHours)obj;
                                return lastHours.Hours == lastHours2.Hours;
                            }
                            if (messagesSearchMode3 is AfterDateTime)
                            {
                                AfterDateTime afterDateTime = (AfterDateTime)this;
                                AfterDateTime afterDateTime2 = (AfterDateTime)obj;
                                // Uses DateTime equality, which compares ticks and ignores Kind,
                                // consistent with the ordering in CompareTo.
                                return DateTime.Equals(afterDateTime.Cutoff, afterDateTime2.Cutoff);
                            }
                        }
                        LastMessages lastMessages = (LastMessages)this;
                        LastMessages lastMessages2 = (LastMessages)obj;
                        return lastMessages.Limit == lastMessages2.Limit;
                    }
                    return false;
                }
                return false;
            }
            return obj == null;
        }

        /// <summary>
        /// A non-MessagesSearchMode or null obj is simply unequal here, unlike CompareTo(object,
        /// IComparer), which throws on a foreign type.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            MessagesSearchMode thisDU = this;
            MessagesSearchMode messagesSearchMode = obj as MessagesSearchMode;
            if (messagesSearchMode != null)
            {
                return thisDU.Equals(messagesSearchMode, comp);
            }
            return false;
        }

        /// <summary>
        /// Same case-then-payload rule as Equals(MessagesSearchMode, IEqualityComparer), used by
        /// IEquatable callers and by the object override below.
        /// </summary>
        public bool Equals(MessagesSearchMode obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    MessagesSearchMode thisDU = this;
                    int num;
                    if (thisDU is AfterDateTime)
                    {
                        num = 2;
                    }
                    else if (thisDU is LastHours)
                    {
                        num = 1;
                    }
                    else
                    {
                        num = 0;
                    }
                    MessagesSearchMode thisDU2 = obj;
                    int num2;
                    if (thisDU2 is AfterDateTime)
                    {
                        num2 = 2;
                    }
                    else if (thisDU2 is LastHours)
                    {
                        num2 = 1;
                    }
                    else
                    {
                        num2 = 0;
                    }
                    int num3 = num2;
                    if (num == num3)
                    {
                        MessagesSearchMode thisDU3 = this;
                        if (!(thisDU3 is LastMessages))
                        {
                            if (thisDU3 is LastHours)
                            {
                                LastHours hoursThis = (LastHours)this;
                                LastHours hoursOther = (LastHours)obj;
                                return hoursThis.Hours == hoursOther.Hours;
                            }
                            if (thisDU3 is AfterDateTime)
                            {
                                AfterDateTime thisDU5 = (AfterDateTime)this;
                                AfterDateTime thisDU6 = (AfterDateTime)obj;
                                return DateTime.Equals(thisDU5.Cutoff, thisDU6.Cutoff);
                            }
                        }
                        LastMessages thisDU7 = (LastMessages)this;
                        LastMessages thisDU8 = (LastMessages)obj;
                        return thisDU7.Limit == thisDU8.Limit;
                    }
                    return false;
                }
                return false;
            }
            return obj == null;
        }

        /// <summary>
        /// Sealed together with GetHashCode so equal values always produce equal hashes; obj of
        /// another type or null gives false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            MessagesSearchMode messagesSearchMode = obj as MessagesSearchMode;
            if (messagesSearchMode != null)
            {
                return this.Equals(messagesSearchMode);
            }
            return false;
        }

        /// <summary>
        /// Debugger proxy for LastHours, named by its DebuggerTypeProxy attribute; it wraps the
        /// case value it is given.
        /// </summary>
        [SpecialName]
        internal sealed class LastHoursDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal LastHours Hours;

            [DebuggerNonUserCode]
            public LastHoursDebugView(LastHours v)
            {
                this.Hours = v;
            }
        }

        /// <summary>
        /// Debugger proxy for AfterDateTime, wrapping the case value it is given.
        /// </summary>
        [SpecialName]
        internal sealed class AfterDateTimeDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AfterDateTime Cutoff;

            [DebuggerNonUserCode]
            public AfterDateTimeDebugView(AfterDateTime v)
            {
                this.Cutoff = v;
            }
        }

        /// <summary>
        /// Debugger proxy for LastMessages, wrapping the case value it is given.
        /// </summary>
        [SpecialName]
        internal sealed class LastMessagesDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal LastMessages Messages;

            [DebuggerNonUserCode]
            public LastMessagesDebugView(LastMessages v)
            {
                this.Messages = v;
            }
        }

        /// <summary>
        /// Cutoff case (Tag 2); the payload is fixed at construction and read through Item.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(AfterDateTimeDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class AfterDateTime : MessagesSearchMode
        {
            /// <summary>
            /// Readonly, so an instance's equality, ordering and hash never change after creation.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly DateTime Cutoff;

            [DebuggerNonUserCode]
            internal AfterDateTime(DateTime v)
            {
                this.Cutoff = v;
            }

            /// <summary>
            /// Public read access to the cutoff; the internal field holds the same value.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            [DebuggerNonUserCode]
            public DateTime Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Cutoff;
                }
            }
        }

        /// <summary>
        /// Count case (Tag 0); it is also the fallback branch in the comparison and equality code.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(LastMessagesDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class LastMessages : MessagesSearchMode
        {
            /// <summary>
            /// Readonly count compared and hashed as a plain int, so an equal Limit means equal
            /// values.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int Limit;

            [DebuggerNonUserCode]
            internal LastMessages(int v)
            {
                this.Limit = v;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode]
            public int Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Limit;
                }
            }
        }

        /// <summary>
        /// Hour-window case (Tag 1), holding one int read through Item.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(LastHoursDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class LastHours : MessagesSearchMode
        {
            /// <summary>
            /// Readonly, unchecked hour count; its ordering uses the -1/0/1 comparison shown in
            /// CompareTo.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int Hours;

            [DebuggerNonUserCode]
            internal LastHours(int v)
            {
                this.Hours = v;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public int Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Hours;
                }
            }
        }
    }
}
