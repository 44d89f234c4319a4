/*
 * Wraps a web request driver as an F# function value that runs one request synchronously and
 * returns its fields, using the evaluation context for iteration counting and cancellation.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core.CompilerServices;

namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class WebRequest
    {
        [Serializable]
        internal sealed class ExecuteRequest : FSharpFunc<Morph.DataDrivers.WebRequests.WebRequest, Field[]>
        {
            public EvaluationContext context;

            public Morph.DataDrivers.WebRequests.WebRequestDriver driver;

            [DebuggerNonUserCode]
            internal ExecuteRequest(EvaluationContext context, Morph.DataDrivers.WebRequests.WebRequestDriver driver)
            {
                this.context = context;
                this.driver = driver;
            }

            public override Field[]
               Invoke(Morph.DataDrivers.WebRequests.WebRequest x)
            {
                // The tick comes before the cancellation check, so a request is counted even when
                // cancellation then stops it.
                context.TickIteration();
                // Stops before the driver call starts if cancellation was already requested.
                context.CancellationToken.ThrowIfCancellationRequested();
                FSharpAsync<Field[]> t = FSharpAsync.AwaitTask(driver.Execute(x, context.CancellationToken));
                // Blocks the caller until the task finishes; a timeout of -1 means no time limit,
                // and the same token can also cancel the wait.
                return FSharpAsync.RunSynchronously(t, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
            }
        }
    }
}
