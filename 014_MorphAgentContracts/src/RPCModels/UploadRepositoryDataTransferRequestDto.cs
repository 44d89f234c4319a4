/*
 * Streams repository content as the message body, with the repository's Guid and last-updated time
 * sent in mandatory SOAP headers alongside it.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCModels
{
    [MessageContract]
    public class UploadRepositoryDataTransferRequestDto
    {
        [MessageHeader(MustUnderstand = true)]
        public Guid RepositoryId { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DateTime LastUpdated { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream Data { get; set; }
    }
}
