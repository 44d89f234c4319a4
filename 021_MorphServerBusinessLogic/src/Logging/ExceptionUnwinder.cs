using System.Text;
using Serilog.Core;
using Serilog.Events;

namespace Morph.Server.BusinessLogic.Logging
{
    /// <summary>
    /// Puts the exception of a log event, and its inner exceptions, into the event's properties as
    /// <c>UnwoundException</c>, the property the server sink's output template writes after the message.
    /// </summary>
    public class ExceptionUnwinder : ILogEventEnricher
    {
        public const string PropertyName = "UnwoundException";

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (logEvent.Exception == null)
                return;

            var text = new StringBuilder();
            Unwind(logEvent.Exception, 0, text);
            logEvent.AddPropertyIfAbsent(new LogEventProperty(PropertyName, new ScalarValue(text.ToString())));
        }

        // Each exception on its own line, its inner ones (all those of an aggregate) indented below it.
        private static void Unwind(Exception exception, int depth, StringBuilder text)
        {
            var indent = new string(' ', depth * 2);
            text.AppendLine();
            text.Append(indent).Append(exception.GetType().FullName).Append(": ").Append(exception.Message);
            if (!string.IsNullOrEmpty(exception.StackTrace))
            {
                foreach (var line in exception.StackTrace.Split(Environment.NewLine))
                {
                    text.AppendLine();
                    text.Append(indent).Append(line);
                }
            }

            if (exception is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                    Unwind(inner, depth + 1, text);
            }
            else if (exception.InnerException != null)
            {
                Unwind(exception.InnerException, depth + 1, text);
            }
        }
    }
}
