/*
 * Body and reply of the nonce request; the request type carries no fields.
 */
using System.Runtime.Serialization;

namespace Morph.Server.Monitor.ServerApiClient.Dto;

[DataContract]
internal class GenerateNonceRequestDto
{
}

[DataContract]
internal class GenerateNonceResponseDto
{
    [DataMember(Name = "nonce")]
    public string Nonce { get; set; }
}
