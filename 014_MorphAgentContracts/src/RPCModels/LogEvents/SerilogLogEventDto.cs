/*
 * A log event in transport form: level, optional exception details, rendered message, message
 * template text, optional timestamp, and properties as name and value strings.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.LogEvents
{
    [ProtoContract]
    public class SerilogLogEventDto
    {
        [ProtoMember(1)]
        public LogEventLevelDto LogEventLevel
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public ExceptionDataDto Exception
        {
            get;
            set;
        }

        [ProtoMember(3)]
        public string RenderedMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a missing timestamp stays null after deserialization instead of turning
        /// into a default date.
        /// </summary>
        [ProtoMember(4)]
        public DateTime? Timestamp
        {
            get;
            set;
        }

        [ProtoMember(5)]
        public string MessageTemplateText
        {
            get;
            set;
        }

        /// <summary>
        /// Starts empty, so an event without properties deserializes with an empty array rather
        /// than null.
        /// </summary>
        [ProtoMember(6)]
        public EventPropertyDto[] Properties
        {
            get;
            set;
        } = Array.Empty<EventPropertyDto>();
    }
}
