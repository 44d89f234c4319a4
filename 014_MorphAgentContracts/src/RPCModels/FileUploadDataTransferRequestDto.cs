/*
 * Message contract for a streamed file upload: the target path and the overwrite flag travel as
 * mandatory SOAP headers, and the file content is the single streamed body.
 */
using System.IO;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCModels
{
    [MessageContract]
    public class FileUploadDataTransferRequestDto
    {
        [MessageHeader(MustUnderstand = true)]
        public string DestFilePath { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string AllowOverwriteIfExists { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream Data { get; set; }
    }
}
