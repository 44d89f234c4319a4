/*
 * Serializes and deserializes JSON with Newtonsoft through one shared settings object, so property
 * names are written in camelCase and read back under the same rules.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Morph.Server.WebConsole.Helper
{
    public static class JsonHelper
    {
        private static JsonSerializerSettings settings = new JsonSerializerSettings
        {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                StringEscapeHandling = StringEscapeHandling.Default
        };

        public static string SerizalizeWithStringEscape(object obj)
        {
            // The escaping runs over the whole JSON text afterwards, so {"a":"x"} becomes
            // {\"a\":\"x\"}, with the structural quotes included.
            return JsonConvert.SerializeObject(obj, settings).EscapeStringValue();
        }
        public static string Serizalize(object obj)
        {
            return JsonConvert.SerializeObject(obj,settings);
        }

       

        public static T Deserialize<T>(string s)
        {
            return JsonConvert.DeserializeObject<T>(s,settings);
        }
    }
}
