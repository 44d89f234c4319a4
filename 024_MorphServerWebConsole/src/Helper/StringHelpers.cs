/*
 * Adds a string extension that puts a backslash before each backslash, forward slash and double
 * quote, and copies every other character unchanged.
 */
using System.Text;

namespace Morph.Server.WebConsole.Helper
{
    public static class StringHelpers
    {
        public static string EscapeStringValue(this string value)
        {
            // A null value throws here, because its Length is read before any check.
            StringBuilder builder = new StringBuilder(value.Length);

            foreach (char c in value)
            {
                switch (c)
                {
                    case '/':
                        // For example, a/"b\ (5 characters) becomes a\/\"b\\ (8 characters).
                        builder.AppendFormat("{0}{1}", '\\', '/');
                        break;
                    case '\\':
                        builder.AppendFormat("{0}{0}", '\\');
                        break;
                    case '\"':
                        builder.AppendFormat("{0}{1}", '\\', '\"');
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }

            return builder.ToString();
        }

      
    }
}
