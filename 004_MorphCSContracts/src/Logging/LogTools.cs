using System;
using System.Security.Cryptography;
using System.Text;
using Serilog.Events;

namespace Morph.CSContracts.Logging
{
    /// <summary>
    /// Helpers for log messages.
    /// </summary>
    public static class LogTools
    {
        /// <summary>
        /// The value as it goes into a log message: while the log level lets verbose messages through, identifiers
        /// and names are replaced by a short stable hash (the same value always gives the same text, so entries can
        /// still be matched); otherwise the value's own text. Null gives "null".
        /// </summary>
        public static string ObfuscateIfVerbose(this object value)
        {
            if (value == null)
            {
                return "null";
            }

            string text = value.ToString();
            if (LogConfiguration.LogLevel.MinimumLevel > LogEventLevel.Verbose)
            {
                return text;
            }

            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(text));
            return "#" + Convert.ToHexString(hash, 0, 6).ToLowerInvariant();
        }
    }
}
