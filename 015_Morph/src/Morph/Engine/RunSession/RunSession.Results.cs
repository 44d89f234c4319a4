/*
 * Defines three immutable value types that report how a run session went: RunSessionProgress<T>
 * pairs a session with a progress value, RunSessionResult bundles a warning count, a warnings
 * array and a final state, and RunSessionState is a tagged union of eight cases. The types follow
 * F# record and union conventions, so equality and hashing are structural and go through the F#
 * LanguagePrimitives.HashCompare helpers rather than reference identity. RunSessionResult's hash
 * and equality call into RunSessionState's, and RunSessionState in turn delegates to the Success
 * payload or the Failure errors array. Every ToString and debugger display formats through an F#
 * printf format string fetched by key from StringLookup.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation;
using LanguagePrimitives = Microsoft.FSharp.Core.LanguagePrimitives;
using System.Runtime.CompilerServices;

namespace Morph.Engine.RunSession
{
    /// <summary>
    /// A progress value reported by a run session.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RunSessionProgress<T> : IEquatable<RunSessionProgress<T>>, IStructuralEquatable
    {
        /// <summary>
        /// Reference to the session that produced this progress report; it is part of equality and
        /// hashing, so two reports with equal values from different sessions are not equal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Morph.Engine.RunSession.RunSession session;

        /// <summary>
        /// The reported value; generic, so equality and hashing use the F# generic helpers, which
        /// compare by structure rather than by reference.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal T progressValue;

        /// <summary>
        /// Stores both arguments as given, with no validation; instances are never changed after
        /// construction because the fields have no setters.
        /// </summary>
        public RunSessionProgress(global::Morph.Engine.RunSession.RunSession runSession, T progressValue)
        {
            session = runSession;
            this.progressValue = progressValue;
        }

        /// <summary>
        /// Field indices 0 and 1 record the declared field order, which F# reflection and printing
        /// rely on; keep them in step if fields are added.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public global::Morph.Engine.RunSession.RunSession RunSession
        {
            [DebuggerNonUserCode]
            get { return session; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public T ProgressValue
        {
            [DebuggerNonUserCode]
            get { return progressValue; }
        }

        /// <summary>
        /// Formats this record with the format string that StringLookup returns for this key;
        /// RunSessionResult.ToString and RunSessionState.ToString use the same key.
        /// </summary>
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunSessionProgress<T>, string>>(
                new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<RunSessionProgress<T>, string>, Unit, string, string, RunSessionProgress<T>>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Structural hash driven by the given comparer, so callers using IStructuralEquatable can
        /// plug in their own element hashing.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            // Each step computes -1640531527 + (fieldHash + (hash << 6) + (hash >> 2)). With hash
            // starting at 0, the first step yields -1640531527 + h(progressValue), and that result
            // is then shifted and mixed into the session step, so swapping the two lines changes
            // every hash.
            var hash = 0;
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, progressValue) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, session) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override sealed int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Compares session first and progressValue second, both through the supplied comparer;
        /// stops at the first mismatch.
        /// </summary>
        public bool Equals(RunSessionProgress<T> obj, IEqualityComparer comp)
        {
            return this == null ? obj == null : (obj != null && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, session, obj.session) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, progressValue, obj.progressValue)));
        }

        /// <summary>
        /// Rejects any object that is not a RunSessionProgress&lt;T&gt; of the same T before
        /// casting, so a report with another type argument compares unequal rather than throwing.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is RunSessionProgress<T> && Equals((RunSessionProgress<T>)obj, comp);
        }

        /// <summary>
        /// Plain IEquatable equality uses the F# ER equality helper instead of a comparer; it
        /// checks the same fields in the same order as the comparer overload.
        /// </summary>
        public bool Equals(RunSessionProgress<T> obj)
        {
            return this == null ? obj == null : (obj != null && (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(session, obj.session) && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(progressValue, obj.progressValue)));
        }

        public override sealed bool Equals(object obj)
        {
            return obj is RunSessionProgress<T> && Equals((RunSessionProgress<T>)obj);
        }
    }

    /// <summary>
    /// Summary of a finished run session: its warnings and final state.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RunSessionResult : IEquatable<RunSessionResult>, IStructuralEquatable
    {
        /// <summary>
        /// Stored independently of the warnings array; nothing here ties this count to that array's
        /// length.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int totalWarningCount;

        /// <summary>
        /// Compared and hashed element by element by the F# generic helpers, not by array
        /// reference.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Morph.CSContracts.Errors.Warning[] warnings;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Morph.Engine.RunSession.RunSessionState state;

        /// <summary>
        /// Keeps the array reference it is given without copying it, so later changes to that array
        /// by the caller show through Warnings and affect equality and hashing.
        /// </summary>
        public RunSessionResult(int totalWarningCount, global::Morph.CSContracts.Errors.Warning[] warnings, global::Morph.Engine.RunSession.RunSessionState state)
        {
            this.totalWarningCount = totalWarningCount;
            this.warnings = warnings;
            this.state = state;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int TotalWarningCount
        {
            [DebuggerNonUserCode]
            get { return totalWarningCount; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public global::Morph.CSContracts.Errors.Warning[] Warnings
        {
            [DebuggerNonUserCode]
            get { return warnings; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public global::Morph.Engine.RunSession.RunSessionState State
        {
            [DebuggerNonUserCode]
            get { return state; }
        }

        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunSessionResult, string>>(
                new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<RunSessionResult, string>, Unit, string, string, RunSessionResult>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            // Mixes the fields in the order state, warnings, totalWarningCount using the same
            // shift-and-add step as RunSessionProgress; the state hash comes from
            // RunSessionState.GetHashCode with the same comparer.
            var hash = 0;
            hash = -1640531527 + (state.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, warnings) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (totalWarningCount + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override sealed int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks the integer count first because it is cheapest, then the warnings array, then
        /// state through RunSessionState's comparer-aware Equals.
        /// </summary>
        public bool Equals(RunSessionResult obj, IEqualityComparer comp)
        {
            return this == null ? obj == null : (obj != null &&
                (totalWarningCount == obj.totalWarningCount && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, warnings, obj.warnings) && state.Equals(obj.state, comp))));
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is RunSessionResult && Equals((RunSessionResult)obj, comp);
        }

        /// <summary>
        /// Same field order as the comparer overload, but the array uses ER equality and state uses
        /// its IEquatable Equals.
        /// </summary>
        public bool Equals(RunSessionResult obj)
        {
            return this == null ? obj == null : (obj != null &&
                (totalWarningCount == obj.totalWarningCount && (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(warnings, obj.warnings) && state.Equals(obj.state))));
        }

        public override sealed bool Equals(object obj)
        {
            return obj is RunSessionResult && Equals((RunSessionResult)obj);
        }
    }

    /// <summary>
    /// The state of a session (or a script for that matter).
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class RunSessionState : IEquatable<RunSessionState>, IStructuralEquatable
    {
        /// <summary>
        /// Union case with tag 6, carrying a RunSessionSuccessResult; its constructor is internal,
        /// so callers create it through NewSuccess.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(RunSessionState.SuccessDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Success : RunSessionState
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly global::Morph.Engine.RunSession.RunSessionSuccessResult successResult;

            /// <summary>
            /// Passing 6 to the base sets caseTag, which is what IsSuccess and the Equals and hash
            /// switches read; the casts to Success in those switches depend on this tag.
            /// </summary>
            [DebuggerNonUserCode]
            internal Success(global::Morph.Engine.RunSession.RunSessionSuccessResult item) : base(6)
            {
                successResult = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
            [DebuggerNonUserCode]
            public global::Morph.Engine.RunSession.RunSessionSuccessResult Item
            {
                [DebuggerNonUserCode]
                get { return successResult; }
            }
        }

        /// <summary>
        /// Union case with tag 7, carrying the array of errors that made the session fail.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(RunSessionState.FailureDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Failure : RunSessionState
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly global::Morph.CSContracts.Errors.Error[] errors;

            /// <summary>
            /// Passing 7 sets caseTag, which is what IsFailure and the casts to Failure in Equals
            /// and GetHashCode rely on.
            /// </summary>
            [DebuggerNonUserCode]
            internal Failure(global::Morph.CSContracts.Errors.Error[] item) : base(7)
            {
                errors = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
            [DebuggerNonUserCode]
            public global::Morph.CSContracts.Errors.Error[] Item
            {
                [DebuggerNonUserCode]
                get { return errors; }
            }
        }

        /// <summary>
        /// Debugger proxy named by DebuggerTypeProxy on Success, so a debugger shows the wrapped
        /// case through this view rather than the raw fields.
        /// </summary>
        [SpecialName]
        internal sealed class SuccessDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal RunSessionState.Success success;

            [DebuggerNonUserCode]
            public SuccessDebugView(RunSessionState.Success v)
            {
                success = v;
            }
        }

        [SpecialName]
        internal sealed class FailureDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal RunSessionState.Failure failure;

            [DebuggerNonUserCode]
            public FailureDebugView(RunSessionState.Failure v)
            {
                failure = v;
            }
        }

        /// <summary>
        /// Case number from 0 to 7; every Is* property, Tag and the equality switches read only
        /// this field to tell cases apart.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int caseTag;

        /// <summary>
        /// The six field-less cases are shared static instances, so NeverStarted and the others
        /// return the same object on every access.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Morph.Engine.RunSession.RunSessionState neverStarted = new RunSessionState(0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Morph.Engine.RunSession.RunSessionState running = new RunSessionState(1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Morph.Engine.RunSession.RunSessionState cancelling = new RunSessionState(2);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Morph.Engine.RunSession.RunSessionState forceFailing = new RunSessionState(3);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Morph.Engine.RunSession.RunSessionState aborted = new RunSessionState(4);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Morph.Engine.RunSession.RunSessionState canceled = new RunSessionState(5);

        /// <summary>
        /// Internal so that outside code cannot create a state with an arbitrary tag; inside the
        /// assembly the only callers shown are the static cases and the two subclasses.
        /// </summary>
        [DebuggerNonUserCode]
        internal RunSessionState(int v)
        {
            caseTag = v;
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static RunSessionState NeverStarted
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode]
            get { return neverStarted; }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static RunSessionState Running
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode]
            get { return running; }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static RunSessionState Cancelling
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            [DebuggerNonUserCode]
            get { return cancelling; }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static RunSessionState ForceFailing
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            [DebuggerNonUserCode]
            get { return forceFailing; }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static RunSessionState Aborted
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            [DebuggerNonUserCode]
            get { return aborted; }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static RunSessionState Canceled
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            [DebuggerNonUserCode]
            get { return canceled; }
        }

        /// <summary>
        /// Each call allocates a new Success; two such values are still equal when their payloads
        /// are equal, because Equals compares by tag and payload.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        [DebuggerNonUserCode]
        public static RunSessionState NewSuccess(global::Morph.Engine.RunSession.RunSessionSuccessResult item)
        {
            return new RunSessionState.Success(item);
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
        [DebuggerNonUserCode]
        public static RunSessionState NewFailure(global::Morph.CSContracts.Errors.Error[] item)
        {
            return new RunSessionState.Failure(item);
        }

        /// <summary>
        /// Each Is* property tests Tag against its fixed case number, 0 for NeverStarted through 7
        /// for Failure.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsNeverStarted => this.Tag == 0;

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsRunning => this.Tag == 1;

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsCancelling => this.Tag == 2;

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsForceFailing => this.Tag == 3;

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsAborted => this.Tag == 4;

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsCanceled => this.Tag == 5;

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsSuccess => this.Tag == 6;

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsFailure => this.Tag == 7;

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag => this.caseTag;

        /// <summary>
        /// Target of the DebuggerDisplay attributes on this class and both subclasses; it uses a
        /// different StringLookup key from ToString.
        /// </summary>
        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunSessionState, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<RunSessionState, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528))).Invoke(this);
        }

        public override string ToString()
        {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunSessionState, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<RunSessionState, string>, Unit, string, string, RunSessionState>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Field-less cases hash to their tag alone, so NeverStarted hashes to 0 and Canceled to 5;
        /// only Success and Failure mix in their payload.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            var tag = this.Tag;
            switch (tag)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    break;
                case 6:
                    // For Success the tag term is (6 << 6) + (6 >> 2) = 384 + 1 = 385, so the
                    // result is -1640531527 + payloadHash + 385.
                    return -1640531527 + (((global::Morph.Engine.RunSession.RunSessionState.Success)this).successResult.GetHashCode(comp) + ((6 << 6) + (6 >> 2)));
                case 7:
                    // For Failure the tag term is (7 << 6) + (7 >> 2) = 448 + 1 = 449, added to
                    // the element-wise hash of the errors array.
                    return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ((global::Morph.Engine.RunSession.RunSessionState.Failure)this).errors) + ((7 << 6) + (7 >> 2)));
                default:
                    break;
            }

            return caseTag;
        }

        public override sealed int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Comparer-aware equality: a tag mismatch returns false before any cast, so a Success is
        /// never cast as a Failure or the other way round.
        /// </summary>
        public bool Equals(RunSessionState obj, IEqualityComparer comp)
        {
            if (this == null)
            {
                return obj == null;
            }

            if (obj == null)
            {
                return false;
            }

            var objTag = obj.caseTag;
            var tag = this.caseTag;

            if (tag != objTag)
            {
                return false;
            }

            // Equal tags on field-less cases mean equal values, since those cases carry no data
            // beyond the tag.
            switch (this.Tag)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    return true;
                case 6:
                    // Delegates to the success result's own comparer-aware Equals, so the same
                    // comparer reaches every nested field.
                    return ((global::Morph.Engine.RunSession.RunSessionState.Success)this).successResult.Equals(((global::Morph.Engine.RunSession.RunSessionState.Success)obj).successResult, comp);
                case 7:
                    // Compares the two error arrays element by element through the comparer; two
                    // Failures with equal errors are equal even if the arrays are different
                    // objects.
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ((global::Morph.Engine.RunSession.RunSessionState.Failure)this).errors, ((global::Morph.Engine.RunSession.RunSessionState.Failure)obj).errors);
                default:
                    // Only reached for a tag outside 0 to 7, which the constructors shown never
                    // produce.
                    return true;
            }
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is RunSessionState && Equals((RunSessionState)obj, comp);
        }

        /// <summary>
        /// Same tag-first structure as the comparer overload, but payloads use their IEquatable
        /// Equals and the F# ER equality helper.
        /// </summary>
        public bool Equals(RunSessionState obj)
        {
            if (this == null)
            {
                return obj == null;
            }

            if (obj == null)
            {
                return false;
            }

            var objTag = obj.caseTag;
            var tag = this.caseTag;

            if (tag != objTag)
            {
                return false;
            }

            switch (this.Tag)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    return true;
                case 6:
                    return ((global::Morph.Engine.RunSession.RunSessionState.Success)this).successResult.Equals(((global::Morph.Engine.RunSession.RunSessionState.Success)obj).successResult);
                case 7:
                    // Two empty error arrays are equal here, so all Failures with no errors
                    // compare equal to each other.
                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((global::Morph.Engine.RunSession.RunSessionState.Failure)this).errors, ((global::Morph.Engine.RunSession.RunSessionState.Failure)obj).errors);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Applies a type test before casting, so comparing against a RunSessionResult or any other
        /// type returns false instead of throwing.
        /// </summary>
        public override sealed bool Equals(object obj)
        {
            return obj is RunSessionState && Equals((RunSessionState)obj);
        }
    }
}
