/*
 * Names of the custom HTTP headers for admin secret, client id, key hash, signing time, signature,
 * webhook secret and session, plus the standard If-Match header.
 */
namespace Morph.WebHook.ApiModels
{
    public class Headers
    {
        public const string AdminSecret = "em-AdminSecret";
        public const string ClientId = "em-Client-Id";
        public const string KeyHashCode = "em-Key-HashCode";
        public const string SigningTime = "em-Time";
        public const string Signature = "em-Signature";
        public const string WebHookSecret = "em-WebHookSecret";
        public const string Session = "em-Session-Id";
        public const string IfMatch = "If-Match";
        
        /// <summary>
        /// Groups three of the names above: client id, key hash and webhook secret.
        /// </summary>
        public static readonly string[] ImportantHeaders = new [] { ClientId, KeyHashCode, WebHookSecret };
    }
}
