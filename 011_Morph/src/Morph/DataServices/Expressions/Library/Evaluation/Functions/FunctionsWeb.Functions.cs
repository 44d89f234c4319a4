using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using Morph.FSContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataServices.Expressions.Library.Evaluation.Functions
{
    /// <summary>
    /// The web functions the function table binds: hashes, URI, Base64 and hex coding, JSON and
    /// XML lookups. The second argument of the coding functions names the text encoding
    /// (utf-8 ...), of the hash functions the algorithm (md5, sha1, sha256, sha384, sha512).
    /// </summary>
    public static partial class FunctionsWeb
    {
        private static Encoding EncodingOf(Cell name)
        {
            var text = Shared.CellText(name);
            return text.Length == 0 ? Encoding.UTF8 : Encoding.GetEncoding(text);
        }

        private static string Hex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("x2")));

        private static byte[] Hash(string algorithm, byte[] data)
        {
            switch (algorithm.Trim().ToLowerInvariant().Replace("-", ""))
            {
                case "md5": return MD5.HashData(data);
                case "sha1": return SHA1.HashData(data);
                case "sha256": return SHA256.HashData(data);
                case "sha384": return SHA384.HashData(data);
                case "sha512": return SHA512.HashData(data);
                default: return null;
            }
        }

        private static byte[] Hmac(string algorithm, byte[] key, byte[] data)
        {
            switch (algorithm.Trim().ToLowerInvariant().Replace("-", ""))
            {
                case "md5": return HMACMD5.HashData(key, data);
                case "sha1": return HMACSHA1.HashData(key, data);
                case "sha256": return HMACSHA256.HashData(key, data);
                case "sha384": return HMACSHA384.HashData(key, data);
                case "sha512": return HMACSHA512.HashData(key, data);
                default: return null;
            }
        }

        public static Cell funHashhex(Cell text, Cell algorithm)
        {
            var hash = Hash(Shared.CellText(algorithm), Encoding.UTF8.GetBytes(Shared.CellText(text)));
            return hash == null ? Cell.NewError("Unknown hash algorithm " + Shared.CellText(algorithm)) : Cell.NewText(Hex(hash));
        }

        public static Cell funHmachex(Cell text, Cell key, Cell algorithm)
        {
            var hash = Hmac(Shared.CellText(algorithm), Encoding.UTF8.GetBytes(Shared.CellText(key)), Encoding.UTF8.GetBytes(Shared.CellText(text)));
            return hash == null ? Cell.NewError("Unknown hash algorithm " + Shared.CellText(algorithm)) : Cell.NewText(Hex(hash));
        }

        public static Cell funUriEncode(Cell text, Cell encoding)
        {
            try { return Cell.NewText(HttpUtility.UrlEncode(Shared.CellText(text), EncodingOf(encoding))); }
            catch (ArgumentException e) { return Cell.NewError(e.Message); }
        }

        public static Cell funUriDecode(Cell text, Cell encoding)
        {
            try { return Cell.NewText(HttpUtility.UrlDecode(Shared.CellText(text), EncodingOf(encoding))); }
            catch (ArgumentException e) { return Cell.NewError(e.Message); }
        }

        /// <summary>Base64 of the text's bytes in the given encoding.</summary>
        public static Cell funEncode(Cell text, Cell encoding)
        {
            try { return Cell.NewText(Convert.ToBase64String(EncodingOf(encoding).GetBytes(Shared.CellText(text)))); }
            catch (ArgumentException e) { return Cell.NewError(e.Message); }
        }

        public static Cell funDecode(Cell text, Cell encoding)
        {
            try { return Cell.NewText(EncodingOf(encoding).GetString(Convert.FromBase64String(Shared.CellText(text)))); }
            catch (Exception e) when (e is ArgumentException || e is FormatException) { return Cell.NewError(e.Message); }
        }

        public static Cell funHexEncode(Cell text, Cell encoding)
        {
            try { return Cell.NewText(Hex(EncodingOf(encoding).GetBytes(Shared.CellText(text)))); }
            catch (ArgumentException e) { return Cell.NewError(e.Message); }
        }

        /// <summary>Pairs of hex digits, read through the two-digit table of the registry.</summary>
        public static Cell funHexDecode(Cell text, Cell encoding)
        {
            var hex = Shared.CellText(text).ToLowerInvariant();
            if (hex.Length % 2 != 0) return Cell.NewError("A hex text must have an even number of digits");
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!WebFunctionRegistry.FunctionTable.TryGetValue(hex.Substring(2 * i, 2), out var b))
                    return Cell.NewError("Invalid hex digits " + hex.Substring(2 * i, 2));
                bytes[i] = b;
            }
            try { return Cell.NewText(EncodingOf(encoding).GetString(bytes)); }
            catch (ArgumentException e) { return Cell.NewError(e.Message); }
        }

        /// <summary>The value at a JSON path: numbers and booleans keep their type, objects and arrays give their JSON text.</summary>
        public static Cell funJsonvalue(Cell json, Cell path)
        {
            try
            {
                var token = JToken.Parse(Shared.CellText(json)).SelectToken(Shared.CellText(path));
                if (token == null || token.Type == JTokenType.Null) return Cell.Nothing;
                switch (token.Type)
                {
                    case JTokenType.Integer:
                    case JTokenType.Float:
                        return Cell.NewNumber(token.Value<decimal>());
                    case JTokenType.Boolean:
                        return Cell.NewBoolean(token.Value<bool>());
                    case JTokenType.Object:
                    case JTokenType.Array:
                        return Cell.NewText(token.ToString(Newtonsoft.Json.Formatting.None));
                    default:
                        return Cell.NewText(token.Value<string>());
                }
            }
            catch (JsonException e) { return Cell.NewError(e.Message); }
        }

        /// <summary>The string value of an XPath expression over the document.</summary>
        public static Cell funXmlValue(Cell xml, Cell xpath)
        {
            try
            {
                using var reader = new System.IO.StringReader(Shared.CellText(xml));
                var navigator = new XPathDocument(reader).CreateNavigator();
                var result = navigator.Evaluate(Shared.CellText(xpath), WebFunctionRegistry.NamespaceResolver);
                if (result is XPathNodeIterator nodes)
                    return nodes.MoveNext() ? Cell.NewText(nodes.Current.Value) : Cell.Nothing;
                if (result is double d) return Cell.NewNumber(Convert.ToDecimal(d));
                if (result is bool b) return Cell.NewBoolean(b);
                return Cell.NewText(Convert.ToString(result));
            }
            catch (Exception e) when (e is XmlException || e is XPathException) { return Cell.NewError(e.Message); }
        }

        public static Cell funCombineUrl(Cell baseUrl, Cell relative)
        {
            var b = Shared.CellText(baseUrl);
            var r = Shared.CellText(relative);
            if (b.Length == 0) return Cell.NewText(r);
            if (r.Length == 0) return Cell.NewText(b);
            return Cell.NewText(b.TrimEnd('/') + "/" + r.TrimStart('/'));
        }

        public static Cell funIsJson(Cell text)
        {
            try { JToken.Parse(Shared.CellText(text)); return Cell.NewBoolean(true); }
            catch (JsonException) { return Cell.NewBoolean(false); }
        }

        public static Cell funIsXml(Cell text)
        {
            try { new XmlDocument().LoadXml(Shared.CellText(text)); return Cell.NewBoolean(true); }
            catch (XmlException) { return Cell.NewBoolean(false); }
        }
    }
}
