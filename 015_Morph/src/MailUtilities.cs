/*
 * Filters mail messages asynchronously against an AttachmentsFilter, using the Ply task library's
 * combinators. FilterMessagesAsync and FilterTupleArrayAsync each wrap a filter object. That
 * object walks its input array in a whileLoop driven by the array's enumerator and gives each
 * current element to a per-item step that consults the IMessageFetcher. Kept elements go into a
 * shared List, which becomes a new array once the loop ends. The loop runs inside tryFinally, with
 * a disposer object holding the same enumerator as the finally part, and the array is built only
 * after that. IsMessageIncludedAsync runs the single-message check as a Task<bool>, and the small
 * nested classes carry token, fetcher, filter, result list and enumerator between these steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using MimeKit;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Ply;
using Morph.Engine.Email;

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class MailUtilities
{
    /// <summary>
    /// Checks one message id and returns the answer as a Task&lt;bool&gt;. The attribute records
    /// four curried F# arguments, each taken one at a time. The token, fetcher, filter and id are
    /// stored in a MessageAllowedCheck, and runAsTask invokes it and exposes its Ply result as a
    /// Task.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
    internal static Task<bool> IsMessageIncludedAsync<TMessageId>(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> fetcher, AttachmentsFilter filter, TMessageId messageId)
    {
        return TplPrimitives.runAsTask<bool>(new MailUtilities.MessageAllowedCheck<TMessageId>(token, fetcher, filter, messageId));
    }

    /// <summary>
    /// Returns the logical negation of value as an already-completed Ply, so no awaiting is
    /// involved; for example, true yields a Ply holding false.
    /// </summary>
    internal static Ply<bool> NegatePly(bool value)
    {
        return TplPrimitives.ret<bool>(!value);
    }

    /// <summary>
    /// Same negation into a completed Ply: false yields true and true yields false.
    /// </summary>
    internal static Ply<bool> NegatePlyAlt(bool value)
    {
        return TplPrimitives.ret<bool>(!value);
    }

    /// <summary>
    /// Per-element continuation: appends message to the shared result list only when include is
    /// true, so kept elements appear in the order the loop reaches them. Both branches return the
    /// unit Ply zero so the loop goes on to the next element.
    /// </summary>
    internal static Ply<Unit> AddIfTrue<TMessage>(List<TMessage> messages, TMessage message, bool include)
    {
        if (include)
        {
            // The list is the one MessageArrayFilter later copies with ToArray, so this add is
            // what puts the message in the returned array.
            messages.Add(message);
            return Ply.TplPrimitives.zero;
        }
        return Ply.TplPrimitives.zero;
    }

    /// <summary>
    /// Drives the message loop. whileLoop invokes EnumeratorMoveNext before each pass and, while it
    /// returns true, runs MessageLoopItem on the enumerator's Current. The enumerator is advanced
    /// only here, so it must arrive fresh and not yet moved. On an empty array MoveNext is false at
    /// once and results stays empty.
    /// </summary>
    internal static Ply<Unit> ForEachMessage<TMessage, TMessageId>(System.Threading.CancellationToken token, FSharpFunc<TMessage, TMessageId> getId, IMessageFetcher<TMessageId> fetcher, AttachmentsFilter filter, List<TMessage> results, IEnumerator<TMessage> enumerator)
    {
        // Both closures get the same enumerator instance so Current in the body always matches the
        // element the condition just moved to.
        return TplPrimitives.whileLoop(new MailUtilities.EnumeratorMoveNext<TMessage>(enumerator), new MailUtilities.MessageLoopItem<TMessage, TMessageId>(token, getId, fetcher, filter, results, enumerator));
    }

    /// <summary>
    /// Filters messages into a new array of the ones kept. getId maps each message to the id type
    /// the fetcher uses, and the attribute records five curried arguments. With three messages of
    /// which one passes, the task yields a one-element array; with none passing it yields an empty
    /// array.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
    internal static Task<TMessage[]> FilterMessagesAsync<TMessage, TMessageId>(System.Threading.CancellationToken token, FSharpFunc<TMessage, TMessageId> getId, IMessageFetcher<TMessageId> fetcher, AttachmentsFilter filter, TMessage[] messages)
    {
        return TplPrimitives.runAsTask<TMessage[]>(new MailUtilities.MessageArrayFilter<TMessage, TMessageId>(token, getId, fetcher, filter, messages));
    }

    /// <summary>
    /// Negates value into an already-completed Ply; for example, false gives a Ply holding true.
    /// </summary>
    internal static Ply<bool> NegatePlyOne(bool value)
    {
        return TplPrimitives.ret<bool>(!value);
    }

    /// <summary>
    /// Negates value into an already-completed Ply, matching NegatePlyOne.
    /// </summary>
    internal static Ply<bool> NegatePlyTwo(bool value)
    {
        return TplPrimitives.ret<bool>(!value);
    }

    /// <summary>
    /// Tuple counterpart of AddIfTrue: the id/DateTime pair is added unchanged when include is
    /// true, and the unit Ply zero is returned either way.
    /// </summary>
    internal static Ply<Unit> AddTupleIfTrue<TMessageId>(List<Tuple<TMessageId, DateTime>> results, Tuple<TMessageId, DateTime> item, bool include)
    {
        if (include)
        {
            results.Add(item);
            return Ply.TplPrimitives.zero;
        }
        return Ply.TplPrimitives.zero;
    }

    /// <summary>
    /// Tuple counterpart of ForEachMessage: MoveNext gates each pass, and TupleLoopItem handles the
    /// current pair. An empty input skips the body entirely.
    /// </summary>
    internal static Ply<Unit> ForEachTupleMessage<TMessageId>(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> fetcher, AttachmentsFilter filter, List<Tuple<TMessageId, DateTime>> results, IEnumerator<Tuple<TMessageId, DateTime>> enumerator)
    {
        return TplPrimitives.whileLoop(new MailUtilities.TupleEnumeratorMoveNext<TMessageId>(enumerator), new MailUtilities.TupleLoopItem<TMessageId>(token, fetcher, filter, results, enumerator));
    }

    /// <summary>
    /// Filters id/DateTime pairs. The id is already the fetcher's type, so there is no getId
    /// mapping, and the DateTime travels untouched into the kept tuples. The attribute records four
    /// curried arguments.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
    internal static Task<Tuple<TMessageId, DateTime>[]> FilterTupleArrayAsync<TMessageId>(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> fetcher, AttachmentsFilter filter, Tuple<TMessageId, DateTime>[] messages)
    {
        return TplPrimitives.runAsTask<Tuple<TMessageId, DateTime>[]>(new MailUtilities.TupleArrayFilter<TMessageId>(token, fetcher, filter, messages));
    }

    /// <summary>
    /// Loop body for the tuple walk. It reads Current when whileLoop invokes it, which happens only
    /// after MoveNext returned true, so it is never used before the first element or after the
    /// last.
    /// </summary>
    [Serializable]
    internal sealed class TupleLoopItem<TMessageId> : FSharpFunc<Unit, Ply<Unit>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Threading.CancellationToken Token;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IMessageFetcher<TMessageId> Source;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AttachmentsFilter Filter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public List<Tuple<TMessageId, DateTime>> Tuples;
        /// <summary>
        /// Must be the same instance TupleEnumeratorMoveNext advances, or Current would not match
        /// the element just moved to.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<Tuple<TMessageId, DateTime>> Enumerator;

        [DebuggerNonUserCode]
        internal TupleLoopItem(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> source, AttachmentsFilter filter, List<Tuple<TMessageId, DateTime>> tuples, IEnumerator<Tuple<TMessageId, DateTime>> enumerator)
        {
            this.Token = token;
            this.Source = source;
            this.Filter = filter;
            this.Tuples = tuples;
            this.Enumerator = enumerator;
        }

        public override Ply<Unit> Invoke(Unit unit)
        {
            return MailUtilities.ProcessTupleMessage<TMessageId>(this.Token, this.Source, this.Filter, this.Tuples, this.Enumerator.Current);
        }
    }

    /// <summary>
    /// Final step of MessageArrayFilter: copies the collected list into a fresh array once the
    /// guarded loop has finished.
    /// </summary>
    [Serializable]
    internal sealed class ListToArrayStep<TMessage> : FSharpFunc<Unit, Ply<TMessage[]>>
    {
        public List<TMessage> Items;

        [DebuggerNonUserCode]
        internal ListToArrayStep(List<TMessage> items)
        {
            this.Items = items;
        }

        public override Ply<TMessage[]> Invoke(Unit unit)
        {
            // Wrapping the value directly in a Ply completes this step synchronously; an empty
            // list gives an empty array, not null.
            return new Ply<TMessage[]>(this.Items.ToArray());
        }
    }

    [Serializable]
    internal sealed partial class AwaitBoolContinuation : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Function that receives the bool result, stored alongside the awaiter of the
        /// Task&lt;bool&gt; that produces it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<bool, Ply<bool>> Continuation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<bool> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitBoolContinuation(FSharpFunc<bool, Ply<bool>> continuation, System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter)
        {
            this.Continuation = continuation;
            this.Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class FilterMessageState<TMessageId> : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Token, fetcher and filter stored with the message id they apply to.
        /// </summary>
        public System.Threading.CancellationToken Token;
        public IMessageFetcher<TMessageId> Source;
        public AttachmentsFilter Filter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TMessageId Message;

        [DebuggerNonUserCode]
        internal FilterMessageState(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> source, AttachmentsFilter filter, TMessageId message)
        {
            this.Token = token;
            this.Source = source;
            this.Filter = filter;
            this.Message = message;
        }
    }

    [Serializable]
    internal sealed partial class TupleAddContinuation<TMessageId> : FSharpFunc<Unit, Ply<Unit>>
    {
        /// <summary>
        /// Shared result list and candidate tuple, kept with the awaiter of the bool task that
        /// decides inclusion; AddTupleIfTrue takes the same list, tuple and a bool.
        /// </summary>
        public List<Tuple<TMessageId, DateTime>> Tuples;
        public Tuple<TMessageId, DateTime> Tuple;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<bool> Awaiter;

        [DebuggerNonUserCode]
        internal TupleAddContinuation(List<Tuple<TMessageId, DateTime>> tuples, Tuple<TMessageId, DateTime> tuple, System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter)
        {
            this.Tuples = tuples;
            this.Tuple = tuple;
            this.Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Protected body of the tuple tryFinally. It runs the whole ForEachTupleMessage loop, so the
    /// finally step is reached only once the loop completes or faults.
    /// </summary>
    [Serializable]
    internal sealed class TupleEnumerationStep<TMessageId> : FSharpFunc<Unit, Ply<Unit>>
    {
        public System.Threading.CancellationToken Token;
        public IMessageFetcher<TMessageId> Source;
        public AttachmentsFilter Filter;
        public List<Tuple<TMessageId, DateTime>> Tuples;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<Tuple<TMessageId, DateTime>> Enumerator;

        [DebuggerNonUserCode]
        internal TupleEnumerationStep(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> source, AttachmentsFilter filter, List<Tuple<TMessageId, DateTime>> tuples, IEnumerator<Tuple<TMessageId, DateTime>> enumerator)
        {
            this.Token = token;
            this.Source = source;
            this.Filter = filter;
            this.Tuples = tuples;
            this.Enumerator = enumerator;
        }

        public override Ply<Unit> Invoke(Unit unit)
        {
            return MailUtilities.ForEachTupleMessage<TMessageId>(this.Token, this.Source, this.Filter, this.Tuples, this.Enumerator);
        }
    }

    [Serializable]
    internal sealed partial class BoolAwaiterHolder : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Awaiter of a pending Task&lt;bool&gt;, stored as given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<bool> Awaiter;

        [DebuggerNonUserCode]
        internal BoolAwaiterHolder(System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class AwaitBoolInvert : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Function for the bool result, stored with the awaiter of the task producing it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<bool, Ply<bool>> Continuation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<bool> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitBoolInvert(FSharpFunc<bool, Ply<bool>> continuation, System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter)
        {
            this.Continuation = continuation;
            this.Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class EnumeratorDisposer<TMessage> : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Same enumerator instance that MessageArrayFilter passes to the loop; this object is the
        /// finally part of that tryFinally.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<TMessage> Enumerator;

        [DebuggerNonUserCode]
        internal EnumeratorDisposer(IEnumerator<TMessage> enumerator)
        {
            this.Enumerator = enumerator;
        }
    }

    [Serializable]
    internal sealed partial class MessageCheckStep<TMessageId> : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Token and fetcher stored with one message id.
        /// </summary>
        public System.Threading.CancellationToken Token;
        public IMessageFetcher<TMessageId> Source;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TMessageId Message;

        [DebuggerNonUserCode]
        internal MessageCheckStep(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> source, TMessageId message)
        {
            this.Token = token;
            this.Source = source;
            this.Message = message;
        }
    }

    /// <summary>
    /// Runs the tuple filter: builds the result list, shares one enumerator between loop and
    /// disposer, then converts the list to an array.
    /// </summary>
    [Serializable]
    internal sealed class TupleArrayFilter<TMessageId> : FSharpFunc<Unit, Ply<Tuple<TMessageId, DateTime>[]>>
    {
        public System.Threading.CancellationToken Token;
        public IMessageFetcher<TMessageId> Source;
        public AttachmentsFilter Filter;
        public Tuple<TMessageId, DateTime>[] Tuples;

        [DebuggerNonUserCode]
        internal TupleArrayFilter(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> source, AttachmentsFilter filter, Tuple<TMessageId, DateTime>[] tuples)
        {
            this.Token = token;
            this.Source = source;
            this.Filter = filter;
            this.Tuples = tuples;
        }

        public override Ply<Tuple<TMessageId, DateTime>[]> Invoke(Unit unit)
        {
            // Capacity equals the input length, the most that can be kept, so adds never regrow
            // the list; an empty input gives capacity zero.
            List<Tuple<TMessageId, DateTime>> results = new List<Tuple<TMessageId, DateTime>>(this.Tuples.Length);
            // Viewing the array as IEnumerable yields an IEnumerator<T> that the loop condition,
            // the body and the disposer can all share.
            IEnumerable<Tuple<TMessageId, DateTime>> sequence = this.Tuples;
            IEnumerator<Tuple<TMessageId, DateTime>> enumerator = sequence.GetEnumerator();
            // combine runs the guarded loop first and TupleListToArray only afterwards. As a
            // result, the array is built after every element has been processed and the finally
            // step has run.
            return TplPrimitives.combine<Tuple<TMessageId, DateTime>[]>(TplPrimitives.tryFinally<Unit>(new MailUtilities.TupleEnumerationStep<TMessageId>(this.Token, this.Source, this.Filter, results, enumerator), new MailUtilities.TupleEnumeratorDisposer<TMessageId>(enumerator)), new MailUtilities.TupleListToArray<TMessageId>(results));
        }
    }

    [Serializable]
    internal sealed partial class MessageFlagStep<TMessageId> : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Token and fetcher stored with the message id they refer to.
        /// </summary>
        public System.Threading.CancellationToken Token;
        public IMessageFetcher<TMessageId> Source;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TMessageId Message;

        [DebuggerNonUserCode]
        internal MessageFlagStep(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> source, TMessageId message)
        {
            this.Token = token;
            this.Source = source;
            this.Message = message;
        }
    }

    [Serializable]
    internal sealed partial class MessageFlagCheck<TMessageId> : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Token, fetcher and message id stored as given by the constructor.
        /// </summary>
        public System.Threading.CancellationToken Token;
        public IMessageFetcher<TMessageId> Source;
        public TMessageId Message;

        [DebuggerNonUserCode]
        internal MessageFlagCheck(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> source, TMessageId message)
        {
            this.Token = token;
            this.Source = source;
            this.Message = message;
        }
    }

    /// <summary>
    /// Protected body of MessageArrayFilter's tryFinally: runs the whole ForEachMessage loop over
    /// the shared enumerator and list.
    /// </summary>
    [Serializable]
    internal sealed class MessageLoopStep<TMessage, TMessageId> : FSharpFunc<Unit, Ply<Unit>>
    {
        public System.Threading.CancellationToken Token;
        public FSharpFunc<TMessage, TMessageId> Transform;
        public IMessageFetcher<TMessageId> Source;
        public AttachmentsFilter Filter;
        public List<TMessage> Messages;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<TMessage> Enumerator;

        [DebuggerNonUserCode]
        internal MessageLoopStep(System.Threading.CancellationToken token, FSharpFunc<TMessage, TMessageId> transform, IMessageFetcher<TMessageId> source, AttachmentsFilter filter, List<TMessage> messages, IEnumerator<TMessage> enumerator)
        {
            this.Token = token;
            this.Transform = transform;
            this.Source = source;
            this.Filter = filter;
            this.Messages = messages;
            this.Enumerator = enumerator;
        }

        public override Ply<Unit> Invoke(Unit unit)
        {
            return MailUtilities.ForEachMessage<TMessage, TMessageId>(this.Token, this.Transform, this.Source, this.Filter, this.Messages, this.Enumerator);
        }
    }

    [Serializable]
    internal sealed partial class AwaitBoolHolder : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Awaiter of a Task&lt;bool&gt;, stored as given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<bool> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitBoolHolder(System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class TupleEnumeratorDisposer<TMessageId> : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Enumerator handed in by TupleArrayFilter as the finally part of its tryFinally; it is
        /// the instance the tuple loop advances.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<Tuple<TMessageId, DateTime>> Enumerator;

        [DebuggerNonUserCode]
        internal TupleEnumeratorDisposer(IEnumerator<Tuple<TMessageId, DateTime>> enumerator)
        {
            this.Enumerator = enumerator;
        }
    }

    [Serializable]
    internal sealed partial class AwaitBoolCarrier : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Awaiter of a Task&lt;bool&gt;, stored as given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<bool> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitBoolCarrier(System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Stateless function object that negates a bool into a completed Ply; the shared Instance
    /// means no new object per use.
    /// </summary>
    [Serializable]
    internal sealed class NegateBoolSingleton : FSharpFunc<bool, Ply<bool>>
    {
        [DebuggerNonUserCode]
        internal NegateBoolSingleton()
        {
        }

        internal static readonly MailUtilities.NegateBoolSingleton Instance = new MailUtilities.NegateBoolSingleton();

        public override Ply<bool> Invoke(bool value)
        {
            return TplPrimitives.ret<bool>(!value);
        }
    }

    /// <summary>
    /// Loop condition: each call advances the enumerator by one element, so whileLoop must call it
    /// exactly once per pass. For an array it returns false after the last element.
    /// </summary>
    [Serializable]
    internal sealed class EnumeratorMoveNext<TMessage> : FSharpFunc<Unit, bool>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<TMessage> Enumerator;

        [DebuggerNonUserCode]
        internal EnumeratorMoveNext(IEnumerator<TMessage> enumerator)
        {
            this.Enumerator = enumerator;
        }

        public override bool Invoke(Unit unit)
        {
            return this.Enumerator.MoveNext();
        }
    }

    [Serializable]
    internal sealed partial class AwaitBoolWrapper : FSharpFunc<Unit, Ply<bool>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<bool> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitBoolWrapper(System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Tuple loop condition, with the same rule: one MoveNext per pass, false once the array is
    /// exhausted.
    /// </summary>
    [Serializable]
    internal sealed class TupleEnumeratorMoveNext<TMessageId> : FSharpFunc<Unit, bool>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<Tuple<TMessageId, DateTime>> Enumerator;

        [DebuggerNonUserCode]
        internal TupleEnumeratorMoveNext(IEnumerator<Tuple<TMessageId, DateTime>> enumerator)
        {
            this.Enumerator = enumerator;
        }

        public override bool Invoke(Unit unit)
        {
            return this.Enumerator.MoveNext();
        }
    }

    [Serializable]
    internal sealed partial class MessageAddContinuation<TMessage> : FSharpFunc<Unit, Ply<Unit>>
    {
        /// <summary>
        /// Result list and candidate message, stored with the awaiter of the bool task that decides
        /// inclusion; AddIfTrue takes the same list, message and a bool.
        /// </summary>
        public List<TMessage> Messages;
        public TMessage Message;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<bool> Awaiter;

        [DebuggerNonUserCode]
        internal MessageAddContinuation(List<TMessage> messages, TMessage message, System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter)
        {
            this.Messages = messages;
            this.Message = message;
            this.Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class MessageCheckCarrier<TMessageId> : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Token, fetcher and message id stored as given.
        /// </summary>
        public System.Threading.CancellationToken Token;
        public IMessageFetcher<TMessageId> Source;
        public TMessageId Message;

        [DebuggerNonUserCode]
        internal MessageCheckCarrier(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> source, TMessageId message)
        {
            this.Token = token;
            this.Source = source;
            this.Message = message;
        }
    }

    /// <summary>
    /// Loop body for messages. It passes the current element itself, not its id, to ProcessMessage
    /// together with the getId function (Transform), the fetcher, the filter and the shared result
    /// list.
    /// </summary>
    [Serializable]
    internal sealed class MessageLoopItem<TMessage, TMessageId> : FSharpFunc<Unit, Ply<Unit>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Threading.CancellationToken Token;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<TMessage, TMessageId> Transform;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IMessageFetcher<TMessageId> Source;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AttachmentsFilter Filter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public List<TMessage> Messages;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<TMessage> Enumerator;

        [DebuggerNonUserCode]
        internal MessageLoopItem(System.Threading.CancellationToken token, FSharpFunc<TMessage, TMessageId> transform, IMessageFetcher<TMessageId> source, AttachmentsFilter filter, List<TMessage> messages, IEnumerator<TMessage> enumerator)
        {
            this.Token = token;
            this.Transform = transform;
            this.Source = source;
            this.Filter = filter;
            this.Messages = messages;
            this.Enumerator = enumerator;
        }

        public override Ply<Unit> Invoke(Unit unit)
        {
            // Current is valid here because whileLoop invokes this body only after MoveNext
            // returned true.
            return MailUtilities.ProcessMessage<TMessage, TMessageId>(this.Token, this.Transform, this.Source, this.Filter, this.Messages, this.Enumerator.Current);
        }
    }

    [Serializable]
    internal sealed partial class AwaitBoolCarrierTwo : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Awaiter of a Task&lt;bool&gt;, stored as given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<bool> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitBoolCarrierTwo(System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class MessageFilterCheck<TMessageId> : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Token, fetcher and filter stored with one message id.
        /// </summary>
        public System.Threading.CancellationToken Token;
        public IMessageFetcher<TMessageId> Source;
        public AttachmentsFilter Filter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TMessageId Message;

        [DebuggerNonUserCode]
        internal MessageFilterCheck(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> source, AttachmentsFilter filter, TMessageId message)
        {
            this.Token = token;
            this.Source = source;
            this.Filter = filter;
            this.Message = message;
        }
    }

    [Serializable]
    internal sealed partial class MessageAllowedCheck<TMessageId> : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// State for IsMessageIncludedAsync; runAsTask invokes this object to produce the bool for
        /// Message.
        /// </summary>
        public System.Threading.CancellationToken Token;
        public IMessageFetcher<TMessageId> Source;
        public AttachmentsFilter Filter;
        public TMessageId Message;

        [DebuggerNonUserCode]
        internal MessageAllowedCheck(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> source, AttachmentsFilter filter, TMessageId message)
        {
            this.Token = token;
            this.Source = source;
            this.Filter = filter;
            this.Message = message;
        }
    }

    /// <summary>
    /// Second stateless negation object, shared through its Instance field: true becomes a
    /// completed Ply of false.
    /// </summary>
    [Serializable]
    internal sealed class NegateBoolSingletonAlt : FSharpFunc<bool, Ply<bool>>
    {
        [DebuggerNonUserCode]
        internal NegateBoolSingletonAlt()
        {
        }

        internal static readonly MailUtilities.NegateBoolSingletonAlt Instance = new MailUtilities.NegateBoolSingletonAlt();

        public override Ply<bool> Invoke(bool value)
        {
            return TplPrimitives.ret<bool>(!value);
        }
    }

    [Serializable]
    internal sealed partial class MessageFlagCheckAlt<TMessageId> : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Token and fetcher stored with one message id.
        /// </summary>
        public System.Threading.CancellationToken Token;
        public IMessageFetcher<TMessageId> Source;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TMessageId Message;

        [DebuggerNonUserCode]
        internal MessageFlagCheckAlt(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> source, TMessageId message)
        {
            this.Token = token;
            this.Source = source;
            this.Message = message;
        }
    }

    /// <summary>
    /// Final step of TupleArrayFilter: copies the kept pairs into a new array after the guarded
    /// loop.
    /// </summary>
    [Serializable]
    internal sealed class TupleListToArray<TMessageId> : FSharpFunc<Unit, Ply<Tuple<TMessageId, DateTime>[]>>
    {
        public List<Tuple<TMessageId, DateTime>> Tuples;

        [DebuggerNonUserCode]
        internal TupleListToArray(List<Tuple<TMessageId, DateTime>> tuples)
        {
            this.Tuples = tuples;
        }

        public override Ply<Tuple<TMessageId, DateTime>[]> Invoke(Unit unit)
        {
            return new Ply<Tuple<TMessageId, DateTime>[]>(this.Tuples.ToArray());
        }
    }

    [Serializable]
    internal sealed partial class MessageFlagProbe<TMessageId> : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Token and fetcher stored with the message id they refer to.
        /// </summary>
        public System.Threading.CancellationToken Token;
        public IMessageFetcher<TMessageId> Source;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TMessageId Message;

        [DebuggerNonUserCode]
        internal MessageFlagProbe(System.Threading.CancellationToken token, IMessageFetcher<TMessageId> source, TMessageId message)
        {
            this.Token = token;
            this.Source = source;
            this.Message = message;
        }
    }

    [Serializable]
    internal sealed partial class AwaitBoolHolderAlt : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Awaiter of a Task&lt;bool&gt;, stored as given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<bool> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitBoolHolderAlt(System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class AwaitBoolHolderTwo : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Awaiter of a Task&lt;bool&gt;, stored as given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<bool> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitBoolHolderTwo(System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Runs the message filter: builds the result list, shares one enumerator between loop and
    /// disposer, then converts the list to an array.
    /// </summary>
    [Serializable]
    internal sealed class MessageArrayFilter<TMessage, TMessageId> : FSharpFunc<Unit, Ply<TMessage[]>>
    {
        public System.Threading.CancellationToken Token;
        public FSharpFunc<TMessage, TMessageId> Transform;
        public IMessageFetcher<TMessageId> Source;
        public AttachmentsFilter Filter;
        public TMessage[] Messages;

        [DebuggerNonUserCode]
        internal MessageArrayFilter(System.Threading.CancellationToken token, FSharpFunc<TMessage, TMessageId> transform, IMessageFetcher<TMessageId> source, AttachmentsFilter filter, TMessage[] messages)
        {
            this.Token = token;
            this.Transform = transform;
            this.Source = source;
            this.Filter = filter;
            this.Messages = messages;
        }

        public override Ply<TMessage[]> Invoke(Unit unit)
        {
            // Capacity equals the input length, the most that can be kept, so the list never
            // regrows while elements are added.
            List<TMessage> results = new List<TMessage>(this.Messages.Length);
            // Viewing the array as IEnumerable gives an enumerator object that the condition, the
            // body and the disposer share by reference.
            IEnumerable<TMessage> sequence = this.Messages;
            IEnumerator<TMessage> enumerator = sequence.GetEnumerator();
            // combine sequences the guarded loop before ListToArrayStep, so the returned array
            // reflects every element the loop processed and is produced only after the finally
            // step has run.
            return TplPrimitives.combine<TMessage[]>(TplPrimitives.tryFinally<Unit>(new MailUtilities.MessageLoopStep<TMessage, TMessageId>(this.Token, this.Transform, this.Source, this.Filter, results, enumerator), new MailUtilities.EnumeratorDisposer<TMessage>(enumerator)), new MailUtilities.ListToArrayStep<TMessage>(results));
        }
    }
}
