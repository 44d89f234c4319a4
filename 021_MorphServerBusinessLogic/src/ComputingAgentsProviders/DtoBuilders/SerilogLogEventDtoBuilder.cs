/*
 * Converts a Serilog LogEvent into an RPC DTO. The message is rendered with the optional format
 * provider, the timestamp is converted to UTC, and the exception and level are handled by their
 * own builders. Each event property is flattened into a name and string pair.
 */
using System;
using System.IO;
using System.Linq;
using Morph.AgentContracts.RPCModels.LogEvents;
using Serilog.Events;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class SerilogLogEventDtoBuilder
{
    public static SerilogLogEventDto ToDto(LogEvent model, IFormatProvider? formatProvider = null)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }
        
        // RenderedMessage has property values substituted into the template, while
        // MessageTemplateText keeps the raw template text, or null when there is no template.
        return new SerilogLogEventDto()
        {
            RenderedMessage = model.RenderMessage(formatProvider),
            Exception = ExceptionDataDtoBuilder.ToDtoNullable(model.Exception),
            Timestamp = model.Timestamp.UtcDateTime,
            LogEventLevel = LogEventLevelDtoBuilder.ToDto(model.Level),
            MessageTemplateText = model.MessageTemplate?.Text,
            Properties = model.Properties.Select(MapPropertyToDto).ToArray(),
        };
    }

    private static EventPropertyDto MapPropertyToDto(System.Collections.Generic.KeyValuePair<string, LogEventPropertyValue> arg)
    {
        // String scalars are copied directly so they skip Render, which writes strings wrapped in
        // quotes.
        if (arg.Value is ScalarValue {Value: string scalarValue})
        {
            return  new EventPropertyDto()
            {
                Name = arg.Key,
                Value = scalarValue
            };
        }
        
        // Every other value, such as numbers, sequences or structures, is written out as text
        // through Render.
        using var writer = new StringWriter();
        arg.Value!.Render(writer);

        return new EventPropertyDto()
        {
            Name = arg.Key,
            Value = writer.ToString()
        };
    }
}
