using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// What a sign-in was made for: GenericFeatures | SftpFeature | ServerAdmin. A session may use
    /// only the features of the scopes it was signed in with.
    /// </summary>
    [Serializable]
    public sealed class SignInScope : IEquatable<SignInScope>, IStructuralEquatable, IComparable<SignInScope>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int GenericFeatures = 0;
            public const int SftpFeature = 1;
            public const int ServerAdmin = 2;
        }

        internal readonly int _tag;

        private static readonly SignInScope _unique_GenericFeatures = new SignInScope(Tags.GenericFeatures);
        private static readonly SignInScope _unique_SftpFeature = new SignInScope(Tags.SftpFeature);
        private static readonly SignInScope _unique_ServerAdmin = new SignInScope(Tags.ServerAdmin);

        private SignInScope(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        public static SignInScope GenericFeatures => _unique_GenericFeatures;

        public static SignInScope SftpFeature => _unique_SftpFeature;

        public static SignInScope ServerAdmin => _unique_ServerAdmin;

        public bool IsGenericFeatures => this._tag == Tags.GenericFeatures;

        public bool IsSftpFeature => this._tag == Tags.SftpFeature;

        public bool IsServerAdmin => this._tag == Tags.ServerAdmin;

        /// <summary>
        /// Reads the text <see cref="SignInScopesDeserializer.Map"/> writes: "sftp", "srv-admin" or "generic".
        /// </summary>
        public static SignInScope FromString(string value) =>
            value switch
            {
                "sftp" => SftpFeature,
                "srv-admin" => ServerAdmin,
                "generic" => GenericFeatures,
                _ => throw new FormatException("Unknown sign-in scope " + value),
            };

        public bool Equals(SignInScope other) => other is not null && other._tag == this._tag;

        public override bool Equals(object obj) => this.Equals(obj as SignInScope);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as SignInScope);

        public override int GetHashCode() => this._tag;

        public int GetHashCode(IEqualityComparer comparer) => this._tag;

        public int CompareTo(SignInScope other) => other is null ? 1 : this._tag.CompareTo(other._tag);

        public int CompareTo(object obj) => this.CompareTo(obj as SignInScope);

        public int CompareTo(object obj, IComparer comparer) => this.CompareTo(obj as SignInScope);

        public override string ToString() => this._tag switch
        {
            Tags.SftpFeature => "SftpFeature",
            Tags.ServerAdmin => "ServerAdmin",
            _ => "GenericFeatures",
        };
    }
}
