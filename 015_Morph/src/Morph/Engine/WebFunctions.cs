using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Xml.XPath;

using Microsoft.FSharp.Core;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Morph.FSContracts;
using Morph.CSContracts.Util;

namespace Morph.Engine
{
    internal static partial class WebFunctions
    {
        /// <summary>
        /// Formats each byte with the format string used by AppendHexByte and concatenates the
        /// results in array order. An empty array returns the builder with nothing appended, so the
        /// result is an empty string.
        /// </summary>
        internal static string BytesToHex(byte[] bytes)
        {
            // The fold threads one StringBuilder through every byte: AppendHexByte appends to the
            // builder and returns that same builder, which becomes the accumulator for the next
            // byte.
            StringBuilder stringBuilder = Microsoft.FSharp.Collections.ArrayModule.Fold<byte, StringBuilder>((Microsoft.FSharp.Core.FSharpFunc<StringBuilder, Microsoft.FSharp.Core.FSharpFunc<byte, StringBuilder>>) new WebFunctions.AppendHexByte(), new StringBuilder(), bytes);
            object obj = (object) stringBuilder;
            // The null branch yields an empty string; otherwise the builder's text is returned.
            if (obj != null)
            {
                // StringBuilder does not implement IFormattable, so in practice the plain ToString
                // below produces the result; the invariant-culture branch only matters for
                // formattable values.
                if (obj is IFormattable)
                    return ((IFormattable) obj).ToString((string) null, (IFormatProvider) CultureInfo.InvariantCulture);
                return obj.ToString();
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Plain UTF-8 conversion; the hash, HMAC, hex and encode paths below call Encoding.UTF8
        /// directly rather than this helper.
        /// </summary>
        internal static byte[] Utf8Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        internal static string Utf8String(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Produces URL-safe base64: standard base64, then trailing '=' padding removed, '+' turned
        /// into '-' and '/' into '_'. Example: bytes FB FF give "+/8=" in base64, which becomes
        /// "-_8". FromBase64Url undoes these steps.
        /// </summary>
        internal static string ToBase64Url(byte[] bytes)
        {
            // TrimEnd strips only '=' characters at the end, so padding is removed but no other
            // characters are touched.
            return Convert.ToBase64String(bytes).TrimEnd(new char[1]
            {
                '='
            }).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Reverses ToBase64Url: restores '+' and '/', then pads the text back to a multiple of
        /// four characters before standard base64 decoding. Decoding errors from
        /// Convert.FromBase64String propagate to the caller.
        /// </summary>
        internal static byte[] FromBase64Url(string text)
        {
            // The character swap does not change the length, so the remainder checked below
            // applies equally to the original and the swapped text.
            string base64 = text.Replace('_', '/').Replace('-', '+');
            string padded;
            // Padding depends on the length modulo 4. Example: "-_8" has length 3, so the case-3
            // suffix is appended before decoding. A remainder of 1 cannot come from any byte count
            // in base64, so it is rejected.
            switch (text.Length % 4)
            {
                case 0:
                    padded = base64;
                    break;
                case 2:
                    padded = base64 + bq.bua(744135939);
                    break;
                case 3:
                    padded = base64 + bq.bua(744108956);
                    break;
                // Remainder 1 throws here; callers such as DecodeFunction and FormatToHex catch
                // the exception and report its message in an error cell.
                default:
                    throw new Exception(bq.bua(744136028));
            }
            return Convert.FromBase64String(padded);
        }

        /// <summary>
        /// Lookup that FromHex consults for every two-character slice of its input; only keys
        /// present here are accepted as hex pairs.
        /// </summary>
        internal static IDictionary<string, byte> HexByteLookup
        {
            get
            {
                return (IDictionary<string, byte>)gn.bxf;
            }
        }

        /// <summary>
        /// Converts a hex string into bytes by splitting it into two-character pairs and looking
        /// each pair up in HexByteLookup. Example: a 6-character string yields 3 bytes, read from
        /// offsets 0, 2 and 4. Odd length or an unknown pair raises an exception rather than
        /// returning partial output.
        /// </summary>
        internal static byte[] FromHex(string hex)
        {
            int length = hex.Length;
            // An odd length cannot be split into whole pairs, so it fails before any lookup.
            if (length % 2 != 0)
                throw new Exception(bq.bua(744135946));
            // The array holds one byte per pair; for an empty string its length is 0.
            byte[] bytes = Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<byte>(length / 2);
            // lastIndex is -1 for an empty string, so the guard below skips the loop and an empty
            // array is returned.
            int lastIndex = length / 2 - 1;
            int index = 0;
            if (lastIndex >= index)
            {
                do
                {
                    // Pair i starts at character 2*i and is always two characters long, as the
                    // even length is already checked.
                    string key = hex.Substring(index * 2, 2);
                    byte value;
                    // Case and spelling of each pair must match a key in HexByteLookup exactly; no
                    // trimming or case folding happens here.
                    if (WebFunctions.HexByteLookup.TryGetValue(key, out value))
                    {
                        bytes[index] = value;
                    }
                    else
                    {
                        // A pair missing from the lookup fails with a formatted message that
                        // includes the offending pair; this call throws, so the loop does not
                        // continue past a bad pair.
                        Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>((Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit>)new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, string>(bq.bua(744135999))).Invoke(key);
                    }
                    ++index;
                }
                while (index != lastIndex + 1);
            }
            return bytes;
        }

        /// <summary>
        /// Maps a single JSON scalar to a Cell: numbers become Number cells, strings Text, booleans
        /// Boolean, null and undefined Nothing, and dates an OLE Automation date number. Values
        /// that do not fit the decimal or date range become Error cells carrying the offending
        /// value.
        /// </summary>
        internal static Cell JValueToCell(JValue value, Microsoft.FSharp.Core.Unit unit)
        {
            // The boxed CLR value behind the token; its runtime type, not only the token type,
            // decides which integer branch runs.
            object obj = (object)value.Value;
            long number;
            switch (value.Type)
            {
                case JTokenType.Integer:
                    // Json.NET stores integers too large for a long as BigInteger, so those are
                    // range-checked before conversion to decimal.
                    if (Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<BigInteger>(obj))
                    {
                        BigInteger bigInteger = (BigInteger)obj;
                        // Only integers between decimal.MinValue and decimal.MaxValue (about
                        // ±7.9e28) convert; for example 10^30 falls outside and takes the error
                        // path.
                        if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericGreaterOrEqualIntrinsic<BigInteger>(bigInteger, new BigInteger(Decimal.MinValue)) && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericLessOrEqualIntrinsic<BigInteger>(bigInteger, new BigInteger(Decimal.MaxValue)))
                            return Cell.NewNumber((Decimal)bigInteger);
                        // Out-of-range integers are reported with their full digits, written with
                        // the invariant culture so the text does not depend on locale.
                        string digits = bigInteger.ToString((IFormatProvider)CultureInfo.InvariantCulture);
                        return Cell.NewError(string.Concat(bq.bua(744133339), digits));
                    }
                    // Ordinary integers arrive boxed as long and convert to decimal exactly, since
                    // every long lies within the decimal range.
                    if (Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<long>(obj))
                    {
                        number = (long)obj;
                        return Cell.NewNumber(Convert.ToDecimal(number));
                    }
                    else
                        return Cell.NewNumber(Convert.ToDecimal((long)value.Value));
                // Floating values are converted by Json.NET to decimal; a value outside decimal
                // range makes ToObject throw, which JsonPathQuery's outer catch turns into an
                // error cell.
                case JTokenType.Float:
                    return Cell.NewNumber(value.ToObject<Decimal>());
                // JValue.ToString returns the raw string, so a single matched string comes back
                // without JSON quotes, unlike strings inside arrays or multi-match results.
                case JTokenType.String:
                    return Cell.NewText(value.ToString());
                case JTokenType.Boolean:
                    return Cell.NewBoolean((bool)value.Value);
                // Both null and undefined tokens map to the empty Nothing cell rather than to an
                // error.
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return Cell.Nothing;
                // Dates become their OLE Automation serial number, so the cell holds a number
                // rather than text.
                case JTokenType.Date:
                    DateTime dateTime = (DateTime)value.Value;
                    number = dateTime.Ticks;
                    // The ticks are checked against a fixed inclusive range before ToOADate is
                    // called; dates outside it produce an error cell with the date formatted as
                    // text instead of a number.
                    if (number >= 31241376000000000L && number <= 3155378975999999999L)
                        return Cell.NewNumber(Convert.ToDecimal(dateTime.ToOADate()));
                    else
                        return Cell.NewError(bq.bua(744096980) + dateTime.ToString(bq.bua(744097010)));
                // Any other token type falls back to compact JSON text with no indentation.
                default:
                    return Cell.NewText(value.ToString(Formatting.None, new JsonConverter[0]));
            }
        }

        /// <summary>
        /// Turns the tokens selected by a JSONPath into one cell. No match gives an error naming
        /// the quoted path, one match is converted by kind, and several matches are joined as
        /// compact JSON. The tokens argument is read through ResultValue, so callers pass only the
        /// Ok case, as JsonPathQuery does.
        /// </summary>
        internal static Cell TokensToCell(string path, FSharpResult<JToken[], Exception> tokens, Microsoft.FSharp.Core.Unit unit)
        {
            switch (tokens.ResultValue.Length)
            {
                // No match becomes an error whose message includes the path wrapped in double
                // quotes.
                case 0:
                    return Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string>)new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>(bq.bua(744133248))).Invoke(StringUtil.InDoubleQuotes(path)));
                case 1:
                    // With exactly one match, the token's concrete class decides the shape of the
                    // result.
                    JToken jtoken = tokens.ResultValue[0];
                    // Scalars go through JValueToCell, so numbers, booleans and dates keep typed
                    // cell values.
                    JValue jvalue = jtoken as JValue;
                    if (jvalue != null)
                        return WebFunctions.JValueToCell(jvalue, (Microsoft.FSharp.Core.Unit)null);
                    // An array is flattened into text: each element rendered as compact JSON and
                    // joined with a fixed separator. Example: ["a",1] gives the element texts
                    // "\"a\"" and "1", so strings inside arrays keep their quotes.
                    JArray jarray = jtoken as JArray;
                    if (jarray != null)
                        return Cell.NewText(string.Join(bq.bua(744099303), Microsoft.FSharp.Collections.SeqModule.Map<JToken, string>((Microsoft.FSharp.Core.FSharpFunc<JToken, string>)new WebFunctions.ArrayElementToText(), (IEnumerable<JToken>)jarray)));
                    // An object match is returned whole as compact JSON text, not split into its
                    // properties.
                    JObject jobject = jtoken as JObject;
                    if (jobject != null)
                        return Cell.NewText(((JToken)jobject).ToString(Formatting.None, new JsonConverter[0]));
                    // Any other token class, such as a property or constructor token, becomes an
                    // error naming the token's full CLR type.
                    return Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string>)new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>(bq.bua(744133279))).Invoke(jtoken.GetType().FullName));
                // Several matches join with the same separator as array elements, each as compact
                // JSON, so matched strings appear quoted here while a single matched string does
                // not.
                default:
                    return Cell.NewText(string.Join(bq.bua(744099303), Microsoft.FSharp.Collections.SeqModule.Map<JToken, string>((Microsoft.FSharp.Core.FSharpFunc<JToken, string>)new WebFunctions.MatchToText(), (IEnumerable<JToken>)tokens.ResultValue)));
            }
        }

        /// <summary>
        /// Parses JSON text and evaluates a JSONPath against it, returning a cell in every case.
        /// Parse failures, a non-token result, path errors and any other exception each become an
        /// error cell with its own message; on success TokensToCell shapes the result.
        /// </summary>
        internal static Cell JsonPathQuery(string path, string json, Microsoft.FSharp.Core.Unit unit)
        {
            Cell cell;
            try
            {
                // FSharpResult<Newtonsoft.Json.Linq.JToken, string>
                FSharpResult<JToken, string> parsed;
                // The parse step is isolated so its failures produce a parse-specific message,
                // separate from path errors and the outer catch-all.
                try
                {
                    // Deserialization uses the shared serializer settings from JsonHelper, so
                    // options configured there also apply to the text parsed here.
                    object o = JsonConvert.DeserializeObject(json, Morph.DataServices.JsonHelper.jsonSerializerSettings);
                    // The untyped result is sorted into three outcomes: a JSON token to query,
                    // null, or some other CLR object that cannot be queried.
                    switch (o)
                    {
                        case JToken jtoken:
                            parsed = FSharpResult<JToken, string>.NewOk(jtoken);
                            break;

                        // Null covers input that deserializes to nothing, which gets its own error
                        // message instead of a query attempt.
                        case null:
                            parsed = FSharpResult<JToken, string>.NewError(bq.bua(744133243));
                            break;

                        // A non-token result depends on the serializer settings; it is reported by
                        // the short name of its CLR type.
                        default:
                            var name = o.GetType().Name;

                            parsed = FSharpResult<JToken, string>.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                                Microsoft.FSharp.Core.FSharpFunc<string, string>>
                                ((Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>,
                                  Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                                 Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                                 (bq.bua(744133202))).Invoke(name));
                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    parsed = FSharpResult<JToken, string>.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                        (bq.bua(744133140))).Invoke(ex.Message));
                }

                // Tag 0 is the Ok case of FSharpResult, so only a successfully parsed root is
                // queried.
                if (parsed.Tag == 0)
                {
                    JToken root = parsed.ResultValue;
                    FSharpResult<JToken[], Exception> selected;
                    try
                    {
                        // SelectTokens is called with errorWhenNoMatch false, so a path that
                        // matches nothing yields an empty array, which TokensToCell turns into its
                        // no-match error; invalid path syntax still throws and is caught below.
                        selected = FSharpResult<JToken[], Exception>.NewOk(Microsoft.FSharp.Collections.ArrayModule.OfSeq<JToken>(root.SelectTokens(path, false)));
                    }
                    catch (System.Exception ex)
                    {
                        selected = FSharpResult<JToken[], Exception>.NewError(ex);
                    }

                    // Only the Ok case reaches TokensToCell, matching its reliance on ResultValue.
                    if (selected.Tag == 0)
                    {
                        cell = WebFunctions.TokensToCell(path, selected, (Microsoft.FSharp.Core.Unit)null);
                    }
                    else
                    {
                        // Path evaluation failures are reported with the exception message inside
                        // a path-specific error format.
                        System.Exception exception = selected.ErrorValue;
                        cell = Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                             Microsoft.FSharp.Core.FSharpFunc<string, string>,
                             Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                             Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                             (bq.bua(744133173))).Invoke(exception.Message));
                    }
                }
                else
                {
                    // Parse errors already carry a full message built above, so it is used as the
                    // cell text directly.
                    cell = Cell.NewError(parsed.ErrorValue);
                }
            }
            catch (System.Exception ex)
            {
                cell = Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                    (bq.bua(744133593))).Invoke(ex.Message));
            }
            // Every branch assigns cell exactly once, so the caller always receives a Cell and
            // never an exception from this method.
            return cell;
        }

        /// <summary>
        /// Cell entry point for a JSONPath lookup. Both cells must be text and the JSON text must
        /// be non-empty; the path may be empty and is passed to the query as given.
        /// </summary>
        internal static Cell JsonPathFunction(Cell json, Cell path)
        {
            // Both arguments must be text; numbers, booleans or empty cells fall through to the
            // shared usage error.
            if (json.IsText && path.IsText)
            {
                string jsonText = ((Cell.Text)(object)json).Item;
                // Empty JSON text is rejected here instead of being handed to the parser.
                if (!string.IsNullOrEmpty(jsonText))
                    return WebFunctions.JsonPathQuery(((Cell.Text)(object)path).Item, jsonText, (Microsoft.FSharp.Core.Unit)null);
            }
            // One error message covers non-text arguments and empty JSON alike.
            return Cell.NewError(bq.bua(744133622));
        }

        internal static Microsoft.FSharp.Core.FSharpFunc<Tuple<Cell, Cell>, Cell> TextPairFunction
        {
            get
            {
                return (Microsoft.FSharp.Core.FSharpFunc<Tuple<Cell, Cell>, Cell>)gn.bxg;
            }
        }

        internal static StringReader SharedReader
        {
            get
            {
                return (StringReader)gn.bxh;
            }
        }

        internal static XPathNavigator SharedNavigator
        {
            get
            {
                return (XPathNavigator)gn.bxi;
            }
        }

        internal static System.Xml.XmlNamespaceManager SharedNamespaceManager
        {
            get
            {
                return (System.Xml.XmlNamespaceManager)gn.bxj;
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of text with an algorithm chosen by case-insensitive name and
        /// returns the digest as hex text via BytesToHex. An unknown name gives an error cell
        /// naming it as the caller wrote it; any exception becomes an error cell with its message.
        /// </summary>
        internal static Cell ComputeHash(string text, string algorithmName, Microsoft.FSharp.Core.Unit unit)
        {
            Cell cell;
            try
            {
                // Lowercasing with the invariant culture makes the name match independent of case
                // and of the current locale; no trimming is done, so surrounding spaces make the
                // name unknown.
                string algorithm = algorithmName.ToLowerInvariant();
                // FSharpResult<System.Security.Cryptography.HashAlgorithm, string>
                FSharpResult<HashAlgorithm, string> hashResult;
                // Five fixed names are tried in order; the first match creates a fresh algorithm
                // instance for this call only.
                if (string.Equals(algorithm, bq.bua(744132800)))
                    hashResult = FSharpResult<HashAlgorithm, string>.NewOk((HashAlgorithm)new MD5CryptoServiceProvider());
                else if (string.Equals(algorithm, bq.bua(744132810)))
                    hashResult = FSharpResult<HashAlgorithm, string>.NewOk((HashAlgorithm)new SHA1Managed());
                else if (string.Equals(algorithm, bq.bua(744132823)))
                    hashResult = FSharpResult<HashAlgorithm, string>.NewOk((HashAlgorithm)new SHA256Managed());
                else if (string.Equals(algorithm, bq.bua(744132834)))
                    hashResult = FSharpResult<HashAlgorithm, string>.NewOk((HashAlgorithm)new SHA384Managed());
                else if (string.Equals(algorithm, bq.bua(744132849)))
                    hashResult = FSharpResult<HashAlgorithm, string>.NewOk((HashAlgorithm)new SHA512Managed());
                else
                    hashResult = FSharpResult<HashAlgorithm, string>.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                         Microsoft.FSharp.Core.FSharpFunc<string, string>,
                         Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>(bq.bua(744132860))).Invoke(algorithmName));

                // Tag 1 is the Error case; the early return skips the hashing block, and no
                // algorithm instance was created on that path.
                if (hashResult.Tag == 1)
                    return Cell.NewError(hashResult.ErrorValue);

                HashAlgorithm hashAlgorithm = hashResult.ResultValue;
                // The algorithm instance is owned by this call and is disposed in the finally
                // block whether hashing succeeds or throws.
                try
                {
                    // The digest length depends on the algorithm, so the hex text has two
                    // characters per digest byte, for example 64 characters for a 32-byte digest.
                    cell = Cell.NewText(WebFunctions.BytesToHex(hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))));
                }
                finally
                {
                    // Disposal runs before the outer catch sees any exception from ComputeHash.
                    hashAlgorithm.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                cell = Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                    (bq.bua(744132770))).Invoke(ex.Message));
            }
            return cell;
        }

        /// <summary>
        /// Cell entry point for hashing, taking the algorithm first and the text second. An empty
        /// algorithm name gets its own error before any hashing; empty text is allowed and is
        /// hashed as zero bytes.
        /// </summary>
        internal static Cell HashFunction(Cell algorithm, Cell text)
        {
            // The empty-name check comes first so an empty name is reported as missing rather than
            // as an unknown algorithm.
            if (algorithm.IsText && text.IsText && string.IsNullOrEmpty(((Cell.Text)(object)algorithm).Item))
                return Cell.NewError(bq.bua(744132681));
            // Note the argument swap: ComputeHash takes text first and algorithm name second.
            if (algorithm.IsText && text.IsText)
                return WebFunctions.ComputeHash(((Cell.Text)(object)text).Item, ((Cell.Text)(object)algorithm).Item, (Microsoft.FSharp.Core.Unit)null);
            // Reached when either argument is not text.
            return Cell.NewError(bq.bua(744132711));
        }

        /// <summary>
        /// Computes a keyed hash of the UTF-8 bytes of text, with the UTF-8 bytes of key as the
        /// secret, and returns the result as hex text. Algorithm selection and error handling
        /// follow ComputeHash, including the message for an unknown name.
        /// </summary>
        internal static Cell ComputeHmac(string text, string key, string algorithmName, Microsoft.FSharp.Core.Unit unit)
        {
            Cell cell;
            try
            {
                // The key is converted before the algorithm is chosen; an empty key string gives
                // an empty byte array and is passed to the HMAC constructor as is.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(key);
                string algorithm = algorithmName.ToLowerInvariant();
                // FSharpResult<System.Security.Cryptography.KeyedHashAlgorithm, string>
                FSharpResult<KeyedHashAlgorithm, string> hmacResult;
                // The same five names as ComputeHash are matched, each mapped to its HMAC
                // counterpart built with the key bytes.
                if (string.Equals(algorithm, bq.bua(744132800)))
                    hmacResult = FSharpResult<KeyedHashAlgorithm, string>.NewOk((KeyedHashAlgorithm)new HMACMD5(bytes));
                else if (string.Equals(algorithm, bq.bua(744132810)))
                    hmacResult = FSharpResult<KeyedHashAlgorithm, string>.NewOk((KeyedHashAlgorithm)new HMACSHA1(bytes));
                else if (string.Equals(algorithm, bq.bua(744132823)))
                    hmacResult = FSharpResult<KeyedHashAlgorithm, string>.NewOk((KeyedHashAlgorithm)new HMACSHA256(bytes));
                else if (string.Equals(algorithm, bq.bua(744132834)))
                    hmacResult = FSharpResult<KeyedHashAlgorithm, string>.NewOk((KeyedHashAlgorithm)new HMACSHA384(bytes));
                else if (string.Equals(algorithm, bq.bua(744132849)))
                    hmacResult = FSharpResult<KeyedHashAlgorithm, string>.NewOk((KeyedHashAlgorithm)new HMACSHA512(bytes));
                else
                    hmacResult = FSharpResult<KeyedHashAlgorithm, string>.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                         Microsoft.FSharp.Core.FSharpFunc<string, string>,
                         Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>(bq.bua(744132860))).Invoke(algorithmName));

                // An unknown algorithm returns its error immediately, before any HMAC instance
                // exists.
                if (hmacResult.Tag == 1)
                    return Cell.NewError(hmacResult.ErrorValue);

                KeyedHashAlgorithm hmac = hmacResult.ResultValue;
                try
                {
                    // Hex output has two characters per MAC byte.
                    cell = Cell.NewText(WebFunctions.BytesToHex(hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))));
                }
                finally
                {
                    // The HMAC instance is disposed in the finally block whether or not
                    // ComputeHash throws.
                    hmac.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                cell = Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                    (bq.bua(744132638))).Invoke(ex.Message));
            }
            return cell;
        }

        /// <summary>
        /// Cell entry point for HMAC, taking algorithm, text and key in that order, while
        /// ComputeHmac expects text, key and algorithm. All three must be text; the name and the
        /// text must be non-empty, but the key may be empty.
        /// </summary>
        internal static Cell HmacFunction(Cell algorithm, Cell text, Cell key)
        {
            // Missing algorithm is checked first and shares its message with HashFunction.
            if (algorithm.IsText && key.IsText && text.IsText && string.IsNullOrEmpty(((Cell.Text)(object)algorithm).Item))
                return Cell.NewError(bq.bua(744132681));
            // Unlike HashFunction, an empty message text is rejected here with its own error.
            if (algorithm.IsText && key.IsText && text.IsText && string.IsNullOrEmpty(((Cell.Text)(object)text).Item))
                return Cell.NewError(bq.bua(744133058));
            // Arguments are reordered into ComputeHmac's text, key, algorithm order.
            if (algorithm.IsText && key.IsText && text.IsText)
                return ComputeHmac(((Cell.Text)(object)text).Item, ((Cell.Text)(object)key).Item, ((Cell.Text)(object)algorithm).Item, (Microsoft.FSharp.Core.Unit)null);
            else
                return Cell.NewError(bq.bua(744133082));
        }

        /// <summary>
        /// Turns a text cell into the hex of its UTF-8 bytes, or a number cell into text using a
        /// fixed integer format. Other cell kinds, and numbers that do not convert to an int, give
        /// an error.
        /// </summary>
        internal static Cell HexFunction(Cell value)
        {
            // Text is hexed byte by byte, so a non-ASCII character contributes more than one pair.
            if (value.IsText)
            {
                string text = ((Cell.Text)(object)value).Item;
                return Cell.NewText(WebFunctions.BytesToHex(System.Text.Encoding.UTF8.GetBytes(text)));
            }
            if (value.IsNumber)
            {
                var number = ((Cell.Number)(object)value);
                // The conversion returns an F# option; None (a null reference here) means the
                // number has no int form, and the method falls through to the error.
                FSharpOption<int> integer = Morph.DataServices.Syntax.__nb279b4346b029d045cf8da34(number.Item);
                // Only a Some result is formatted; the format string is applied to the int value.
                if (integer != null)
                    return Cell.NewText(integer.Value.ToString(bq.bua(744132934)));
            }
            // Shared error for unsupported cell kinds and for numbers without an int form.
            return Cell.NewError(bq.bua(744133021));
        }

        /// <summary>
        /// URL-encodes text using an encoding looked up by name, with the encoding name as the
        /// first argument. An empty name, an unknown name, a failure during encoding and non-text
        /// arguments each produce a distinct error cell.
        /// </summary>
        internal static Cell UrlEncodeFunction(Cell encodingCell, Cell textCell)
        {
            // An empty encoding name is reported before any lookup, so Encoding.GetEncoding never
            // sees an empty string here.
            if (textCell.IsText && encodingCell.IsText && string.IsNullOrEmpty(((Cell.Text)(object)encodingCell).Item))
                return Cell.NewError(bq.bua(744132942));
            if (textCell.IsText && encodingCell.IsText)
            {
                string text = ((Cell.Text)(object)textCell).Item;
                string encodingName = ((Cell.Text)(object)encodingCell).Item;
                // FSharpResult<System.Text.Encoding, string>
                FSharpResult<Encoding, string> encodingResult;
                // A failed encoding lookup is converted to an error naming the requested encoding;
                // the exception text itself is not included.
                try
                {
                    // The name is passed to Encoding.GetEncoding unchanged, so which names resolve
                    // depends on the encodings available at run time.
                    encodingResult = FSharpResult<Encoding, string>.NewOk(System.Text.Encoding.GetEncoding(encodingName));
                }
                catch (System.Exception)
                {
                    encodingResult = FSharpResult<Encoding, string>.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                        (bq.bua(744132973))).Invoke(encodingName));
                }
                // Tag 1 is the Error case of the lookup result.
                if (encodingResult.Tag == 1)
                    return Cell.NewError(encodingResult.ErrorValue);
                Encoding encoding = encodingResult.ResultValue;
                try
                {
                    // HttpUtility.UrlEncode encodes the text's bytes in the chosen encoding, so
                    // the same text can give different escapes for different encodings.
                    return Cell.NewText(System.Web.HttpUtility.UrlEncode(text, encoding));
                }
                catch (System.Exception ex)
                {
                    return Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                        (bq.bua(744132879))).Invoke(ex.Message));
                }
            }
            else
                return Cell.NewError(bq.bua(744132907));
        }

        /// <summary>
        /// Mirror of UrlEncodeFunction that decodes URL-encoded text with an encoding looked up by
        /// name, with the same argument order and empty-name check.
        /// </summary>
        internal static Cell UrlDecodeFunction(Cell encodingCell, Cell textCell)
        {
            if (textCell.IsText && encodingCell.IsText && string.IsNullOrEmpty(((Cell.Text)(object)encodingCell).Item))
                return Cell.NewError(bq.bua(744132942));
            if (textCell.IsText && encodingCell.IsText)
            {
                string text = ((Cell.Text)(object)textCell).Item;
                string encodingName = ((Cell.Text)(object)encodingCell).Item;
                // FSharpResult<System.Text.Encoding, string>
                FSharpResult<Encoding, string> encodingResult;
                try
                {
                    // Lookup failures get the same message format as in UrlEncodeFunction.
                    encodingResult = FSharpResult<Encoding, string>.NewOk(System.Text.Encoding.GetEncoding(encodingName));
                }
                catch (System.Exception)
                {
                    encodingResult = FSharpResult<Encoding, string>.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                        (bq.bua(744132973))).Invoke(encodingName));
                }
                if (encodingResult.Tag == 1)
                    return Cell.NewError(encodingResult.ErrorValue);
                Encoding encoding = encodingResult.ResultValue;
                try
                {
                    // Decoding uses HttpUtility.UrlDecode; an exception here is reported with a
                    // decode-specific message.
                    return Cell.NewText(System.Web.HttpUtility.UrlDecode(text, encoding));
                }
                catch (System.Exception ex)
                {
                    return Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                        (bq.bua(744134372))).Invoke(ex.Message));
                }
            }
            else
                return Cell.NewError(bq.bua(744134272));
        }

        /// <summary>
        /// Encodes text according to a named mode, compared without regard to case: one mode
        /// escapes it as a URI data string, one gives base64 of the UTF-8 bytes, and one gives
        /// base64url via ToBase64Url. Both cells must be text.
        /// </summary>
        internal static Cell EncodeFunction(Cell modeCell, Cell inputCell)
        {
            if (modeCell.IsText)
            {
                Cell.Text modeText = (Cell.Text)(object)modeCell;
                if (inputCell.IsText)
                {
                    Cell.Text inputText = (Cell.Text)(object)inputCell;
                    var input = inputText.Item;
                    var requestedMode = modeText.Item;
                    try
                    {
                        // The mode is lowercased with the invariant culture but not trimmed, so
                        // padded mode names are treated as unknown.
                        var mode = requestedMode.ToLowerInvariant();
                        // This mode applies Uri.EscapeDataString, which percent-encodes every
                        // character outside the unreserved URI set.
                        if (string.Equals(mode, bq.bua(744134330)))
                            return Cell.NewText(Uri.EscapeDataString(input));

                        // Standard base64 output keeps its '+', '/' and '=' characters.
                        if (string.Equals(mode, bq.bua(744134229)))
                            return Cell.NewText(Convert.ToBase64String(Encoding.UTF8.GetBytes(input)));

                        // Shares the URL-safe alphabet and unpadded form produced by ToBase64Url,
                        // which DecodeFunction reverses through FromBase64Url.
                        if (string.Equals(mode, bq.bua(744134240)))
                            return Cell.NewText(WebFunctions.ToBase64Url(Encoding.UTF8.GetBytes(input)));

                        // The empty check comes after the mode comparisons, so an empty mode
                        // reaches it only after failing all three matches.
                        if (string.IsNullOrEmpty(mode))
                        {
                            return Cell.NewError(bq.bua(744134256));
                        }
                        // An unknown mode is echoed in the error as the caller wrote it, before
                        // lowercasing.
                        return Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                            (bq.bua(744134157))).Invoke(requestedMode));
                    }
                    catch (System.Exception ex)
                    {
                        // Exceptions from the encoders are reported with the same message format
                        // UrlEncodeFunction uses for encoding failures.
                        return Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                            (bq.bua(744132879))).Invoke(ex.Message));
                    }
                }
            }
            return Cell.NewError(bq.bua(744134188));
        }

        /// <summary>
        /// Reverses EncodeFunction for the same three mode names, turning decoded bytes back into
        /// text as UTF-8. Malformed input, such as invalid base64, is caught and returned as an
        /// error cell.
        /// </summary>
        internal static Cell DecodeFunction(Cell modeCell, Cell inputCell)
        {
            if (modeCell.IsText)
            {
                Cell.Text modeText = (Cell.Text)(object)modeCell;
                if (inputCell.IsText)
                {
                    Cell.Text inputText = (Cell.Text)(object)inputCell;
                    var input = inputText.Item;
                    var requestedMode = modeText.Item;
                    try
                    {
                        var mode = requestedMode.ToLowerInvariant();
                        // Uri.UnescapeDataString reverses percent-escapes from the URI-data mode.
                        if (string.Equals(mode, bq.bua(744134330)))
                            return Cell.NewText(Uri.UnescapeDataString(input));
                        if (string.Equals(mode, bq.bua(744134229)))
                        {
                            // Convert.FromBase64String requires properly padded standard base64;
                            // malformed input throws and is caught below.
                            var raw = Convert.FromBase64String(input);
                            return Cell.NewText(Encoding.UTF8.GetString(raw));
                        }
                        if (string.Equals(mode, bq.bua(744134240)))
                        {
                            // FromBase64Url restores padding itself, so unpadded base64url input
                            // is accepted; a length with remainder 1 after division by 4 throws.
                            var raw = WebFunctions.FromBase64Url(input);
                            return Cell.NewText(Encoding.UTF8.GetString(raw));
                        }
                        // As in EncodeFunction, the empty-mode error is checked after the mode
                        // comparisons.
                        if (string.IsNullOrEmpty(mode))
                        {
                            return Cell.NewError(bq.bua(744134256));
                        }
                        // Unknown modes reuse the message format HexToFormat and FormatToHex use
                        // for unknown formats, with the mode as typed.
                        return Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>,
                            Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                            (bq.bua(744134631))).Invoke(requestedMode));
                    }
                    catch (System.Exception ex)
                    {
                        // Decode failures share their message format with UrlDecodeFunction and
                        // HexToFormat.
                        return Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>,
                            Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                            (bq.bua(744134372))).Invoke(ex.Message));
                    }
                }
            }
            return Cell.NewError(bq.bua(744134534));
        }

        /// <summary>
        /// Joins a base path and a relative path after each is normalized by
        /// NixBasedPathUtil.PreparePath. Both cells must be text; exceptions from path preparation
        /// become an error cell with the exception message.
        /// </summary>
        internal static Cell CombinePathFunction(Cell baseCell, Cell relativeCell)
        {
            if (baseCell.IsText)
            {
                Cell.Text baseText = (Cell.Text)(object)baseCell;
                if (relativeCell.IsText)
                {
                    Cell.Text relativeText = (Cell.Text)(object)relativeCell;
                    var relativePath = relativeText.Item;
                    var basePath = baseText.Item;
                    try
                    {
                        // The base and relative parts are prepared with different flag
                        // combinations; only the second argument differs between the two calls.
                        var preparedBase = NixBasedPathUtil.PreparePath(basePath, false, false, true);
                        var preparedRelative = NixBasedPathUtil.PreparePath(relativePath, false, true, true);
                        // The two prepared strings are concatenated directly, so any separator
                        // between them has to come from PreparePath's output.
                        return Cell.NewText(preparedBase + preparedRelative);
                    }
                    catch (System.Exception ex)
                    {
                        return Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                            Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                            (bq.bua(744134590))).Invoke(ex.Message));
                    }
                }
            }
            return Cell.NewError(bq.bua(744134497));
        }

        /// <summary>
        /// Reports whether text parses as JSON, returning a Boolean cell in every case. Non-text
        /// cells return false rather than an error.
        /// </summary>
        internal static Cell IsJsonFunction(Cell value)
        {
            if (value.IsText)
            {
                var text = ((Cell.Text)(object)value).Item;
                try
                {
                    // Only success matters; the parsed token is discarded.
                    JToken.Parse(text);
                    return Cell.NewBoolean(true);
                }
                catch (System.Exception)
                {
                    // Any parse exception means false; the reason is not reported.
                    return Cell.NewBoolean(false);
                }
            }
            else
                return Cell.NewBoolean(false);
        }

        /// <summary>
        /// Decodes a hex string into bytes with FromHex and re-expresses them in the named format:
        /// base64url, standard base64, or text in one of three named character encodings. Mode
        /// matching ignores case and surrounding whitespace; errors, including bad hex, become
        /// error cells.
        /// </summary>
        internal static Cell HexToFormat(string mode, string hex, Microsoft.FSharp.Core.Unit unit)
        {
            Cell cell;
            try
            {
                // Unlike EncodeFunction, the mode is both lowercased and trimmed here.
                var format = mode.ToLowerInvariant().Trim();
                // FromHex runs inside each branch, so invalid hex is only detected once a valid
                // mode is chosen; an unknown mode reports the mode even when the hex is also bad.
                if (string.Equals(format, bq.bua(744134240)))
                {
                    cell = Cell.NewText(WebFunctions.ToBase64Url(WebFunctions.FromHex(hex)));
                }
                else if (string.Equals(format, bq.bua(744134229)))
                {
                    // Standard base64 keeps its padding, unlike the base64url branch above.
                    cell = Cell.NewText(Convert.ToBase64String(WebFunctions.FromHex(hex)));
                }
                else if (string.Equals(format, bq.bua(744134429)) || string.Equals(format, bq.bua(744134441)) || string.Equals(format, bq.bua(744134454)))
                {
                    // The lowercased mode itself is the encoding name, so only the three accepted
                    // names are ever passed to Encoding.GetEncoding.
                    var encoding = Encoding.GetEncoding(format);
                    cell = Cell.NewText(encoding.GetString(WebFunctions.FromHex(hex)));
                }
                else if (string.IsNullOrEmpty(format))
                {
                    cell = Cell.NewError(bq.bua(744134256));
                }
                else
                {
                    // Unknown modes are reported as the caller wrote them, before trimming and
                    // lowercasing.
                    cell = Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                        (bq.bua(744134631))).Invoke(mode));
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions from FromHex, base64 conversion or encoding lookup land here with
                // their message.
                cell = Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                    (bq.bua(744134372))).Invoke(ex.Message));
            }
            return cell;
        }

        /// <summary>
        /// Cell wrapper for HexToFormat with the mode first and the hex input second; both must be
        /// text or a usage error is returned.
        /// </summary>
        internal static Cell HexToFormatFunction(Cell modeCell, Cell inputCell)
        {
            if (modeCell.IsText)
            {
                Cell.Text modeText = (Cell.Text)(object)modeCell;
                if (inputCell.IsText)
                {
                    Cell.Text inputText = (Cell.Text)(object)inputCell;
                    var input = inputText.Item;
                    var mode = modeText.Item;
                    return WebFunctions.HexToFormat(mode, input, (Microsoft.FSharp.Core.Unit)null);
                }
            }
            // Reached when either argument is not text.
            return Cell.NewError(bq.bua(744133829));
        }

        /// <summary>
        /// Inverse of HexToFormat: reads input in the named format (base64url, standard base64, or
        /// text in one of the three named encodings) and returns its bytes as hex via BytesToHex.
        /// Mode handling and error reporting match HexToFormat.
        /// </summary>
        internal static Cell FormatToHex(string mode, string input, Microsoft.FSharp.Core.Unit unit)
        {
            Cell cell;
            try
            {
                // The same lowercasing and trimming as HexToFormat keeps the two directions
                // accepting identical mode spellings.
                var format = mode.ToLowerInvariant().Trim();
                if (string.Equals(format, bq.bua(744134240)))
                {
                    // FromBase64Url tolerates missing padding, so output from the base64url branch
                    // of HexToFormat round-trips.
                    cell = Cell.NewText(WebFunctions.BytesToHex(WebFunctions.FromBase64Url(input)));
                }
                else if (string.Equals(format, bq.bua(744134229)))
                {
                    // Standard base64 here must carry valid padding; malformed input throws and is
                    // caught below.
                    cell = Cell.NewText(WebFunctions.BytesToHex(Convert.FromBase64String(input)));
                }
                else if (string.Equals(format, bq.bua(744134429)) || string.Equals(format, bq.bua(744134441)) || string.Equals(format, bq.bua(744134454)))
                {
                    // The text is encoded with the named encoding; characters that encoding cannot
                    // represent are handled by its own fallback behaviour.
                    var encoding = Encoding.GetEncoding(format);
                    cell = Cell.NewText(WebFunctions.BytesToHex(encoding.GetBytes(input)));
                }
                else if (string.IsNullOrEmpty(format))
                {
                    cell = Cell.NewError(bq.bua(744134256));
                }
                else
                {
                    // Unknown modes use the same message format as HexToFormat.
                    cell = Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>,
                        Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                        (bq.bua(744134631))).Invoke(mode));
                }
            }
            catch (System.Exception ex)
            {
                // Failures are reported with the same message format EncodeFunction uses for
                // encoding errors.
                cell = Cell.NewError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>>((Microsoft.FSharp.Core.PrintfFormat<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>,
                    Microsoft.FSharp.Core.Unit, string, string, string>)new Microsoft.FSharp.Core.PrintfFormat<
                    Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>
                    (bq.bua(744132879))).Invoke(ex.Message));
            }
            return cell;
        }

        /// <summary>
        /// Cell wrapper for FormatToHex with the mode first and the input second; both must be text
        /// or a usage error is returned.
        /// </summary>
        internal static Cell FormatToHexFunction(Cell modeCell, Cell inputCell)
        {
            if (modeCell.IsText)
            {
                Cell.Text modeText = (Cell.Text)(object)modeCell;
                if (inputCell.IsText)
                {
                    Cell.Text inputText = (Cell.Text)(object)inputCell;
                    var input = inputText.Item;
                    var mode = modeText.Item;
                    return WebFunctions.FormatToHex(mode, input, (Microsoft.FSharp.Core.Unit)null);
                }
            }
            return Cell.NewError(bq.bua(744133886));
        }

        /// <summary>
        /// Function object used by TokensToCell to render each element of a single matched array.
        /// </summary>
        [Serializable]
        internal sealed class ArrayElementToText : Microsoft.FSharp.Core.FSharpFunc<JToken, string>
        {
            [DebuggerNonUserCode]
            internal ArrayElementToText() : base()
            {
            }

            /// <summary>
            /// Compact JSON rendering, so string elements keep their quotes and nested values stay
            /// on one line.
            /// </summary>
            public override string Invoke(JToken token)
            {
                return token.ToString(Formatting.None, new JsonConverter[0]);
            }
        }

        /// <summary>
        /// Function object used by TokensToCell when several tokens match; renders each match the
        /// same way as ArrayElementToText.
        /// </summary>
        [Serializable]
        internal sealed class MatchToText : Microsoft.FSharp.Core.FSharpFunc<JToken, string>
        {
            [DebuggerNonUserCode]
            internal MatchToText() : base()
            {
            }

            /// <summary>
            /// Each match is written as compact JSON, so a matched string appears quoted in the
            /// joined text.
            /// </summary>
            public override string Invoke(JToken token)
            {
                return token.ToString(Formatting.None, new JsonConverter[0]);
            }
        }

        /// <summary>
        /// Function object over a pair of cells: if both are text and the first is non-empty, it
        /// forwards the second and first texts, in that order, to WebFunctions.dsz; otherwise it
        /// returns an error cell.
        /// </summary>
        [Serializable]
        internal sealed class TextPairFunction : Microsoft.FSharp.Core.FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            [DebuggerNonUserCode]
            internal TextPairFunction() : base()
            {
            }

            /// <summary>
            /// The tuple order is significant because the two texts are passed to dsz in reverse.
            /// </summary>
            public override Cell Invoke(Tuple<Cell, Cell> pair)
            {
                Cell first = pair.Item1;
                Cell second = pair.Item2;
                if (first.IsText && second.IsText)
                {
                    Cell.Text firstText = (Cell.Text)(object)first;
                    Cell.Text secondText = (Cell.Text)(object)second;
                    // An empty first text is treated like a non-text argument and falls through to
                    // the error below.
                    if (!string.IsNullOrEmpty(firstText.Item))
                    {
                        return WebFunctions.dsz(secondText.Item, firstText.Item, (Microsoft.FSharp.Core.Unit)null);
                    }
                }
                // One error covers non-text arguments and an empty first text.
                return Cell.NewError(bq.bua(744136080));
            }
        }

        /// <summary>
        /// Step-by-step sequence that yields string-and-byte pairs for every byte value from 0
        /// through 255. Each byte is yielded twice: first keyed by one format of the byte, then by
        /// the format AppendHexByte uses, so 256 bytes produce 512 pairs.
        /// </summary>
        [Serializable]
        internal sealed class HexByteSequence : Microsoft.FSharp.Core.CompilerServices.GeneratedSequenceBase<Tuple<string, byte>>
        {
            /// <summary>
            /// The byte currently being yielded; it is kept between calls so the second pair can
            /// reuse it.
            /// </summary>
            public byte value;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<int> enumerator;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int pc;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<string, byte> current;

            public HexByteSequence(byte value, IEnumerator<int> enumerator, int pc, Tuple<string, byte> current)
            {
                this.value = value;
                this.enumerator = enumerator;
                this.pc = pc;
                this.current = current;
            }

            /// <summary>
            /// Returns 1 with current set to the next pair, or 0 at the end. Example: on the first
            /// call pc is 0, the range enumerator is created, byte 0 is read and its first pair
            /// yielded with pc 2; the next call yields byte 0's second pair with pc 3; the call
            /// after that advances to byte 1.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<Tuple<string, byte>> next)
            {
                // A finished sequence keeps returning 0 and clears current.
                if (pc == 4)
                {
                    current = (Tuple<string, byte>)null;
                    return 0;
                }
                // pc 1 bypasses the stepping below and goes straight to cleanup.
                if (pc != 1)
                {
                    switch (pc)
                    {
                        // Second pair of the same byte, using the same format string as
                        // AppendHexByte, so these keys match the text BytesToHex writes for each
                        // byte.
                        case 2:
                            pc = 3;
                            current = new Tuple<string, byte>(value.ToString(bq.bua(744136021)), value);
                            return 1;
                        // After both pairs are out, value is reset and the code falls through to
                        // advance the range enumerator.
                        case 3:
                            value = 0;
                            break;
                        // First call: start the range 0..255 with step 1, bounds inclusive.
                        default:
                            enumerator = Microsoft.FSharp.Core.Operators.OperatorIntrinsics.RangeInt32(0, 1, (int)byte.MaxValue).GetEnumerator();
                            pc = 1;
                            break;
                    }
                    // When the range is exhausted the code falls through to the finishing block
                    // below.
                    if (enumerator.MoveNext())
                    {
                        value = (byte)enumerator.Current;
                        pc = 2;
                        current = new Tuple<string, byte>(value.ToString(bq.bua(744136010)), value);
                        return 1;
                    }
                }
                // Finishing: mark done, dispose the range enumerator and drop it, so a later call
                // or Close has nothing left to release.
                pc = 4;
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(enumerator);
                enumerator = (IEnumerator<int>)null;
                pc = 4;
                current = (Tuple<string, byte>)null;
                return 0;
            }

            /// <summary>
            /// Releases the range enumerator if enumeration stopped early. The loop runs until pc
            /// is 4; an exception from disposal is remembered and rethrown after the state is
            /// marked finished.
            /// </summary>
            public override void Close()
            {
                Exception error = null;
                // Each pass sets pc to 4 before any call that could throw, so the loop ends after
                // one pass even if disposal throws.
                while (pc != 4)
                {
                    try
                    {
                        // pc 0 means the enumerator was never created, so there is nothing to
                        // dispose.
                        if (pc != 0)
                        {
                            pc = 4;
                            Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(enumerator);
                        }
                        pc = 4;
                        current = (Tuple<string, byte>)null;
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                }
                // Disposal errors are surfaced only after the sequence is fully marked closed.
                if (error != null)
                    throw error;
            }

            /// <summary>
            /// Tells the sequence machinery that Close has work to do only while enumeration is
            /// part-way through: states 0 and 4 hold no live enumerator.
            /// </summary>
            public override bool CheckClose
            {
                get
                {
                    switch (pc)
                    {
                        case 0:
                        case 4:
                            return false;
                        default:
                            return true;
                    }
                }
            }

            public override Tuple<string, byte> LastGenerated
            {
                [DebuggerNonUserCode]
                get
                {
                    return current;
                }
            }

            /// <summary>
            /// Each fresh enumerator starts at state 0 with no range enumerator, so every
            /// enumeration yields all 512 pairs from the beginning.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<Tuple<string, byte>> GetFreshEnumerator()
            {
                return (IEnumerator<Tuple<string, byte>>)new WebFunctions.HexByteSequence(0, (IEnumerator<int>)null, 0, (Tuple<string, byte>)null);
            }
        }

        /// <summary>
        /// Sequence over the nodes of an XPathNodeIterator, yielding iterator.Current after each
        /// successful MoveNext.
        /// </summary>
        [Serializable]
        internal sealed class NavigatorSequence : Microsoft.FSharp.Core.CompilerServices.GeneratedSequenceBase<XPathNavigator>
        {
            public XPathNodeIterator iterator;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int pc;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public XPathNavigator current;

            public NavigatorSequence(XPathNodeIterator iterator, int pc, XPathNavigator current)
            {
                this.iterator = iterator;
                this.pc = pc;
                this.current = current;
            }

            /// <summary>
            /// Returns 1 with current set to the iterator's current navigator while MoveNext
            /// succeeds, then 0 once the iterator is exhausted.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<XPathNavigator> next)
            {
                // State 2 means finished, so later calls return 0 without touching the iterator
                // again.
                if (pc != 2)
                {
                    if (iterator.MoveNext())
                    {
                        pc = 1;
                        current = iterator.Current;
                        return 1;
                    }
                    pc = 2;
                }
                current = (XPathNavigator)null;
                return 0;
            }

            /// <summary>
            /// Closing just marks the sequence finished; the XPath iterator owns nothing that needs
            /// disposing here.
            /// </summary>
            public override void Close()
            {
                pc = 2;
            }

            /// <summary>
            /// No cleanup is ever needed, so the sequence machinery is told not to call Close for
            /// it.
            /// </summary>
            public override bool CheckClose
            {
                get
                {
                    return false;
                }
            }

            public override XPathNavigator LastGenerated
            {
                [DebuggerNonUserCode]
                get
                {
                    return current;
                }
            }

            /// <summary>
            /// The new enumerator receives the same XPathNodeIterator object rather than a clone,
            /// so it continues from that iterator's current position.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<XPathNavigator> GetFreshEnumerator()
            {
                return (IEnumerator<XPathNavigator>)new WebFunctions.NavigatorSequence(iterator, 0, (XPathNavigator)null);
            }
        }

        /// <summary>
        /// Two-argument function object used as the folder in BytesToHex.
        /// </summary>
        [Serializable]
        internal sealed class AppendHexByte : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<StringBuilder, byte, StringBuilder>
        {
            [DebuggerNonUserCode]
            internal AppendHexByte() : base()
            {
            }

            /// <summary>
            /// Appends the byte formatted with a fixed format string and returns the same builder,
            /// which the fold passes on as the accumulator for the next byte.
            /// </summary>
            public override StringBuilder Invoke(StringBuilder builder, byte value)
            {
                return builder.Append(value.ToString(bq.bua(744136021)));
            }
        }
    }
}
