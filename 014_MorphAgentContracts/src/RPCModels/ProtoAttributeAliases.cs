// Short names some RPC models use for the protobuf-net contract attributes ([PBC] for ProtoContract,
// [PM(n)] for ProtoMember): aliases, so that protobuf-net sees its own attributes on those models.
global using PBC = ProtoBuf.ProtoContractAttribute;
global using PM = ProtoBuf.ProtoMemberAttribute;
