#nullable disable
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.WebRequests
{
    /// <summary>
    /// Form-encoded body built straight from bytes, so the content size is not bound by the limits
    /// of the framework's own form content type.
    /// </summary>
    public class LargeFormUrlEncodedContent : ByteArrayContent
    {
        /// <summary>
        /// Code page 28591 maps each char to one byte; the encoded text is expected to be ASCII
        /// escapes, so this keeps the byte count equal to the character count.
        /// </summary>
        private static readonly Encoding DefaultHttpEncoding = Encoding.GetEncoding(28591);

        public LargeFormUrlEncodedContent(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
            : base(GetByteArray(nameValueCollection))
        {
            Headers.ContentType = new MediaTypeHeaderValue(Properties.Resources.HttpHeaderValueUrlEncodedContentType);
        }

        private static byte[] GetByteArray(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            if (nameValueCollection == null)
            {
                throw new ArgumentNullException(nameof(nameValueCollection));
            }
            var stringBuilder = new StringBuilder();
            // Go through each pair, and format the output as name/value, separated by ampersands
            foreach (var pair in nameValueCollection)
            {
                // if a key/value tuple was already written, add the '&' character first
                if (stringBuilder.Length > 0)
                {
                    // The separator goes only between pairs, so a single pair has no leading or
                    // trailing ampersand.
                    stringBuilder.Append('&');
                }

                // Write out the key, escaping it in the process
                stringBuilder.Append(GetFormEncodedString(pair.Key));
                // Write the equals sign
                stringBuilder.Append('=');
                // Write out the value, escaping it in the process
                stringBuilder.Append(GetFormEncodedString(pair.Value));
            }
            return DefaultHttpEncoding.GetBytes(stringBuilder.ToString());
        }

        private static string GetFormEncodedString(string data)
        {
            // Null and empty keys or values both encode as nothing, so a null value yields "key=".
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }
            return UrlEncodingUtil.Encode(data);
        }
    }
}
