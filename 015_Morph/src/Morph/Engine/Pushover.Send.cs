using System;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Pushover;
using Morph.Engine.Types;
using Morph.FSContracts;

namespace Morph.Engine
{
    internal static partial class Pushover
    {
        /// <summary>
        /// Composes the message (the first row of the input as "column: value" lines, or the parameterized text),
        /// sends it to the recipient with the title and priority, and once Pushover has answered gives the input
        /// fields on.
        /// </summary>
        internal static Ply.Ply<ActionResult> EvaluateSendPushoverMessageAction(EvaluationContext context, SendPushoverMessageAction action,
            int length, Field[] fields, ParameterCollection parameters, ModelMetaDataset input, PushoverDriver driver)
        {
            string message;
            if (action.ContentType == PushoverMessageContentType.ParameterizedText)
            {
                message = parameters.InsertInText(action.ParameterizedText);
            }
            else
            {
                var text = new StringBuilder();
                foreach (Field field in fields)
                {
                    text.Append(field.Name);
                    if (length > 0)
                    {
                        text.Append(": ").Append(field[0].Content);
                    }
                    text.AppendLine();
                }
                message = text.ToString();
            }
            string title = action.UseTitle ? action.Title.GetTextValue(parameters, input) : null;
            TaskAwaiter<string> awaiter = driver.SendMessage(action.Recipient.GetTextValue(parameters, input), title, message, action.Priority, context.CancellationToken).GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<string>, string>(ref awaiter, new SentContinuation(fields, awaiter));
        }

        [Serializable]
        internal sealed class SentContinuation : FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            public Field[] Fields;

            public TaskAwaiter<string> Awaiter;

            internal SentContinuation(Field[] fields, TaskAwaiter<string> awaiter)
            {
                Fields = fields;
                Awaiter = awaiter;
            }

            public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
            {
                return EmptyResult(Fields, Awaiter.GetResult());
            }
        }
    }
}
