/*
 * Defines two serializable data carriers for run sessions. LogEventArgs is an EventArgs that
 * exposes a log message. ProgressProviders is a mutable record of five optional IProgress sinks:
 * status updates, action started, completed and failed, and breakpoint reached. Each sink lives in
 * a public field that a settable property mirrors. Equality and hashing compare all five sinks, so
 * reassigning a sink changes the record's hash, and a record should not be mutated while it is
 * used as a dictionary key.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Quotations;
using System;
using System.Collections.Generic;
using Morph.CSContracts;

namespace Morph.Engine.RunSession
{
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class LogEventArgs : global::System.EventArgs
    {
        /// <summary>
        /// No constructor or setter in the class assigns this field, so it can only be set from
        /// inside the assembly. Message returns null until then.
        /// </summary>
        internal string messageText;
        public string Message
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return messageText; }
        }       
    }
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    [global::System.Serializable]
    public sealed class ProgressProviders : global::System.IEquatable<ProgressProviders>, global::System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// This public field and the OnStatusUpdated property share one storage slot. Writing
        /// either one changes what the other returns and what Equals and GetHashCode see, and the
        /// same holds for the four fields below.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpOption<IProgress<RunSessionProgress<RunProjectStatusEventArgs>>> StatusUpdatedProgress;
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpOption<IProgress<RunSessionProgress<RunActionCompletedEventArgs>>> ActionCompletedProgress;
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>> ActionFailedProgress;
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>> ActionStartedProgress;
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpOption<IProgress<RunSessionProgress<BreakpointEventArgs>>> BreakpointProgress;
        /// <summary>
        /// The arguments map one-to-one, in the same order, onto the five fields. Passing null for
        /// any of them stores None, because F# represents an empty FSharpOption as null.
        /// </summary>
        public ProgressProviders(FSharpOption<IProgress<RunSessionProgress<RunProjectStatusEventArgs>>> onStatusUpdated, FSharpOption<IProgress<RunSessionProgress<RunActionCompletedEventArgs>>> onActionCompleted, FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>> onActionFailed, FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>> onActionStarted, FSharpOption<IProgress<RunSessionProgress<BreakpointEventArgs>>> onBreakpointReached)
        {
            StatusUpdatedProgress = onStatusUpdated;
            ActionCompletedProgress = onActionCompleted;
            ActionFailedProgress = onActionFailed;
            ActionStartedProgress = onActionStarted;
            BreakpointProgress = onBreakpointReached;
        }
        /// <summary>
        /// The Field indexes 0 to 4 on the properties give each sink's position in the record. They
        /// match the constructor's parameter order and the order in which Equals checks the fields.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public FSharpOption<IProgress<RunSessionProgress<RunProjectStatusEventArgs>>> OnStatusUpdated
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return StatusUpdatedProgress; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { StatusUpdatedProgress = value; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public FSharpOption<IProgress<RunSessionProgress<RunActionCompletedEventArgs>>> OnActionCompleted
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return ActionCompletedProgress; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { ActionCompletedProgress = value; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>> OnActionFailed
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return ActionFailedProgress; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { ActionFailedProgress = value; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>> OnActionStarted
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return ActionStartedProgress; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { ActionStartedProgress = value; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
        public FSharpOption<IProgress<RunSessionProgress<BreakpointEventArgs>>> OnBreakpointReached
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return BreakpointProgress; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { BreakpointProgress = value; }
        }
        public override string ToString()
        {
            // Uses the same printf-based formatting as RunEnv.ToString, with the same lookup key,
            // applied to this record.
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<ProgressProviders, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<ProgressProviders, string>, global::Microsoft.FSharp.Core.Unit, string, string, ProgressProviders>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            if (this == null) { return 0; }
            else
            {
                int acc = 0;
                // Folds the five option hashes into acc in reverse declaration order, breakpoint
                // first and status last. Each step adds the constant, the field's hash, and acc
                // shifted left by 6 plus acc shifted right by 2. After this first step acc is just
                // the constant plus the breakpoint hash, because shifting 0 adds nothing. Since
                // every later step mixes in the previous acc, the same sinks placed in different
                // fields usually hash differently.
                acc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<IProgress<RunSessionProgress<BreakpointEventArgs>>>>(comp, BreakpointProgress) + ((acc <<
                  6) + (acc >> 2)));
                acc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>>(comp, ActionStartedProgress) + ((acc <<
                  6) + (acc >> 2)));
                acc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>>(comp, ActionFailedProgress) + ((acc <<
                  6) + (acc >> 2)));
                acc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<IProgress<RunSessionProgress<RunActionCompletedEventArgs>>>>(comp, ActionCompletedProgress) + ((acc <<
                  6) + (acc >> 2)));
                acc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<IProgress<RunSessionProgress<RunProjectStatusEventArgs>>>>(comp, StatusUpdatedProgress) + ((acc <<
                  6) + (acc >> 2)));
                // The result depends on all five fields, so it agrees with the comparer-based
                // Equals when both use the same comparer.
                return acc;
            }
        }
        public sealed override int GetHashCode()
        {
            // The parameterless hash uses the F# generic equality comparer.
            return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(ProgressProviders obj, global::System.Collections.IEqualityComparer comp)
        {
            // Checks the fields in declaration order (status, completed, failed, started,
            // breakpoint) with the supplied comparer and stops at the first mismatch. A null
            // argument gives false.
            if (this == null) { return obj == null; }
            else if (obj != null) { if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<IProgress<RunSessionProgress<RunProjectStatusEventArgs>>>>(comp, StatusUpdatedProgress, obj.StatusUpdatedProgress)) { if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<IProgress<RunSessionProgress<RunActionCompletedEventArgs>>>>(comp, ActionCompletedProgress, obj.ActionCompletedProgress)) { if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>>(comp, ActionFailedProgress, obj.ActionFailedProgress)) { if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>>(comp, ActionStartedProgress, obj.ActionStartedProgress)) { return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<IProgress<RunSessionProgress<BreakpointEventArgs>>>>(comp, BreakpointProgress, obj.BreakpointProgress); } else { return false; } } else { return false; } } else { return false; } } else { return false; } }
            else { return false; }
        }
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            // Any argument that is not a ProgressProviders, including null, is unequal.
            var tmp = (obj as ProgressProviders);
            if (tmp != null) { return Equals(tmp, comp); }
            else { return false; }
        }
        public static ProgressProviders CreateDefault()
        {
            // Every sink starts as None. Because the record is mutable, callers can fill in the
            // sinks they need afterwards through the properties or fields.
            return new ProgressProviders(null, null, null, null, null);
        }
        public bool Equals(ProgressProviders obj)
        {
            if (this == null) { return obj == null; }
            else if (obj != null)
            {
                // Uses the same field order and early exit as the comparer overload, but with F#
                // generic equality and no caller comparer. Two None sinks are equal, a None and a
                // Some are unequal, and two Some sinks compare through equality on their IProgress
                // objects.
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<IProgress<RunSessionProgress<RunProjectStatusEventArgs>>>>(StatusUpdatedProgress, obj.StatusUpdatedProgress))
                {
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<IProgress<RunSessionProgress<RunActionCompletedEventArgs>>>>(ActionCompletedProgress, obj.ActionCompletedProgress))
                    {
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>>(ActionFailedProgress, obj.ActionFailedProgress))
                        {
                            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>>(ActionStartedProgress, obj.ActionStartedProgress))
                            {
                                // This is reached only when the first four sinks matched, so the
                                // breakpoint sink alone decides the result.
                                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<IProgress<RunSessionProgress<BreakpointEventArgs>>>>(BreakpointProgress, obj.BreakpointProgress);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        public sealed override bool Equals(object obj)
        {
            // Routes to the typed overload after an as cast, so null or any other type returns
            // false without comparing fields.
            var tmp = (obj as ProgressProviders);
            if (tmp != null) { return Equals(tmp); }
            else { return false; }
        }
    }
}
