using System;

namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// How a space's connectors repository is encrypted: None (the server's own lock) | Passphrase of
    /// the passphrase | ToAssign (encryption not chosen yet). F# union shape: Tag, NewPassphrase, the case
    /// classes (the crypto provider factory reads the passphrase from the case's _value).
    /// </summary>
    [Serializable]
    public abstract class RepositoryEncryptionConfig : IEquatable<RepositoryEncryptionConfig>
    {
        public static class Tags
        {
            public const int None = 0;
            public const int Passphrase = 1;
            public const int ToAssign = 2;
        }

        private static readonly RepositoryEncryptionConfig _unique_None = new _None();
        private static readonly RepositoryEncryptionConfig _unique_ToAssign = new _ToAssign();

        private RepositoryEncryptionConfig()
        {
        }

        public abstract int Tag { get; }

        public static RepositoryEncryptionConfig None => _unique_None;
        public static RepositoryEncryptionConfig ToAssign => _unique_ToAssign;
        public static RepositoryEncryptionConfig NewPassphrase(string value) => new Passphrase(value);

        public bool IsNone => this.Tag == Tags.None;
        public bool IsPassphrase => this.Tag == Tags.Passphrase;
        public bool IsToAssign => this.Tag == Tags.ToAssign;

        [Serializable]
        internal sealed class _None : RepositoryEncryptionConfig
        {
            public override int Tag => Tags.None;
        }

        [Serializable]
        internal sealed class _ToAssign : RepositoryEncryptionConfig
        {
            public override int Tag => Tags.ToAssign;
        }

        [Serializable]
        public sealed class Passphrase : RepositoryEncryptionConfig
        {
            internal readonly string _value;

            internal Passphrase(string value)
            {
                this._value = value;
            }

            public override int Tag => Tags.Passphrase;

            public string Item => this._value;
        }

        public bool Equals(RepositoryEncryptionConfig other) =>
            other is not null && other.Tag == this.Tag
            && (this is not Passphrase p || string.Equals(p._value, ((Passphrase)other)._value));

        public override bool Equals(object obj) => this.Equals(obj as RepositoryEncryptionConfig);

        public override int GetHashCode() => this is Passphrase p ? HashCode.Combine(this.Tag, p._value) : this.Tag;

        public override string ToString() => this.Tag switch
        {
            Tags.None => "None",
            Tags.Passphrase => "Passphrase",
            _ => "ToAssign",
        };
    }
}
