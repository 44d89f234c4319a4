/*
 * Turns the web request driver's asynchronous execution into a blocking F# function from a driver
 * request to result fields, bound to one evaluation context.
 */
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.WebRequests;
using Morph.FSContracts;
using DriverWebRequest = Morph.DataDrivers.WebRequests.WebRequest;

namespace Morph.Engine
{
    internal static partial class WebRequest
    {
        internal sealed class WebRequestExecutor : FSharpFunc<DriverWebRequest, Field[]>
        {
            public EvaluationContext context;
            public WebRequestDriver driver;

            internal WebRequestExecutor(EvaluationContext context, WebRequestDriver driver)
            {
                this.context = context;
                this.driver = driver;
            }

            public override Field[] Invoke(DriverWebRequest request)
            {
                // Counts each request as an iteration, then throws if cancellation was already
                // requested, before any request is sent.
                context.TickIteration();
                context.CancellationToken.ThrowIfCancellationRequested();
                FSharpAsync<Field[]> execution = FSharpAsync.AwaitTask<Field[]>(driver.Execute(request, context.CancellationToken));
                // A timeout of -1 means none; the thread blocks until the driver's task ends or
                // the token cancels it.
                return FSharpAsync.RunSynchronously<Field[]>(execution, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
            }
        }
    }
}
