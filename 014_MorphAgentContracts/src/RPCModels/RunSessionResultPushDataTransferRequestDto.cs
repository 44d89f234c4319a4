/*
 * Streams run-session result data as the message body, with the target space name and table name
 * in mandatory headers that the receiver must process.
 */
using System.IO;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCModels
{
    [MessageContract]
    public class RunSessionResultPushDataTransferRequestDto
    {
        [MessageHeader(MustUnderstand = true)]
        public string SpaceName { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string TableName { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream Data { get; set; }
    }
}
