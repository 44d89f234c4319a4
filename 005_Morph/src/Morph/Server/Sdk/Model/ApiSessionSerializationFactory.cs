using System;
using Newtonsoft.Json.Linq;

namespace Morph.Server.Sdk.Model
{
    /// <summary>
    /// Turns a session into a JSON text that can be stored and back. The text names the session's
    /// type ("type": the full type name) beside its token and space; a session read back has no
    /// client, so disposing it does not sign out.
    /// </summary>
    public static class ApiSessionSerializationFactory
    {
        public static string Serialize(ApiSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }
            var json = new JObject
            {
                ["type"] = session.GetType().FullName,
                ["authToken"] = session.AuthToken,
                ["isAnonymous"] = session.IsAnonymous,
                ["spaceName"] = session.SpaceName
            };
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>Members the text does not name take their defaults; other members are ignored.</summary>
        public static ApiSession Deserialize(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("Session text is empty", nameof(text));
            }
            var json = JObject.Parse(text);
            var type = json.Value<string>("type");
            var authToken = json.Value<string>("authToken");
            var isAnonymous = json.Value<bool?>("isAnonymous") ?? false;
            var spaceName = json.Value<string>("spaceName");

            if (type == typeof(PersitableApiSession).FullName)
            {
                return PersitableApiSession.CreatePersitable(authToken, spaceName, null);
            }
            return ApiSession.Restore(authToken, isAnonymous, spaceName);
        }
    }
}
