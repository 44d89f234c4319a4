using System;

namespace Morph.Server.Sdk.Client
{
    /// <summary>Writes request bodies as JSON.</summary>
    public interface IJsonSerializer
    {
        string Serialize<T>(T obj);

        string Serialize(Type type, object obj);
    }
}
