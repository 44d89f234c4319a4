/*
 * Runs Sender.Send for one message as a task over a Gmail data connector, creating a GmailDriver
 * inside the deferred body and disposing it in a finally step whether the send completes or fails.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.GoogleApi.Gmail;
using Morph.CSContracts.DataConnectors;
using Morph.Engine.Email;
using Morph.Engine.Email.Gmail;

static partial class GmailEmailSender
{
    internal static Task<Unit> SendEmailAsync(
        CancellationToken ct,
        GmailDataConnector dataConnector,
        EmailMsg message)
    {
        var ply = Ply.TplPrimitives.runAsTask(FSharpFunc<Unit, Ply.Ply<Unit>>.FromConverter(_ =>
        {
            var driver = new GmailDriver(dataConnector);
            return Ply.TplPrimitives.tryFinally(
                FSharpFunc<Unit, Ply.Ply<Unit>>.FromConverter(__ => Sender.Send(ct, message, driver)),
                FSharpFunc<Unit, Unit>.FromConverter(__ =>
                {
                    driver.Dispose();
                    // The finally callback must yield a Unit, and null is how F# represents the
                    // unit value.
                    return null;
                }));
        }));

        return ply;
    }
}
