/*
 * Models one run of a model and how its outcome is described. RunSession holds the run's ID,
 * model, parameters, uploads, configuration and a mutable State. It starts work through RunAsync
 * or RunFromStateAsync, which hand a step object to Ply's runAsTask and get back a Task of
 * RunSessionState. Cancel and Fail both take SyncRoot, move State to Cancelling or ForceFailing,
 * and trip the shared CancellationTokenSource whose Token goes to drivers and adapters; every
 * State change raises PropertyChanged. RunSessionExpectedResult is an F#-style union of NoResult,
 * TableName and ScalarResult, whose equality, hashing and ordering use a case Tag of 0, 1 or 2 and
 * then the optional string payload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Parameters;
using Ply;

namespace Morph.Engine.RunSession
{
    /// <summary>
    /// Represents a single data run, which, when started, evaluates a model and returns the
    /// corresponding observations.
    /// </summary>
    [Serializable]
    public partial class RunSession : INotifyPropertyChanged
    {
        /// <summary>
        /// The run's one cancellation source: Token hands out its token, and Cancel and Fail both
        /// trip it, so once either has acted the other sees IsCancellationRequested and does
        /// nothing.
        /// </summary>
        internal CancellationTokenSource CancelSource;
        internal Model RunModel;
        internal RunSessionMode Mode;
        /// <summary>
        /// Holds one of the RunSessionExpectedResult cases defined below.
        /// </summary>
        internal RunSessionExpectedResult ExpectedOutcome;
        internal RunSessionConfig ConfigStore;
        internal FSharpRef<RunSession> SelfRef;
        /// <summary>
        /// Lock object taken by Cancel and Fail, so that the check of the current state and the
        /// cancellation happen as one step when several threads race.
        /// </summary>
        internal object SyncRoot;
        /// <summary>
        /// Backs the explicit INotifyPropertyChanged event: the State setter triggers it, and the
        /// event accessors add and remove handlers on its Publish side.
        /// </summary>
        internal FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs> PropertyChangedEvent;
        /// <summary>
        /// Backing value for State; writes go through the State setter so that listeners are
        /// notified.
        /// </summary>
        internal RunSessionState StateValue;
        internal FSharpOption<DateTime> StartedAt;
        internal FSharpOption<DateTime> FinishedAt;
        internal FSharpOption<string> LastCustomStatusValue;
        internal Guid IdentifierValue;
        internal RunSession2 AuxiliaryData;
        internal ParameterCollection AlteredParameterStore;
        internal FileUploadsParameter[] UploadFiles;
        internal Guid SessionIdentifier;
        internal Model ModelValue;

        /// <summary>
        /// Gets the ID of the run session.
        /// </summary>
        public Guid ID { get { return SessionIdentifier; } }

        /// <summary>
        /// Gets the model to be evaluated in this run.
        /// </summary>
        public Model Model { get { return ModelValue; } }

        /// <summary>
        /// Gets the cancellation token to be passed to Morph drivers and talon adapters. They typically check
        /// the IsCancellationRequested property from time to time and stop processing immediately if it returns true.
        /// </summary>
        public CancellationToken Token { get { return CancelSource.Token; } }

        /// <summary>
        /// Gets the state of the run session.
        /// </summary>
        public RunSessionState State
        {
            get { return StateValue; }
            internal set
            {
                // The value is stored before the event is raised, so a handler that reads State
                // already sees the new value.
                StateValue = value;
                // Raises PropertyChanged synchronously on the calling thread; when called from
                // Cancel or Fail, the handlers run while SyncRoot is still held.
                PropertyChangedEvent.Trigger(this, new PropertyChangedEventArgs(StringLookup.LookupString(-1667738922)));
            }
        }

        /// <summary>
        /// Gets the dynamic parameters in this run session.
        /// </summary>
        public ParameterCollection AlteredParameters { get { return AlteredParameterStore; } }

        /// <summary>
        /// Gets and uploaded files that were uploaded for this run session.
        /// </summary>
        public FileUploadsParameter[] Uploads { get { return UploadFiles; } }

        /// <summary>
        /// Gets the last custom state reported.
        /// </summary>
        public FSharpOption<string> LastCustomStatus
        {
            get { return LastCustomStatusValue; }
            // Setting the custom status raises no PropertyChanged event, unlike setting State.
            internal set { LastCustomStatusValue = value; }
        }

        internal Task<RunSessionState> RunAsync()
        {
            // The step object wraps this session and is run by Ply's runAsTask; the returned task
            // completes with a RunSessionState. Unlike RunFromStateAsync, no starting state is
            // passed.
            return TplPrimitives.runAsTask<RunSessionState>(new RunSessionSteps.RunSessionTryWrapper(this));
        }

        /// <summary>
        /// Cancels the run. The State of the run session will change to RunSessionState.Cancelling.
        /// This method has no effect if the run is not currently in progress.
        /// </summary>
        public void Cancel()
        {
            // Holding SyncRoot makes the check and the switch to Cancelling atomic against a
            // concurrent Cancel or Fail.
            lock (SyncRoot)
            {
                // A second Cancel, a Cancel after Fail, or a Cancel while the run is not running
                // falls through here and changes nothing.
                if (!CancelSource.IsCancellationRequested && this.IsRunning)
                {
                    // State is set before the token is cancelled, so code reacting to the token
                    // already finds Cancelling when it reads State.
                    this.State = RunSessionState.Cancelling;
                    CancelSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Forces the run to fail. The State of the run session changes immediately to RunSessionState.ForceFailing.
        /// This method has no effect if the run is not currently in progress or is already failing.
        /// </summary>
        public void Fail()
        {
            // Same lock as Cancel, so Cancel and Fail cannot both pass their checks for the same
            // run.
            lock (SyncRoot)
            {
                // Fail after Cancel does nothing because the token already reports cancellation;
                // between them, these two methods set only one of Cancelling and ForceFailing for
                // a run.
                if (!CancelSource.IsCancellationRequested && this.IsRunning && !this.State.Equals(RunSessionState.ForceFailing))
                {
                    // As in Cancel, the state changes first so that token observers see
                    // ForceFailing rather than the previous state.
                    this.State = RunSessionState.ForceFailing;
                    CancelSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Gets the configuration to be passed to the tracing system.
        /// </summary>
        public RunSessionConfig Config { get { return ConfigStore; } }

        // INotifyPropertyChanged implementation
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                // Handlers are stored in the F# event, which the State setter triggers.
                PropertyChangedEvent.Publish.AddHandler(value);
            }

            remove
            {
                // Removal goes through the same F# event that AddHandler registered with.
                PropertyChangedEvent.Publish.RemoveHandler(value);
            }
        }

        /// <summary>
        /// Turns an optional reporter of RunSessionProgress values into an optional IProgress of
        /// the raw value type.
        /// </summary>
        internal FSharpOption<IProgress<T>> CreateProgress<T>(FSharpOption<IProgress<RunSessionProgress<T>>> reporter)
        {
            // An F# None option is represented as null, so a missing reporter gives back None
            // here.
            if (reporter == null) return null;

            var r = reporter;

            // Unwraps the Some case; the null check above has already ruled out None.
            var rf = r.Value;

            // The original reporter and a factory holding this session go into a MappedProgress,
            // which is returned wrapped in Some.
            return FSharpOption<IProgress<T>>.Some(new MappedProgress<T, RunSessionProgress<T>>(
                rf,
                new RunSessionSteps.RunSessionProgressFactory<T>(this)
            ));
        }


        internal Task<RunSessionState> RunFromStateAsync(RunSessionState state)
        {
            // Like RunAsync, except that the step object also receives the given state.
            return TplPrimitives.runAsTask<RunSessionState>(new RunSessionSteps.RunSessionStateClosure(this, state));
        }
    }
    /// <summary>
    /// Union of the outcomes a run may be expected to produce. NoResult has Tag 0 and one shared
    /// instance, TableName has Tag 1 and ScalarResult has Tag 2, and the last two each carry an
    /// optional string. Constructors are internal, so callers build values through NoResult,
    /// NewTableName and NewScalarResult.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class RunSessionExpectedResult : IEquatable<RunSessionExpectedResult>, System.Collections.IStructuralEquatable, IComparable<RunSessionExpectedResult>, IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Case carrying an optional table name; a None payload and a Some payload are different
        /// values for equality, hashing and ordering.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName()]
        [Serializable()]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(TableNameProxy))]
        [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class TableName : RunSessionExpectedResult
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal TableName(FSharpOption<string> item)
            {
                this.TableNameValue = item;
            }

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<string> TableNameValue;
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FSharpOption<string> Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                get
                {
                    return this.TableNameValue;
                }
            }
        }
        /// <summary>
        /// Case carrying an optional string value; it is equal only to another ScalarResult with an
        /// equal payload, and it sorts after every TableName.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName()]
        [Serializable()]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(ScalarResultProxy))]
        [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class ScalarResult : RunSessionExpectedResult
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ScalarResult(FSharpOption<string> item)
            {
                this.ScalarValue = item;
            }

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<string> ScalarValue;
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FSharpOption<string> Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                get
                {
                    return this.ScalarValue;
                }
            }
        }
        /// <summary>
        /// Payload-free case; it is internal and only NoResultInstance is created here, so callers
        /// reach it through NoResult.
        /// </summary>
        [Serializable()]
        [System.Runtime.CompilerServices.SpecialName()]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(NoResultProxy))]
        internal sealed class NoResultCase : RunSessionExpectedResult
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal NoResultCase()
            {
            }
        }
        /// <summary>
        /// Types the debugger shows in place of the case named in each case's DebuggerTypeProxy
        /// attribute; each one wraps the case value it is given.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName()]
        internal sealed class TableNameProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal RunSessionExpectedResult.TableName Result;

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public TableNameProxy(RunSessionExpectedResult.TableName result)
            {
                this.Result = result;
            }
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal sealed class ScalarResultProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal RunSessionExpectedResult.ScalarResult Result;

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ScalarResultProxy(RunSessionExpectedResult.ScalarResult result)
            {
                this.Result = result;
            }
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal sealed class NoResultProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal RunSessionExpectedResult.NoResultCase Source;

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NoResultProxy(RunSessionExpectedResult.NoResultCase source)
            {
                this.Source = source;
            }
        }
        /// <summary>
        /// Shared instance for the NoResult case; IsNoResult tests the type rather than this
        /// reference.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly RunSessionExpectedResult NoResultInstance = new NoResultCase();
        /// <summary>
        /// Internal constructor stops code in other assemblies from deriving new cases.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal RunSessionExpectedResult()
        {
        }
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static RunSessionExpectedResult NoResult
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get
            {
                return NoResultInstance;
            }
        }
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool IsNoResult
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get
            {
                return this is RunSessionExpectedResult.NoResultCase;
            }
        }
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static RunSessionExpectedResult NewTableName(FSharpOption<string> item)
        {
            // Each call allocates a new case object, so two equal values need Equals rather than
            // reference comparison.
            return new TableName(item);
        }
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool IsTableName
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get
            {
                return this is TableName;
            }
        }
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static RunSessionExpectedResult NewScalarResult(FSharpOption<string> item)
        {
            return new ScalarResult(item);
        }
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool IsScalarResult
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get
            {
                return this is ScalarResult;
            }
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public int Tag
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get
            {
                // Tag drives equality and ordering: ScalarResult gives 2, TableName 1, and
                // anything else, which here is NoResult, gives 0.
                return this is ScalarResult ? 2 : this is TableName ? 1 : 0;
            }
        }
        [System.Runtime.CompilerServices.SpecialName()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal object __DebugDisplay()
        {
            // Debugger display text, produced by F# printf formatting of this value with a format
            // string from StringLookup.
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunSessionExpectedResult, string>>(new PrintfFormat<FSharpFunc<RunSessionExpectedResult, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528))
                                                                                                                   ).Invoke(this);
        }

        /// <summary>
        /// Returns a string that approximates an F# interactive representation of the object.
        /// </summary>
        public override string ToString()
        {
            // Formats this value with F# printf, using a format string taken from StringLookup.
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunSessionExpectedResult, string>>(new PrintfFormat<FSharpFunc<RunSessionExpectedResult, string>, Unit, string, string, RunSessionExpectedResult>(StringLookup.LookupString(-1667707898))
                                                                                                                   ).Invoke(this);
        }
        /// <summary>
        /// Compares the content of this instance to another of the same type
        /// </summary>
        /// <returns>
        /// 0 if this is equal to the other object, a negative number if this precedes the other object, and a positive number if this succeeds the other object.
        /// </returns>
        public int CompareTo(RunSessionExpectedResult obj)
        {
            if (this == null)
                return (obj == null) ? 0 : -1;

            if (obj == null)
                return 1;

            // Different cases are ordered by their tag difference: ScalarResult against TableName
            // gives 2 - 1 = 1, so ScalarResult sorts after TableName, and NoResult sorts before
            // both.
            int num = this.Tag - obj.Tag;

            if (num != 0)
                return num;

            RunSessionExpectedResult self = this;

            if (self is RunSessionExpectedResult.TableName)
            {
                // For the same case, ordering falls to the payload under F# generic comparison:
                // None sorts before any Some, and Some values compare their strings ordinally.
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, ((RunSessionExpectedResult.TableName)this).TableNameValue, ((RunSessionExpectedResult.TableName)obj).TableNameValue);
            }
            else
            {
                if (self is RunSessionExpectedResult.ScalarResult)
                {
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, ((RunSessionExpectedResult.ScalarResult)this).ScalarValue, ((RunSessionExpectedResult.ScalarResult)obj).ScalarValue);
                }
                else
                {
                    // Two NoResult values hold the same position in the order.
                    return 0;
                }
            }
        }

        /// <summary>
        /// <para>Compares this instance to another object and returns an integer that indicates whether this instance precedes, follows, or appears in the same position in the sort order as the other object.</para>
        /// <para>(This method uses simple syntactic ordering, whereby constructors are ordered according to their order in the union type definition, and field values are compared in lexicographic order (in the order they are given in the definition.)</para>
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>A signed number indicating the relative values of this instance and the object.</returns>
        /// <exception cref="T:System.InvalidCastException">The <c>obj</c> parameter is not the same type as this instance.</exception>
        public int CompareTo(object obj)
        {
            return CompareTo((RunSessionExpectedResult)(obj));
        }
        /// <summary>
        /// Same ordering as CompareTo(RunSessionExpectedResult), except that payloads are compared
        /// with the supplied comparer, as structural comparison requires.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            RunSessionExpectedResult _obj = (RunSessionExpectedResult)obj;
            if (this == null)
            {
                return ((RunSessionExpectedResult)(obj) == null) ? 0 : -1;
            }
            else
            {
                if ((RunSessionExpectedResult)(obj) == null)
                {
                    return 1;
                }
                else
                {
                    // The tag difference decides between cases; the comparer is used only when
                    // both values are the same case.
                    int num = this.Tag - _obj.Tag;
                    if (0 == num)
                    {
                        RunSessionExpectedResult self = this;
                        if (self is RunSessionExpectedResult.TableName)
                        {
                            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, ((RunSessionExpectedResult.TableName)this).TableNameValue, ((RunSessionExpectedResult.TableName)_obj).TableNameValue);
                        }
                        else
                        {
                            if (self is RunSessionExpectedResult.ScalarResult)
                            {
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, ((RunSessionExpectedResult.ScalarResult)this).ScalarValue, ((RunSessionExpectedResult.ScalarResult)_obj).ScalarValue);
                            }
                            else
                            {
                                return 0;
                            }
                        }
                    }
                    else
                    {
                        return num;
                    }
                }
            }
        }
        /// <summary>
        /// Structural hash. For TableName and ScalarResult, the payload hash from the comparer is
        /// added to a constant and to a term from the tag. With tag 1 that term is (1 &lt;&lt; 6) +
        /// (1 &gt;&gt; 2) = 64, and with tag 2 it is 128, so equal payloads in the two cases give
        /// hashes that differ by 64.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }
            else
            {
                int num = 0;

                if (this is RunSessionExpectedResult.TableName)
                {
                    num = 1;
                    return (-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, ((RunSessionExpectedResult.TableName)this).TableNameValue)) + ((num << 6) + (num >> 2));
                }
                else
                {
                    if (this is RunSessionExpectedResult.ScalarResult)
                    {
                        num = 2;
                        return (-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, ((RunSessionExpectedResult.ScalarResult)this).ScalarValue)) + ((num << 6) + (num >> 2));
                    }
                    else
                    {
                        // Only NoResult reaches this branch, and it hashes to 0.
                        RunSessionExpectedResult self = this;

                        if (self is RunSessionExpectedResult.TableName)
                        {
                            return 1;
                        }
                        else
                        {
                            if (self is RunSessionExpectedResult.ScalarResult)
                            {
                                return 2;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Calls GetHashCode with the generic equality comparer.
        /// </summary>
        public sealed override int GetHashCode()
        {
            // Hashes payloads with the F# generic equality comparer, so values that Equals treats
            // as equal get the same hash.
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Determines whether this instance and the specified object are equal, using the given comparer.
        /// </summary>
        /// <returns>true if the objects are equal; otherwise, false.</returns>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <param name="comp">The System.Collections.IEqualityComparer used to compare the items.</param>
        public bool Equals(RunSessionExpectedResult obj, System.Collections.IEqualityComparer comp)
        {
            if (this == null)
            {
                return (obj == null);
            }
            else
            {
                if (obj == null)
                {
                    return false;
                }
                else
                {
                    // Values of different cases are never equal. For the same case only the
                    // payload options are compared, and two NoResult values are always equal.
                    if (((this).Tag == (obj).Tag))
                    {
                        RunSessionExpectedResult self = this;

                        if (self is RunSessionExpectedResult.TableName)
                        {
                            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, ((RunSessionExpectedResult.TableName)this).TableNameValue, ((RunSessionExpectedResult.TableName)obj).TableNameValue);
                        }
                        else
                        {
                            if (self is RunSessionExpectedResult.ScalarResult)
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, ((RunSessionExpectedResult.ScalarResult)this).ScalarValue, ((RunSessionExpectedResult.ScalarResult)obj).ScalarValue);
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            RunSessionExpectedResult _obj = obj as RunSessionExpectedResult;
            // A null, or an object of another type, gives false instead of throwing.
            return (_obj != null) && Equals(_obj, comp);

        }
        /// <summary>
        /// Determines whether the specified RunSession.RunSessionExpectedResult objects are equal.
        /// </summary>
        /// <returns>true if the specified RunSession.RunSessionExpectedResult objects are equal; otherwise, false.</returns>
        /// <param name="obj">The RunSession.RunSessionExpectedResult object to compare with this instance.</param>
        public bool Equals(RunSessionExpectedResult obj)
        {
            if (this == null)
            {
                return (obj == null);
            }
            else
            {
                if (obj == null)
                {
                    return false;
                }
                else
                {
                    if (((this).Tag == (obj).Tag))
                    {
                        RunSessionExpectedResult self = this;

                        if (self is RunSessionExpectedResult.TableName)
                        {
                            // Payload equality uses F# generic equality: two None payloads are
                            // equal, and Some payloads compare their strings.
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(((RunSessionExpectedResult.TableName)this).TableNameValue, ((RunSessionExpectedResult.TableName)obj).TableNameValue);
                        }
                        else
                        {
                            if (self is RunSessionExpectedResult.ScalarResult)
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(((RunSessionExpectedResult.ScalarResult)this).ScalarValue, ((RunSessionExpectedResult.ScalarResult)obj).ScalarValue);
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        public sealed override bool Equals(object obj)
        {
            RunSessionExpectedResult _obj = obj as RunSessionExpectedResult;
            // Null and objects that are not this union give false; otherwise the typed Equals
            // decides.
            return (_obj != null) && Equals(_obj);

        }
    }
}
