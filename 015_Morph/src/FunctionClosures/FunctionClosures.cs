/*
 * Wraps small pieces of C# logic as F# function values for F# code that expects FSharpFunc
 * instances. Some adapt model objects: an optional Table cast, a model object's actions as a
 * sequence, and a parameter-name predicate. Four composer/applier pairs each rebuild a curried
 * two-argument function in two stages: the composer applies the wrapped function to the first
 * argument, and the applier forwards the second. A separate invoker holds a session manager and a
 * run session so the run can start later through one parameterless call.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.Engine.RunSession;

namespace FunctionClosures
{
    internal static class FSharpClosures
    {
        /// <summary>
        /// Turns a model object into an F# option of Table, so F# callers can match on Some/None
        /// instead of testing for null.
        /// </summary>
        internal sealed class TableOptionCast : FSharpFunc<ModelObject, FSharpOption<Table>>
        {
            internal TableOptionCast()
            {
            }

            public override FSharpOption<Table> Invoke(ModelObject modelObject)
            {
                var table = modelObject as Table;
                if (table != null)
                {
                    return FSharpOption<Table>.Some(table);
                }
                // A null FSharpOption is how F# represents None, so a non-Table object or a null
                // input both yield None.
                return null;
            }
        }

        internal sealed class ActionsSequence : FSharpFunc<ModelObject, IEnumerable<ActionBase>>
        {
            internal ActionsSequence()
            {
            }

            public override IEnumerable<ActionBase> Invoke(ModelObject modelObject)
            {
                // Actions is treated as an untyped IEnumerable; SeqModule.Cast gives a lazy
                // sequence that casts each element to ActionBase as it is enumerated, so a
                // non-ActionBase element fails only then.
                return SeqModule.Cast<ActionBase>((IEnumerable)modelObject.Actions);
            }
        }

        internal sealed class ParameterNameMatcher : FSharpFunc<Parameter, bool>
        {
            public string name;

            internal ParameterNameMatcher(string name)
            {
                this.name = name;
            }

            public override bool Invoke(Parameter parameter)
            {
                // The static string.Equals compares ordinally and case-sensitively, so "Width"
                // does not match "width"; two null names compare equal.
                return string.Equals(parameter.Name, name);
            }
        }

        /// <summary>
        /// Two-stage wrapper around a curried string -&gt; string -&gt; string function: Invoke(a)
        /// returns an applier, and applying that to b gives Partial.Invoke(a).Invoke(b).
        /// </summary>
        internal sealed class LeftStringComposer : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Partial;

            internal LeftStringComposer(FSharpFunc<string, FSharpFunc<string, string>> partial)
            {
                Partial = partial;
            }

            public override FSharpFunc<string, string> Invoke(string value)
            {
                // Partial runs once per first argument here, and every call on the returned
                // applier reuses its result.
                FSharpFunc<string, string> continuation = Partial.Invoke(value);
                return new RightStringApplier(continuation);
            }
        }

        internal sealed class RightStringApplier : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Continuation;

            internal RightStringApplier(FSharpFunc<string, string> continuation)
            {
                Continuation = continuation;
            }

            public override string Invoke(string value)
            {
                return Continuation.Invoke(value);
            }
        }

        /// <summary>
        /// Same two-stage flow as LeftStringComposer, ending in SecondStringApplier.
        /// </summary>
        internal sealed class SecondStringComposer : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Partial;

            internal SecondStringComposer(FSharpFunc<string, FSharpFunc<string, string>> partial)
            {
                Partial = partial;
            }

            public override FSharpFunc<string, string> Invoke(string value)
            {
                FSharpFunc<string, string> continuation = Partial.Invoke(value);
                return new SecondStringApplier(continuation);
            }
        }

        internal sealed class SecondStringApplier : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Continuation;

            internal SecondStringApplier(FSharpFunc<string, string> continuation)
            {
                Continuation = continuation;
            }

            public override string Invoke(string value)
            {
                return Continuation.Invoke(value);
            }
        }

        /// <summary>
        /// Variant whose second argument is a decimal: Invoke("x") then Invoke(2.5m) returns
        /// Partial.Invoke("x").Invoke(2.5m).
        /// </summary>
        internal sealed class DecimalStringComposer : FSharpFunc<string, FSharpFunc<decimal, string>>
        {
            public FSharpFunc<string, FSharpFunc<decimal, string>> Partial;

            internal DecimalStringComposer(FSharpFunc<string, FSharpFunc<decimal, string>> partial)
            {
                Partial = partial;
            }

            public override FSharpFunc<decimal, string> Invoke(string value)
            {
                FSharpFunc<decimal, string> continuation = Partial.Invoke(value);
                return new DecimalStringApplier(continuation);
            }
        }

        internal sealed class DecimalStringApplier : FSharpFunc<decimal, string>
        {
            public FSharpFunc<decimal, string> Continuation;

            internal DecimalStringApplier(FSharpFunc<decimal, string> continuation)
            {
                Continuation = continuation;
            }

            public override string Invoke(decimal value)
            {
                return Continuation.Invoke(value);
            }
        }

        /// <summary>
        /// Same flow again, ending in ThirdStringApplier.
        /// </summary>
        internal sealed class ThirdStringComposer : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Partial;

            internal ThirdStringComposer(FSharpFunc<string, FSharpFunc<string, string>> partial)
            {
                Partial = partial;
            }

            public override FSharpFunc<string, string> Invoke(string value)
            {
                FSharpFunc<string, string> continuation = Partial.Invoke(value);
                return new ThirdStringApplier(continuation);
            }
        }

        internal sealed class ThirdStringApplier : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Continuation;

            internal ThirdStringApplier(FSharpFunc<string, string> continuation)
            {
                Continuation = continuation;
            }

            public override string Invoke(string value)
            {
                return Continuation.Invoke(value);
            }
        }
    }

    internal static class RunSessionClosures
    {
        /// <summary>
        /// RunInSession passes the stored session to manager.Run; the fields are public, so
        /// whatever they hold at call time is what runs.
        /// </summary>
        internal sealed class RunSessionInvoker
        {
            public RunSessionManager manager;
            public Morph.Engine.RunSession.RunSession runSession;

            public RunSessionInvoker(RunSessionManager manager, Morph.Engine.RunSession.RunSession runSession)
            {
                this.manager = manager;
                this.runSession = runSession;
            }

            internal void RunInSession()
            {
                manager.Run(runSession);
            }
        }
    }
}
