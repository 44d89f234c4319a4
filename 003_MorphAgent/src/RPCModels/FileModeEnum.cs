/*
 * Data-contract enum serialized under the name FileMode, listing read, write and create-new modes.
 */
using System.Runtime.Serialization;

namespace Morph.Agent.RPCModels
{
    [DataContract(Name = "FileMode")]
    public enum FileModeEnum
    {
        [EnumMember]
        OpenRead,
        [EnumMember]
        OpenWrite,
        [EnumMember]
        CreateNew
    }
}
