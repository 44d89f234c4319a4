/*
 * Converts F# curried callbacks into .NET collection-change delegates and attaches or detaches
 * them on an ObservableCollection<TJob>. It also relays the inner collection's changes to an
 * owning JobCollection's event, and supplies predicates that match jobs by Guid ID and wrappers
 * that apply two-argument string functions one argument at a time. A callback typically goes from
 * a HandlerFactory to a forwarder whose Forward method becomes the delegate, which a subscribe
 * object adds and an unsubscribe object later removes. That removal has to receive the same
 * delegate instance that was added. The types share no mutable state beyond what each captures in
 * its constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
namespace JobDeduplication
{
    /// <summary>
    /// Each nested type holds the values it needs in public fields set once by its constructor, so
    /// an instance can be passed around as a first-class function.
    /// </summary>
    internal static class CollectionChangedBindings
    {
        /// <summary>
        /// Detaches a handler from the collection captured at construction; it pairs with
        /// SubscribeHandler or AddHandler built on the same collection.
        /// </summary>
        [Serializable]
        internal sealed class UnsubscribeHandler<TJob> : FSharpFunc<NotifyCollectionChangedEventHandler, Unit> where TJob : IJob, new()
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ObservableCollection<TJob> eventTarget;
            [DebuggerNonUserCode]
            internal UnsubscribeHandler(ObservableCollection<TJob> collection)
            {
                eventTarget = collection;
            }
            /// <summary>
            /// Event removal compares delegates by target and method, so the handler must be the
            /// very instance that was attached; a second delegate built by HandlerFactory from the
            /// same callback has a different forwarder target and would not match.
            /// </summary>
            public override Unit Invoke(NotifyCollectionChangedEventHandler handler)
            {
                // If the handler is not currently attached, Delegate.Remove leaves the invocation
                // list unchanged, so calling this twice does not throw; a null eventTarget throws
                // NullReferenceException here.
                eventTarget.CollectionChanged -= handler;
                // F# represents the unit value as null, so null is the normal result of this
                // side-effecting function.
                return null;
            }
        }
        /// <summary>
        /// Turns a curried callback of sender then args into a NotifyCollectionChangedEventHandler;
        /// it has no fields, so the shared Instance can serve every caller.
        /// </summary>
        [Serializable]
        internal sealed class HandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<NotifyCollectionChangedEventArgs, Unit>>, NotifyCollectionChangedEventHandler>
        {
            [DebuggerNonUserCode]
            internal HandlerFactory()
            {
            }
            /// <summary>
            /// Shared stateless instance; creating more is harmless but unnecessary.
            /// </summary>
            internal static readonly HandlerFactory Instance = new HandlerFactory();
            public override NotifyCollectionChangedEventHandler Invoke(FSharpFunc<object, FSharpFunc<NotifyCollectionChangedEventArgs, Unit>> callback)
            {
                // Every call allocates a new forwarder and delegate, so keep the returned handler
                // if it must later be removed.
                return new NotifyCollectionChangedEventHandler(new CollectionChangedForwarderA(callback).Forward);
            }
        }
        /// <summary>
        /// Holds one curried callback and exposes it through Forward, whose signature matches
        /// NotifyCollectionChangedEventHandler.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class CollectionChangedForwarderA
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<NotifyCollectionChangedEventArgs, Unit>> callback;
            public CollectionChangedForwarderA(FSharpFunc<object, FSharpFunc<NotifyCollectionChangedEventArgs, Unit>> handlerCallback)
            {
                callback = handlerCallback;
            }
            /// <summary>
            /// Runs when the collection raises CollectionChanged, with the collection as sender.
            /// </summary>
            internal void Forward(object sender, NotifyCollectionChangedEventArgs args)
            {
                // InvokeFast applies both arguments in one call when the callback supports it,
                // instead of first building the intermediate function from sender and then
                // applying args; the observed effect is the same as callback(sender)(args).
                FSharpFunc<object, NotifyCollectionChangedEventArgs>.InvokeFast<Unit>(callback, sender, args);
            }
        }
        /// <summary>
        /// Attaches a handler to the collection captured at construction; the caller keeps the
        /// handler so the matching unsubscribe object can detach it.
        /// </summary>
        [Serializable]
        internal sealed class SubscribeHandler<TJob> : FSharpFunc<NotifyCollectionChangedEventHandler, Unit> where TJob : IJob, new()
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ObservableCollection<TJob> eventTarget;
            [DebuggerNonUserCode]
            internal SubscribeHandler(ObservableCollection<TJob> collection)
            {
                eventTarget = collection;
            }
            /// <summary>
            /// Adding the same delegate twice puts it in the invocation list twice, so it then runs
            /// twice per change and needs two removals.
            /// </summary>
            public override Unit Invoke(NotifyCollectionChangedEventHandler handler)
            {
                eventTarget.CollectionChanged += handler;
                return null;
            }
        }
        /// <summary>
        /// Forwards change notifications from an inner collection to the owner's
        /// jobsCollectionChanged, so listeners of the owner get the owner as sender instead of the
        /// inner collection.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class JobCollectionChangedRelay<TJob> where TJob : IJob, new()
        {
            /// <summary>
            /// The owner whose event is raised.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public JobCollection<TJob> @this;
            /// <summary>
            /// Reference cell holding the owner, which can be filled after this relay is created;
            /// it must hold the owner before the first change is relayed.
            /// </summary>
            public FSharpRef<JobCollection<TJob>> selfReference;
            public JobCollectionChangedRelay(JobCollection<TJob> owner, FSharpRef<JobCollection<TJob>> ownerReference)
            {
                this.@this = owner;
                selfReference = ownerReference;
            }
            /// <summary>
            /// Meant to be attached to the inner collection's CollectionChanged; the incoming
            /// sender is ignored and the original args are passed on unchanged.
            /// </summary>
            internal void OnJobsChanged(object sender, NotifyCollectionChangedEventArgs args)
            {
                // CheckThis fails if the cell's contents are still null, that is, if a change
                // arrives before the owner finished constructing; otherwise the owner from the
                // cell becomes the sender passed to jobsCollectionChanged.Trigger.
                @this.jobsCollectionChanged.Trigger(LanguagePrimitives.IntrinsicFunctions.CheckThis(selfReference.contents), args);
            }
        }
        /// <summary>
        /// Wraps a two-string curried function so it can be applied one string at a time; the final
        /// result equals InnerFunction(first)(second).
        /// </summary>
        [Serializable]
        internal sealed class PartialStringPairA : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> InnerFunction;
            [DebuggerNonUserCode]
            internal PartialStringPairA(FSharpFunc<string, FSharpFunc<string, string>> function)
            {
                InnerFunction = function;
            }
            /// <summary>
            /// The inner function is applied to the first string right away, so any work or
            /// exception from that step happens here, not when the second string is supplied.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string value)
            {
                var applied = InnerFunction.Invoke(value);
                // The returned wrapper can be reused for many second strings without repeating the
                // first step: Invoke("a") once, then Invoke("x") and Invoke("y") on the result,
                // gives inner("a")("x") and inner("a")("y").
                return new StringFunctionA(applied);
            }
        }
        /// <summary>
        /// Delegates a one-string function to the partially applied inner function, adding no
        /// behaviour of its own.
        /// </summary>
        [Serializable]
        internal sealed class StringFunctionA : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> InnerFunction;
            [DebuggerNonUserCode]
            internal StringFunctionA(FSharpFunc<string, string> function)
            {
                InnerFunction = function;
            }
            /// <summary>
            /// Passes the string through unchanged; null handling depends entirely on
            /// InnerFunction.
            /// </summary>
            public override string Invoke(string value)
            {
                return InnerFunction.Invoke(value);
            }
        }
        /// <summary>
        /// Adds a handler to the captured collection's CollectionChanged and does the same work as
        /// SubscribeHandler; pair it with RemoveHandler or UnsubscribeHandler on the same
        /// collection.
        /// </summary>
        [Serializable]
        internal sealed class AddHandler<TJob> : FSharpFunc<NotifyCollectionChangedEventHandler, Unit> where TJob : IJob, new()
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ObservableCollection<TJob> eventTarget;
            [DebuggerNonUserCode]
            internal AddHandler(ObservableCollection<TJob> collection)
            {
                eventTarget = collection;
            }
            /// <summary>
            /// A null eventTarget makes this throw NullReferenceException; a null handler leaves
            /// the invocation list unchanged.
            /// </summary>
            public override Unit Invoke(NotifyCollectionChangedEventHandler handler)
            {
                eventTarget.CollectionChanged += handler;
                return null;
            }
        }
        /// <summary>
        /// Detaches a handler from the captured collection; only a delegate equal to an attached
        /// one has any effect.
        /// </summary>
        [Serializable]
        internal sealed class RemoveHandler<TJob> : FSharpFunc<NotifyCollectionChangedEventHandler, Unit> where TJob : IJob, new()
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ObservableCollection<TJob> eventTarget;
            [DebuggerNonUserCode]
            internal RemoveHandler(ObservableCollection<TJob> collection)
            {
                eventTarget = collection;
            }
            /// <summary>
            /// Returns the unit value, null, once the handler is removed or found absent.
            /// </summary>
            public override Unit Invoke(NotifyCollectionChangedEventHandler handler)
            {
                eventTarget.CollectionChanged -= handler;
                return null;
            }
        }
        /// <summary>
        /// Builds a change handler from a curried callback in the same way as HandlerFactory, using
        /// CollectionChangedForwarderB as the delegate target.
        /// </summary>
        [Serializable]
        internal sealed class HandlerFactoryB : FSharpFunc<FSharpFunc<object, FSharpFunc<NotifyCollectionChangedEventArgs, Unit>>, NotifyCollectionChangedEventHandler>
        {
            [DebuggerNonUserCode]
            internal HandlerFactoryB()
            {
            }
            internal static readonly HandlerFactoryB Instance = new HandlerFactoryB();
            /// <summary>
            /// As with HandlerFactory, two calls with one callback give two unequal delegates, so
            /// the returned instance is the one to keep for later removal.
            /// </summary>
            public override NotifyCollectionChangedEventHandler Invoke(FSharpFunc<object, FSharpFunc<NotifyCollectionChangedEventArgs, Unit>> callback)
            {
                return new NotifyCollectionChangedEventHandler(new CollectionChangedForwarderB(callback).Forward);
            }
        }
        /// <summary>
        /// Holds a curried callback for HandlerFactoryB and exposes it through a Forward method
        /// shaped like the event handler.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class CollectionChangedForwarderB
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<NotifyCollectionChangedEventArgs, Unit>> callback;
            public CollectionChangedForwarderB(FSharpFunc<object, FSharpFunc<NotifyCollectionChangedEventArgs, Unit>> handlerCallback)
            {
                callback = handlerCallback;
            }
            /// <summary>
            /// Calls the callback with sender and args; an exception from the callback propagates
            /// into the code that raised CollectionChanged.
            /// </summary>
            internal void Forward(object sender, NotifyCollectionChangedEventArgs args)
            {
                FSharpFunc<object, NotifyCollectionChangedEventArgs>.InvokeFast<Unit>(callback, sender, args);
            }
        }
        /// <summary>
        /// Applies a curried string-then-int function one argument at a time; InnerFunction is run
        /// on the string immediately and the int is supplied later.
        /// </summary>
        [Serializable]
        internal sealed class PartialStringIndexA : FSharpFunc<string, FSharpFunc<int, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<int, string>> InnerFunction;
            [DebuggerNonUserCode]
            internal PartialStringIndexA(FSharpFunc<string, FSharpFunc<int, string>> function)
            {
                InnerFunction = function;
            }
            /// <summary>
            /// The result is IndexedStringFunctionA wrapping the partial result, so inner("s")(3)
            /// is reached by Invoke("s") followed by Invoke(3) on the returned value.
            /// </summary>
            public override FSharpFunc<int, string> Invoke(string value)
            {
                var applied = InnerFunction.Invoke(value);
                return new IndexedStringFunctionA(applied);
            }
        }
        /// <summary>
        /// Forwards an int to the partially applied function and returns its string unchanged.
        /// </summary>
        [Serializable]
        internal sealed class IndexedStringFunctionA : FSharpFunc<int, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, string> InnerFunction;
            [DebuggerNonUserCode]
            internal IndexedStringFunctionA(FSharpFunc<int, string> function)
            {
                InnerFunction = function;
            }
            public override string Invoke(int value)
            {
                return InnerFunction.Invoke(value);
            }
        }
        /// <summary>
        /// Works like PartialStringIndexA, but the partial result is wrapped in
        /// IndexedStringFunctionB.
        /// </summary>
        [Serializable]
        internal sealed class PartialStringIndexB : FSharpFunc<string, FSharpFunc<int, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<int, string>> InnerFunction;
            [DebuggerNonUserCode]
            internal PartialStringIndexB(FSharpFunc<string, FSharpFunc<int, string>> function)
            {
                InnerFunction = function;
            }
            public override FSharpFunc<int, string> Invoke(string value)
            {
                var applied = InnerFunction.Invoke(value);
                return new IndexedStringFunctionB(applied);
            }
        }
        /// <summary>
        /// Forwards an int argument to its partially applied inner function.
        /// </summary>
        [Serializable]
        internal sealed class IndexedStringFunctionB : FSharpFunc<int, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, string> InnerFunction;
            [DebuggerNonUserCode]
            internal IndexedStringFunctionB(FSharpFunc<int, string> function)
            {
                InnerFunction = function;
            }
            public override string Invoke(int value)
            {
                return InnerFunction.Invoke(value);
            }
        }
        /// <summary>
        /// Wraps a two-string curried function and returns StringFunctionB after applying the first
        /// string.
        /// </summary>
        [Serializable]
        internal sealed class PartialStringPairB : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> InnerFunction;
            [DebuggerNonUserCode]
            internal PartialStringPairB(FSharpFunc<string, FSharpFunc<string, string>> function)
            {
                InnerFunction = function;
            }
            /// <summary>
            /// The first argument is consumed here; for example Invoke("k") runs InnerFunction("k")
            /// once and returns a wrapper that still awaits the second string.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string value)
            {
                var applied = InnerFunction.Invoke(value);
                return new StringFunctionB(applied);
            }
        }
        /// <summary>
        /// Forwards one string to the partially applied function held by PartialStringPairB.
        /// </summary>
        [Serializable]
        internal sealed class StringFunctionB : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> InnerFunction;
            [DebuggerNonUserCode]
            internal StringFunctionB(FSharpFunc<string, string> function)
            {
                InnerFunction = function;
            }
            public override string Invoke(string value)
            {
                return InnerFunction.Invoke(value);
            }
        }
        /// <summary>
        /// Applies the first string of a two-string curried function and returns StringFunctionC
        /// for the second.
        /// </summary>
        [Serializable]
        internal sealed class PartialStringPairC : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> InnerFunction;
            [DebuggerNonUserCode]
            internal PartialStringPairC(FSharpFunc<string, FSharpFunc<string, string>> function)
            {
                InnerFunction = function;
            }
            public override FSharpFunc<string, string> Invoke(string value)
            {
                var applied = InnerFunction.Invoke(value);
                return new StringFunctionC(applied);
            }
        }
        /// <summary>
        /// Forwards the second string to the function produced by PartialStringPairC.
        /// </summary>
        [Serializable]
        internal sealed class StringFunctionC : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> InnerFunction;
            [DebuggerNonUserCode]
            internal StringFunctionC(FSharpFunc<string, string> function)
            {
                InnerFunction = function;
            }
            public override string Invoke(string value)
            {
                return InnerFunction.Invoke(value);
            }
        }
        /// <summary>
        /// Applies the first string of a two-string curried function and returns StringFunctionD
        /// for the second.
        /// </summary>
        [Serializable]
        internal sealed class PartialStringPairD : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> InnerFunction;
            [DebuggerNonUserCode]
            internal PartialStringPairD(FSharpFunc<string, FSharpFunc<string, string>> function)
            {
                InnerFunction = function;
            }
            public override FSharpFunc<string, string> Invoke(string value)
            {
                var applied = InnerFunction.Invoke(value);
                return new StringFunctionD(applied);
            }
        }
        /// <summary>
        /// Forwards the second string to the function produced by PartialStringPairD.
        /// </summary>
        [Serializable]
        internal sealed class StringFunctionD : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> InnerFunction;
            [DebuggerNonUserCode]
            internal StringFunctionD(FSharpFunc<string, string> function)
            {
                InnerFunction = function;
            }
            public override string Invoke(string value)
            {
                return InnerFunction.Invoke(value);
            }
        }
        /// <summary>
        /// Predicate that is true for jobs whose ID equals the ID of the job captured at
        /// construction, for use in searches over job sequences.
        /// </summary>
        [Serializable]
        internal sealed class JobIdMatcherA<TJob> : FSharpFunc<TJob, bool> where TJob : IJob, new()
        {
            /// <summary>
            /// The reference job; its ID is read on every call, not copied at construction.
            /// </summary>
            public TJob job;
            [DebuggerNonUserCode]
            internal JobIdMatcherA(TJob reference)
            {
                job = reference;
            }
            /// <summary>
            /// If TJob is a reference type, a null candidate or a null captured job throws
            /// NullReferenceException when its ID is read.
            /// </summary>
            public override bool Invoke(TJob candidate)
            {
                TJob current = candidate;
                // F# generic equality on Guid compares the values, so two distinct job objects
                // with the same ID match and the same object always matches itself.
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(current.ID, job.ID);
            }
        }
        /// <summary>
        /// Applies the first string of a two-string curried function and returns StringFunctionE
        /// for the second.
        /// </summary>
        [Serializable]
        internal sealed class PartialStringPairE : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> InnerFunction;
            [DebuggerNonUserCode]
            internal PartialStringPairE(FSharpFunc<string, FSharpFunc<string, string>> function)
            {
                InnerFunction = function;
            }
            public override FSharpFunc<string, string> Invoke(string value)
            {
                var applied = InnerFunction.Invoke(value);
                return new StringFunctionE(applied);
            }
        }
        /// <summary>
        /// Forwards the second string to the function produced by PartialStringPairE.
        /// </summary>
        [Serializable]
        internal sealed class StringFunctionE : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> InnerFunction;
            [DebuggerNonUserCode]
            internal StringFunctionE(FSharpFunc<string, string> function)
            {
                InnerFunction = function;
            }
            public override string Invoke(string value)
            {
                return InnerFunction.Invoke(value);
            }
        }
        /// <summary>
        /// Applies the first string of a two-string curried function and returns StringFunctionF
        /// for the second.
        /// </summary>
        [Serializable]
        internal sealed class PartialStringPairF : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> InnerFunction;
            [DebuggerNonUserCode]
            internal PartialStringPairF(FSharpFunc<string, FSharpFunc<string, string>> function)
            {
                InnerFunction = function;
            }
            public override FSharpFunc<string, string> Invoke(string value)
            {
                var applied = InnerFunction.Invoke(value);
                return new StringFunctionF(applied);
            }
        }
        /// <summary>
        /// Forwards the second string to the function produced by PartialStringPairF.
        /// </summary>
        [Serializable]
        internal sealed class StringFunctionF : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> InnerFunction;
            [DebuggerNonUserCode]
            internal StringFunctionF(FSharpFunc<string, string> function)
            {
                InnerFunction = function;
            }
            public override string Invoke(string value)
            {
                return InnerFunction.Invoke(value);
            }
        }
        /// <summary>
        /// Predicate matching candidates by ID against a captured job, with the same rules as
        /// JobIdMatcherA.
        /// </summary>
        [Serializable]
        internal sealed class JobIdMatcherB<TJob> : FSharpFunc<TJob, bool> where TJob : IJob, new()
        {
            public TJob job;
            [DebuggerNonUserCode]
            internal JobIdMatcherB(TJob reference)
            {
                job = reference;
            }
            public override bool Invoke(TJob candidate)
            {
                TJob current = candidate;
                // Matches only when both Guids are equal, so a job with an empty ID matches any
                // other job whose ID is also empty.
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(current.ID, job.ID);
            }
        }
        /// <summary>
        /// Another predicate comparing a candidate's ID with the captured job's ID on each call.
        /// </summary>
        [Serializable]
        internal sealed class JobIdMatcherC<TJob> : FSharpFunc<TJob, bool> where TJob : IJob, new()
        {
            public TJob job;
            [DebuggerNonUserCode]
            internal JobIdMatcherC(TJob reference)
            {
                job = reference;
            }
            public override bool Invoke(TJob candidate)
            {
                TJob current = candidate;
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(current.ID, job.ID);
            }
        }
        /// <summary>
        /// Another predicate comparing a candidate's ID with the captured job's ID on each call.
        /// </summary>
        [Serializable]
        internal sealed class JobIdMatcherD<TJob> : FSharpFunc<TJob, bool> where TJob : IJob, new()
        {
            public TJob job;
            [DebuggerNonUserCode]
            internal JobIdMatcherD(TJob reference)
            {
                job = reference;
            }
            public override bool Invoke(TJob candidate)
            {
                TJob current = candidate;
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(current.ID, job.ID);
            }
        }
        /// <summary>
        /// Matches jobs against a fixed Guid, not against a job object, so later changes to the job
        /// the ID came from do not affect the result.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class JobIdEqualityMatcher<TJob> where TJob : IJob, new()
        {
            /// <summary>
            /// Guid is a value type, so this field holds its own copy of the ID.
            /// </summary>
            public Guid id;
            public JobIdEqualityMatcher(Guid jobId)
            {
                id = jobId;
            }
            /// <summary>
            /// Used as a bound method, for example turned into a delegate for a search over jobs;
            /// it is true when the candidate's ID equals id.
            /// </summary>
            internal bool MatchesId(TJob candidate)
            {
                TJob current = candidate;
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(current.ID, id);
            }
        }
        /// <summary>
        /// Applies the first string of a two-string curried function and returns StringFunctionG
        /// for the second.
        /// </summary>
        [Serializable]
        internal sealed class PartialStringPairG : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> InnerFunction;
            [DebuggerNonUserCode]
            internal PartialStringPairG(FSharpFunc<string, FSharpFunc<string, string>> function)
            {
                InnerFunction = function;
            }
            public override FSharpFunc<string, string> Invoke(string value)
            {
                var applied = InnerFunction.Invoke(value);
                return new StringFunctionG(applied);
            }
        }
        /// <summary>
        /// Forwards the second string to the function produced by PartialStringPairG.
        /// </summary>
        [Serializable]
        internal sealed class StringFunctionG : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> InnerFunction;
            [DebuggerNonUserCode]
            internal StringFunctionG(FSharpFunc<string, string> function)
            {
                InnerFunction = function;
            }
            /// <summary>
            /// Returns whatever the inner function returns, including null if it produces null.
            /// </summary>
            public override string Invoke(string value)
            {
                return InnerFunction.Invoke(value);
            }
        }
    }
}
