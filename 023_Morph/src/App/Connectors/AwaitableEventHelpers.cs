/*
 * Turns an awaitable command whose result was never set into a failed one, and holds the state for
 * continuing after an awaited event. SetUnsetResultException acts only when the event is an
 * AwaitableCommandBase. AwaitEventContinuation keeps the event together with the TaskAwaiter it is
 * paired with.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using static Microsoft.FSharp.Core.PrintfModule;

namespace App.Connectors
{
    internal static partial class AwaitableEventHelpers
    {
        /// <summary>
        /// The unit argument is ignored, and both branches return an already completed Ply, so
        /// callers can chain this after other work whether or not the event was awaitable.
        /// </summary>
        internal static Ply.Ply<Unit> SetUnsetResultException<TEvent>(
          TEvent message,
          Unit _arg1
        )
          where TEvent : EventBase
        {
            object obj = message;
            AwaitableCommandBase awaitableCommandBase = obj as AwaitableCommandBase;
            if (awaitableCommandBase != null) {
                AwaitableCommandBase awaitableCommandBase1 = awaitableCommandBase;
                AwaitableCommandBase awaitableCommandBase2 = awaitableCommandBase1;
                // The event's runtime type name is filled into the format rather than TEvent's, so
                // a derived command reports its own type name.
                string format = "Result not set for %s%P() message";
                object[] objArr1 = new object[1];
                object[] objArr2 = objArr1;
                int index1 = 0;
                string PType = message.GetType().Name;
                objArr2[index1] = PType;
                PrintfFormat<string, Unit, string, string, string> printfFormat = new PrintfFormat<string, Unit, string, string, string>(format, objArr1, null);
                Exception exception = new Exception(PrintFormatToStringThen<string>(printfFormat));
                // Passes the failure to the command through its Try method, and the return value
                // is not checked.
                awaitableCommandBase2.TrySetException(exception);
                return Ply.TplPrimitives.zero;
            }
            return Ply.TplPrimitives.zero;
        }

        [Serializable]
        internal sealed partial class AwaitEventContinuation<TEvent> : FSharpFunc<Unit, Ply.Ply<Unit>> where TEvent : EventBase
        {
            /// <summary>
            /// The event, kept in the same object as Awaiter so that both travel together.
            /// </summary>
            public TEvent message;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter Awaiter;

            [DebuggerNonUserCode]
            internal AwaitEventContinuation(TEvent message,
              TaskAwaiter awt)
            {
                this.message = message;
                this.Awaiter = awt;
            }
        }
    }
}
