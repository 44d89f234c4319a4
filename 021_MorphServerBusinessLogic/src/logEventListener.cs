/*
 * Forwards log events from an F# IHasOnLogEvent source into LoggerAdapter and puts the source's
 * name in front of each message.
 */
using Microsoft.FSharp.Control;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic
{
    public class LogEventListener
    {
        private readonly Proxy.LoggerAdapter logger;

        public LogEventListener(Proxy.LoggerAdapter logger) => this.logger = logger;

        public void Subscribe(string name, IHasOnLogEvent ihasOnLogEvent)
        {
            var x = new FSharpHandler<LogEventArgs>((s, e) =>
            {
                logger.Log(e.LogLevel, $"{name}: {e.Message}");
                // Events that are not Debug are logged again at Debug: Warning "x" from "sched"
                // gives "sched: x" at Warning and again at Debug. Subscribing the same source
                // twice logs each event twice.
                if (e.LogLevel != LogRecordType.Debug)
                    logger.Log(LogRecordType.Debug, $"{name}: {e.Message}");

            });

            ihasOnLogEvent.OnLogEvent += x;
        }
    }
}
