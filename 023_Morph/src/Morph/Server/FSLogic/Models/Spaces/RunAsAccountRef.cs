using System;

namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// Refers to a run-as account (a computing agent worker) by its id. Two refs are equal when
    /// their ids are equal, so a ref serves as a dictionary key. The default account has the empty id.
    /// </summary>
    [Serializable]
    public sealed class RunAsAccountRef : IEquatable<RunAsAccountRef>
    {
        private readonly Guid id;

        private RunAsAccountRef(Guid id)
        {
            this.id = id;
        }

        public static RunAsAccountRef Default { get; } = new RunAsAccountRef(Guid.Empty);

        public Guid Id => id;

        public bool IsDefault => id == Guid.Empty;

        /// <summary>
        /// The name shown when the account itself can't be found: its id.
        /// </summary>
        public string FallbackName => id.ToString();

        public static RunAsAccountRef FromId(Guid id) => new RunAsAccountRef(id);

        /// <summary>
        /// The token FromStringToken reads back.
        /// </summary>
        public string ToStringToken() => id.ToString("D");

        public static RunAsAccountRef FromStringToken(string token)
        {
            if (token == null) throw new ArgumentNullException(nameof(token));
            return new RunAsAccountRef(Guid.Parse(token));
        }

        public bool Equals(RunAsAccountRef other) => other is not null && other.id == id;

        public override bool Equals(object obj) => Equals(obj as RunAsAccountRef);

        public override int GetHashCode() => id.GetHashCode();

        public static bool operator ==(RunAsAccountRef left, RunAsAccountRef right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(RunAsAccountRef left, RunAsAccountRef right) => !(left == right);

        public override string ToString() => ToStringToken();
    }
}
