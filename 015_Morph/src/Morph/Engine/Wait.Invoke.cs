// The Invoke bodies of the wait action's closures declared in Wait.cs.
using Microsoft.FSharp.Core;
using System;
using System.Threading.Tasks;
using Ply;
using Morph.FSContracts;
using Morph.Engine.Types;

namespace Morph.Engine
{
    internal static partial class Wait {
        internal sealed partial class DelayStep {
            /// <summary>
            /// Waits the delay (in seconds) unless the run is cancelled, then finishes with the fields.
            /// </summary>
            public override Ply.Ply<ActionResult> Invoke(Unit unit) {
                System.Runtime.CompilerServices.TaskAwaiter awaiter = Task.Delay(TimeSpan.FromSeconds(delay.Value), context.CancellationToken).GetAwaiter();
                return Ply.TplPrimitives.Binder<ActionResult>.Await<System.Runtime.CompilerServices.TaskAwaiter, Unit>(ref awaiter, new AwaitDelay(fields, awaiter));
            }
        }
        internal sealed partial class AwaitDelay {
            public override Ply.Ply<ActionResult> Invoke(Unit unit) {
                awaiter.GetResult();
                return Result(fields, null);
            }
        }
    }
}
