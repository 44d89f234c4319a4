/*
 * Protobuf cell holding one shared memory value of the kind named by Type, with a separate field
 * for each kind.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public class SharedMemoryCellDto
{
    /// <summary>
    /// Type holds one of these names. For example, a number cell has Type "number" and its amount
    /// in NumberValue.
    /// </summary>
    public const string NumberType = "number";
    public const string ErrorType = "error";
    public const string TextType = "text";
    public const string BooleanType = "boolean";
    public const string NothingType = "nothing";
    
    [ProtoMember(1)]
    public string Type { get; set; }
    
    [ProtoMember(2)]
    public decimal NumberValue { get; set; }
    
    [ProtoMember(3)]
    public string TextValue { get; set; }
    
    [ProtoMember(4)]
    public string ErrorValue { get; set; }
    
    [ProtoMember(5)]
    public bool BooleanValue { get; set; }
}
