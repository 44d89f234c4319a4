/*
 * Wire shapes for the rescue admin login start call; each DataMember name sets the serialized
 * name, for example RndM is sent as rndM.
 */
using System.Runtime.Serialization;

namespace Morph.Server.Monitor.ServerApiClient.Dto;

[DataContract]
internal class RescueAdminLoginInitRequestDto
{
    [DataMember(Name = "rndM")]
    public string RndM { get; set; }

    [DataMember(Name = "pipeHandle")]
    public string PipeHandle { get; set; }

    [DataMember(Name = "requestToken")]
    public string RequestToken { get; set; }
}

[DataContract]
internal class RescueAdminLoginInitResponseDto
{
    [DataMember(Name = "sr")]
    public string Sr { get; set; }
}
