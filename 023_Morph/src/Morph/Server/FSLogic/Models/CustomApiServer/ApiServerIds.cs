using System;

using App.Connectors;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    // The ids of the API server's endpoints and credentials (F# single-value records with static
    // members). An id is "<notation>_<32 hex digits>"; FromString takes only ids of its own notation,
    // so API and OData endpoint ids kept under one key can be told apart.

    /// <summary>
    /// Identifies an endpoint of the API server.
    /// </summary>
    [Serializable]
    public sealed class ApiEndpointId : IEquatable<ApiEndpointId>, IComparable<ApiEndpointId>, IComparable, System.Collections.IStructuralEquatable
    {
        private ApiEndpointId(string id)
        {
            this._id = id;
        }

        public string _id { get; }

        public static ApiEndpointId GenerateNew() => new ApiEndpointId(IdNotationGenerator.GenerateId(IdNotationRegistry.EndptNotation));

        public static FSharpOption<ApiEndpointId> TryFromString(string id)
        {
            var normalized = IdNotationGenerator.Normalize(id, IdNotationRegistry.EndptNotation);
            return normalized.Item1 ? FSharpOption<ApiEndpointId>.Some(new ApiEndpointId(normalized.Item2)) : FSharpOption<ApiEndpointId>.None;
        }

        public static ApiEndpointId FromString(string id)
        {
            var parsed = TryFromString(id);
            if (parsed == null)
            {
                throw new ArgumentException($"'{id}' is not a valid ApiEndpointId", nameof(id));
            }

            return parsed.Value;
        }

        public string AsString() => this._id;

        public bool Equals(ApiEndpointId other) => other is not null && string.Equals(this._id, other._id, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as ApiEndpointId);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(this._id);

        public int CompareTo(ApiEndpointId other) => other is null ? 1 : string.CompareOrdinal(this._id, other._id);

        public int CompareTo(object obj) => this.CompareTo(obj as ApiEndpointId);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as ApiEndpointId);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => this._id;
    }

    /// <summary>
    /// Identifies an OData endpoint of the API server.
    /// </summary>
    [Serializable]
    public sealed class ODataEndpointId : IEquatable<ODataEndpointId>, IComparable<ODataEndpointId>, IComparable, System.Collections.IStructuralEquatable
    {
        private ODataEndpointId(string id)
        {
            this._id = id;
        }

        public string _id { get; }

        public static ODataEndpointId GenerateNew() => new ODataEndpointId(IdNotationGenerator.GenerateId(IdNotationRegistry.OdptNotation));

        public static FSharpOption<ODataEndpointId> TryFromString(string id)
        {
            var normalized = IdNotationGenerator.Normalize(id, IdNotationRegistry.OdptNotation);
            return normalized.Item1 ? FSharpOption<ODataEndpointId>.Some(new ODataEndpointId(normalized.Item2)) : FSharpOption<ODataEndpointId>.None;
        }

        public static ODataEndpointId FromString(string id)
        {
            var parsed = TryFromString(id);
            if (parsed == null)
            {
                throw new ArgumentException($"'{id}' is not a valid ODataEndpointId", nameof(id));
            }

            return parsed.Value;
        }

        public string AsString() => this._id;

        public bool Equals(ODataEndpointId other) => other is not null && string.Equals(this._id, other._id, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as ODataEndpointId);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(this._id);

        public int CompareTo(ODataEndpointId other) => other is null ? 1 : string.CompareOrdinal(this._id, other._id);

        public int CompareTo(object obj) => this.CompareTo(obj as ODataEndpointId);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as ODataEndpointId);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => this._id;
    }

    /// <summary>
    /// Identifies a credential (key) of the API server.
    /// </summary>
    [Serializable]
    public sealed class ApiCredentialId : IEquatable<ApiCredentialId>, IComparable<ApiCredentialId>, IComparable
    {
        private ApiCredentialId(string id)
        {
            this._id = id;
        }

        public string _id { get; }

        public static ApiCredentialId GenerateNew() => new ApiCredentialId(IdNotationGenerator.GenerateId(IdNotationRegistry.AscNotation));

        public static FSharpOption<ApiCredentialId> TryFromString(string id)
        {
            var normalized = IdNotationGenerator.Normalize(id, IdNotationRegistry.AscNotation);
            return normalized.Item1 ? FSharpOption<ApiCredentialId>.Some(new ApiCredentialId(normalized.Item2)) : FSharpOption<ApiCredentialId>.None;
        }

        public static ApiCredentialId FromString(string id)
        {
            var parsed = TryFromString(id);
            if (parsed == null)
            {
                throw new ArgumentException($"'{id}' is not a valid ApiCredentialId", nameof(id));
            }

            return parsed.Value;
        }

        public string AsString() => this._id;

        public bool Equals(ApiCredentialId other) => other is not null && string.Equals(this._id, other._id, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as ApiCredentialId);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(this._id);

        public int CompareTo(ApiCredentialId other) => other is null ? 1 : string.CompareOrdinal(this._id, other._id);

        public int CompareTo(object obj) => this.CompareTo(obj as ApiCredentialId);

        public override string ToString() => this._id;
    }

}
