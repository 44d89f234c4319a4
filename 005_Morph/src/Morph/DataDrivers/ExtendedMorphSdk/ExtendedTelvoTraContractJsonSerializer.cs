/*
 * JSON serializer for the SDK client, built on DataContractJsonSerializer. Both overloads write
 * the object to a memory stream, then decode the bytes as UTF-8 text.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Morph.Server.Sdk.Client;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
    public class ExtendedTelvoTraContractJsonSerializer : IJsonSerializer
    {
        public ExtendedTelvoTraContractJsonSerializer()
        {
        }

        /// <summary>
        /// Uses the compile-time type T. Members come out ordered by name, so a
        /// UrlQueryParameterDto with name a and value b becomes {"name":"a","value":"b"}.
        /// </summary>
        public string Serialize<T> (T obj)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using var ms = new MemoryStream();
            serializer.WriteObject(ms, obj);
            var bytes = ms.ToArray();

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Same steps as the generic overload, but with the type passed in, for callers that only
        /// know it at run time.
        /// </summary>
        public string Serialize(System.Type type, object obj)
        {
            var serializer = new DataContractJsonSerializer(type);
            using var ms = new MemoryStream();
            serializer.WriteObject(ms, obj);
            var bytes = ms.ToArray();

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
    }
}
