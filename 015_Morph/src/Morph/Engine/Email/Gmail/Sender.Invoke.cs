// The Invoke body of the closure declared in Sender.cs.
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Ply;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Gmail;

namespace Morph.Engine.Email.Gmail
{
    static partial class Sender
    {
        partial class DisposeDriver
        {
            /// <summary>
            /// The finally part of the driver's use block: disposes the driver when there is one.
            /// </summary>
            public override Unit Invoke(Unit unitVar)
            {
                if (disposable != null)
                    disposable.Dispose();
                return null;
            }
        }

        partial class SendMessage
        {
            /// <summary>
            /// Hands the message's fields and the attachment pairs to the driver.
            /// </summary>
            public override Ply<Unit> Invoke(Unit unitVar)
            {
                TaskAwaiter awaiter = driver.SendMessage(email.To, email.Cc, email.Bcc, email.subject, email.body, email.isBodyHtml, attachments, cancellationToken).GetAwaiter();
                return TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new SendMessageContinuation(awaiter));
            }
        }

        partial class SendMessageContinuation
        {
            public override Ply<Unit> Invoke(Unit unitVar)
            {
                awt.GetResult();
                return TplPrimitives.zero;
            }
        }
    }
}
