using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// Signs a row of the identities store: an HMAC-SHA256, under the store's signature key, of the
    /// named fields in the order they were added (a missing optional value is signed as absent, not as
    /// empty). The signature is kept as Base64 in the row's Signature column.
    /// </summary>
    public class SignatureBuilder
    {
        private readonly byte[] key;
        private readonly StringBuilder text = new StringBuilder();

        public SignatureBuilder(byte[] key)
        {
            this.key = key ?? throw new ArgumentNullException(nameof(key));
        }

        private SignatureBuilder Add(string name, string value)
        {
            this.text.Append(name).Append(value == null ? "\u0001" : "=" + value.Length + ":" + value).Append('\u0000');
            return this;
        }

        public SignatureBuilder AddField(string name, string value) => this.Add(name, value ?? string.Empty);

        public SignatureBuilder AddField(string name, long value) => this.Add(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public SignatureBuilder AddField(string name, FSharpOption<string> value) => this.Add(name, value?.Value);

        public SignatureBuilder AddField(string name, FSharpOption<long> value) =>
            this.Add(name, value == null ? null : value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public string BuildSignature()
        {
            using var hmac = new HMACSHA256(this.key);
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(this.text.ToString())));
        }

        public bool IsSignatureValid(string signature)
        {
            if (string.IsNullOrEmpty(signature)) return false;
            return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(this.BuildSignature()), Encoding.ASCII.GetBytes(signature));
        }
    }
}
