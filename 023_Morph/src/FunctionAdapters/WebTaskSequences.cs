/*
 * Enumerates a web-task collection's aggregated tasks lazily and filters them. WebTaskIdSequence
 * yields every task paired with its web-task id, and ExternalIdSequence yields only tasks that
 * carry a gateway FQN, paired with the external id. Both walk webTaskAggregated as a state
 * machine: pc is 0 before the start, 1 or 2 while the enumerator is open, and 3 when finished.
 * GenerateNext produces one item per call, Close releases the enumerator early, and CheckClose
 * says whether that is still needed. ProjectPathFilter keeps the tasks of one project path, and
 * ExcludeWebTaskFilter drops one task id.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.Models;

namespace FunctionAdapters
{
    static partial class WebTaskSequences
    {
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed partial class WebTaskIdSequence : GeneratedSequenceBase<Tuple<WebTaskId, WebTaskAggregated>>
        {
            /// <summary>
            /// The collection being walked; GetFreshEnumerator hands it to each new enumeration.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebTasksCollection @this;
            /// <summary>
            /// The enumerator over webTaskAggregated is created on the first GenerateNext call,
            /// then disposed and set to null once the sequence ends.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<WebTaskAggregated> @enum;
            /// <summary>
            /// The state runs 0 for not started, 1 for enumerator just obtained, 2 for an item
            /// yielded, and 3 for finished.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int pc;
            /// <summary>
            /// Holds the pair from the latest successful GenerateNext for LastGenerated to read,
            /// and is reset to null at the end.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<WebTaskId, WebTaskAggregated> current;
            
            /// <summary>
            /// Returns 1 after storing the next pair in current and 0 when no items remain. Any
            /// call after the end keeps returning 0.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<Tuple<WebTaskId, WebTaskAggregated>> next)
            {
                // The sequence is already finished, so there is nothing to yield and no enumerator
                // left to dispose.
                if (this.pc == 3)
                {
                    this.current = null;
                    return 0;
                }

                if (this.pc != 1)
                {
                    if (this.pc != 2)
                    {
                        // The enumerator is created only in state 0; in state 2 the open one
                        // continues from where it stopped.
                        this.@enum = ((IEnumerable<WebTaskAggregated>)this.@this.webTaskAggregated).GetEnumerator();
                        this.pc = 1;
                    }

                    if (this.@enum.MoveNext())
                    {
                        WebTaskAggregated a = this.@enum.Current;
                        this.pc = 2;
                        // Each task is paired with its web task's id. For example, a collection of
                        // three tasks yields three tuples in its enumerator's order, and the
                        // fourth call returns 0.
                        this.current = new Tuple<WebTaskId, WebTaskAggregated>(a.webTask.id, a);
                        return 1;
                    }
                }

                // pc becomes 3 before disposal, so later calls and Close treat the sequence as
                // finished even if Dispose throws.
                this.pc = 3;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<WebTaskAggregated>>(this.@enum);
                this.@enum = null;
                this.pc = 3;
                this.current = null;
                return 0;
            }

            /// <summary>
            /// Ends the enumeration early. Because pc is set to 3 before Dispose, the loop runs
            /// once even if Dispose throws, and the caught exception is rethrown after the loop.
            /// </summary>
            public override void Close()
            {
                Exception ex = null;
                while (this.pc != 3)
                {
                    try
                    {
                        // In state 0 no enumerator was ever created, so there is nothing to
                        // dispose.
                        if (this.pc != 0)
                        {
                            this.pc = 3;
                            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<WebTaskAggregated>>(this.@enum);
                        }

                        this.pc = 3;
                        this.current = null;
                    }
                    catch (Exception ex2)
                    {
                        // A thrown object that is not an Exception arrives wrapped, so the inner
                        // value is taken out before it is rethrown.
                        RuntimeWrappedException wrapped = ex2 as RuntimeWrappedException;
                        ex = wrapped != null ? (Exception)wrapped.WrappedException : ex2;
                    }
                }

                if (ex != null)
                    throw ex;
            }

            public override bool CheckClose
            {
                get
                {
                    // Returns true only in states 1 and 2, where an enumerator is open. Before the
                    // start or after the end, nothing needs releasing.
                    switch (this.pc)
                    {
                        case 0:
                        case 3:
                            return false;
                        default:
                            return true;
                    }
                }
            }

            [DebuggerNonUserCode]
            public override Tuple<WebTaskId, WebTaskAggregated> LastGenerated
            {
                get { return this.current; }
            }

            [DebuggerNonUserCode]
            public override IEnumerator<Tuple<WebTaskId, WebTaskAggregated>> GetFreshEnumerator()
            {
                // Each new enumeration gets its own object over the same collection, so separate
                // enumerations keep separate positions.
                return new WebTaskIdSequence(this.@this, null, 0, null);
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed partial class ExternalIdSequence : GeneratedSequenceBase<Tuple<string, WebTaskAggregated>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebTasksCollection @this;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<WebTaskAggregated> @enum;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int pc;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<string, WebTaskAggregated> current;
            
            /// <summary>
            /// Works like WebTaskIdSequence.GenerateNext, except that the loop passes over tasks
            /// without a gateway FQN. For example, with tasks A, B and C where only B lacks one,
            /// the first two calls yield A and C with their external ids and the third returns 0.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<Tuple<string, WebTaskAggregated>> next)
            {
                if (this.pc == 3)
                {
                    this.current = null;
                    return 0;
                }

                if (this.pc != 1)
                {
                    if (this.pc != 2)
                    {
                        this.@enum = ((IEnumerable<WebTaskAggregated>)this.@this.webTaskAggregated).GetEnumerator();
                        this.pc = 1;
                    }

                    while (this.@enum.MoveNext())
                    {
                        WebTaskAggregated a = this.@enum.Current;
                        FSharpOption<GatewayWebTaskFqn> fqd = a.webTaskFqn;
                        // A null option is None, so that task has no external id and is skipped
                        // without yielding.
                        if (fqd != null)
                        {
                            GatewayWebTaskFqn fqdValue = fqd.Value;
                            this.pc = 2;
                            this.current = new Tuple<string, WebTaskAggregated>(fqdValue.externalWebTaskId, a);
                            return 1;
                        }
                    }
                }

                // The loop ran out of tasks, so the sequence ends the same way as
                // WebTaskIdSequence: pc is set to 3, and the enumerator is disposed and cleared.
                this.pc = 3;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<WebTaskAggregated>>(this.@enum);
                this.@enum = null;
                this.pc = 3;
                this.current = null;
                return 0;
            }

            public override void Close()
            {
                Exception ex = null;
                while (this.pc != 3)
                {
                    try
                    {
                        if (this.pc != 0)
                        {
                            this.pc = 3;
                            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<WebTaskAggregated>>(this.@enum);
                        }

                        this.pc = 3;
                        this.current = null;
                    }
                    catch (Exception ex2)
                    {
                        RuntimeWrappedException wrapped = ex2 as RuntimeWrappedException;
                        ex = wrapped != null ? (Exception)wrapped.WrappedException : ex2;
                    }
                }

                if (ex != null)
                    throw ex;
            }

            public override bool CheckClose
            {
                get
                {
                    // As in WebTaskIdSequence, only states 1 and 2 hold an open enumerator for
                    // Close to release.
                    switch (this.pc)
                    {
                        case 0:
                        case 3:
                            return false;
                        default:
                            return true;
                    }
                }
            }

            [DebuggerNonUserCode]
            public override Tuple<string, WebTaskAggregated> LastGenerated
            {
                get { return this.current; }
            }

            [DebuggerNonUserCode]
            public override IEnumerator<Tuple<string, WebTaskAggregated>> GetFreshEnumerator()
            {
                return new ExternalIdSequence(this.@this, null, 0, null);
            }
        }

        [Serializable]
        internal sealed class ProjectPathFilter : FSharpFunc<WebTaskAggregated, bool>
        {
            public string normalizedProjectPath;

            [DebuggerNonUserCode]
            internal ProjectPathFilter(string normalizedProjectPath)
            {
                this.normalizedProjectPath = normalizedProjectPath;
            }

            /// <summary>
            /// A task with no project path never matches. Otherwise the comparison is ordinal and
            /// case-sensitive, so the stored path must already be in the same form as
            /// normalizedProjectPath.
            /// </summary>
            public override bool Invoke(WebTaskAggregated item)
            {
                if (item.webTask.project.projectPath != null)
                    return string.Equals(item.webTask.project.projectPath.Value, normalizedProjectPath);
                return false;
            }
        }

        [Serializable]
        internal sealed class ExcludeWebTaskFilter : FSharpFunc<WebTaskAggregated, bool>
        {
            public WebTaskId except;

            [DebuggerNonUserCode]
            internal ExcludeWebTaskFilter(WebTaskId except)
            {
                this.except = except;
            }

            public override bool Invoke(WebTaskAggregated item)
            {
                WebTaskId id = item.webTask.id;
                // Compares through F# generic equality rather than by reference, so the result is
                // true for every task except the one whose id equals except.
                return !id.Equals(except, LanguagePrimitives.GenericEqualityComparer);
            }
        }
    }
}
