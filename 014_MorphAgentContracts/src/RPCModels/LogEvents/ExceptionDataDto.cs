/*
 * Exception details for a log event: message, source, type name and stack trace, all as strings.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.LogEvents
{
    [ProtoContract]
    public class ExceptionDataDto
    {
        [ProtoMember(1)]
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Holds another ExceptionDataDto, so an inner exception chain travels as nested messages;
        /// a null inner exception ends the chain.
        /// </summary>
        [ProtoMember(2)]
        public ExceptionDataDto InnerException
        {
            get;
            set;
        }

        [ProtoMember(3)]
        public string Source
        {
            get;
            set;
        }

        [ProtoMember(4)]
        public string ExceptionType
        {
            get;
            set;
        }

        [ProtoMember(5)]
        public string StackTrace
        {
            get;
            set;
        }
    }
}
