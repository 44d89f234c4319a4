using System;
using Newtonsoft.Json;

namespace Morph.Server.Sdk.Client
{
    /// <summary>The default request body writer; honours [DataMember] names like the server's contracts.</summary>
    public sealed class NewtonsoftJsonSerializer : IJsonSerializer
    {
        public string Serialize<T>(T obj) => JsonConvert.SerializeObject(obj, typeof(T), Formatting.None, null);

        public string Serialize(Type type, object obj) => JsonConvert.SerializeObject(obj, type, Formatting.None, null);
    }
}
