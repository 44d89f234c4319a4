using System.Text;

namespace Morph.Server.Sdk.ModelExtensions
{
    public static class Rfc5987EncodingUtil
    {
        /// <summary>
        /// The value-chars of an RFC 5987 ext-value (after "UTF-8''"): the UTF-8 bytes, attr-chars as they are,
        /// every other byte as %XX.
        /// </summary>
        public static string Encode5987(string value)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                if (char.IsAsciiLetterOrDigit((char)b) || "!#$&+-.^_`|~".IndexOf((char)b) >= 0)
                    sb.Append((char)b);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
