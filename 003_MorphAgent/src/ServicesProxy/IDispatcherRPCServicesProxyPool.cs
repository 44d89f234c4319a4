/*
 * Hands out dispatcher RPC clients of a requested reference type.
 */
using ProtoBuf.Grpc.Client;
using System.Collections.Concurrent;

namespace Morph.Agent.ServicesProxy
{
    public interface IDispatcherRPCServicesProxyPool
    {
        T Get<T>() where T : class;
    }
}
