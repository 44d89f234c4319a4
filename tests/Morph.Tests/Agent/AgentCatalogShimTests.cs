// A catalog state set or read by a run on an agent goes to the dispatcher's catalog controller as a gRPC call
// (003 AgentCatalogServiceShim over the dispatcher's client, protobuf on the wire). The call invoker below stands for
// the wire: it passes each message through the marshallers of the call, as the channel does.
using System;
using System.Buffers;
using System.Linq;
using System.Threading.Tasks;
using Grpc.Core;
using Microsoft.FSharp.Core;
using Morph.Agent.Services;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels.CatalogOperations;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using ProtoBuf.Grpc.Client;
using Xunit;

namespace Morph.Tests.Agent;

public class AgentCatalogShimTests
{
    [Fact]
    public async Task A_state_value_set_and_read_on_an_agent_reaches_the_dispatcher_and_comes_back()
    {
        var wire = new Wire(new CatalogStateValueDto { EntityDisplayName = "Stock", ValueText = "low", MeaningDisplayName = "Order more" });
        var shim = new AgentCatalogServiceShim(new Pool(GrpcClientFactory.CreateGrpcService<IAgentCatalogOperationsRPCController>(wire)), null!, null!);

        await shim.SetStateValue(FSharpOption<string>.Some("Default"), MaterializedAssetDesignator.NewPath("states/stock"), Cell.New("low"), default);
        var sent = Assert.IsType<CatalogSetStateValueRpcRequestDto>(wire.Received);
        Assert.Equal(("Default", "states/stock", "low"), (sent.SpaceName, sent.MaterializedAssetDesignator?.Path, sent.Value));

        var read = Assert.IsType<RetrievalResult.Dataset>(await shim.GetStateValue(FSharpOption<string>.Some("Default"), MaterializedAssetDesignator.NewPath("states/stock"), default));
        Assert.Equal(new[] { "Stock: low", "Meaning of Stock: Order more" }, read.Data.Select(f => f.Name + ": " + f.Column[0]));
    }

    private sealed class Pool(IAgentCatalogOperationsRPCController client) : IDispatcherRPCServicesProxyPool
    {
        public T Get<T>() where T : class => (T)client;
    }

    private sealed class Wire(object answer) : CallInvoker
    {
        public object? Received { get; private set; }

        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request)
        {
            Received = Pass(method.RequestMarshaller, request);
            var response = answer is TResponse typed ? Pass(method.ResponseMarshaller, typed) : method.ResponseMarshaller.ContextualDeserializer(new Read([]));
            return new AsyncUnaryCall<TResponse>(Task.FromResult(response), Task.FromResult(new Metadata()), () => Status.DefaultSuccess, () => new Metadata(), () => { });
        }

        private static T Pass<T>(Marshaller<T> marshaller, T message)
        {
            var written = new Written();
            marshaller.ContextualSerializer(message, written);
            return marshaller.ContextualDeserializer(new Read(written.Bytes));
        }

        private sealed class Written : SerializationContext
        {
            private readonly ArrayBufferWriter<byte> _buffer = new();
            public byte[] Bytes { get; private set; } = [];
            public override void Complete(byte[] payload) => Bytes = payload;
            public override IBufferWriter<byte> GetBufferWriter() => _buffer;
            public override void SetPayloadLength(int payloadLength) { }
            public override void Complete() => Bytes = _buffer.WrittenSpan.ToArray();
        }

        private sealed class Read(byte[] bytes) : DeserializationContext
        {
            public override int PayloadLength => bytes.Length;
            public override byte[] PayloadAsNewBuffer() => (byte[])bytes.Clone();
            public override ReadOnlySequence<byte> PayloadAsReadOnlySequence() => new(bytes);
        }

        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request) => throw new NotSupportedException();
        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request) => throw new NotSupportedException();
        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options) => throw new NotSupportedException();
        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options) => throw new NotSupportedException();
    }
}
