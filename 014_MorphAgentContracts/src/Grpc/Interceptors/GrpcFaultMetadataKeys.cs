/*
 * Names a gRPC metadata key; gRPC treats keys ending in -bin as binary.
 */
namespace Morph.AgentContracts.Grpc.Interceptors;

public static class GrpcFaultMetadataKeys
{
    public const string FaultBin = "fault-bin";
}
