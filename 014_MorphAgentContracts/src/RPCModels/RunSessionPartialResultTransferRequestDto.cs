/*
 * Streams a partial run-session result as the message body, tagged by an Id sent in a mandatory
 * header.
 */
using System.IO;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCModels
{

    [MessageContract]
    public class RunSessionPartialResultTransferRequestDto
    {
        [MessageHeader(MustUnderstand = true)]
        public string Id { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream Data { get; set; }
    }
}
