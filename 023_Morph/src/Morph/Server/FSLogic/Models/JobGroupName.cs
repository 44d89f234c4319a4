using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The name of the group a task is listed in (an F# single-case union over the name).
    /// </summary>
    [Serializable]
    public sealed class JobGroupName : IEquatable<JobGroupName>, IStructuralEquatable
    {
        internal readonly string _name;

        private JobGroupName(string name)
        {
            this._name = name;
        }

        /// <summary>
        /// A blank name is no group name: it throws.
        /// </summary>
        public static JobGroupName NewFromString(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("A task group name can't be empty.", nameof(name));
            return new JobGroupName(name);
        }

        /// <summary>
        /// None for a null or blank name (a task without a group).
        /// </summary>
        public static FSharpOption<JobGroupName> NewFromNullableString(string name) =>
            string.IsNullOrWhiteSpace(name) ? FSharpOption<JobGroupName>.None : FSharpOption<JobGroupName>.Some(new JobGroupName(name));

        public string AsString() => this._name;

        public bool Equals(JobGroupName other) => other is not null && string.Equals(this._name, other._name, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as JobGroupName);

        public bool Equals(object obj, IEqualityComparer comp) => this.Equals(obj as JobGroupName);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(this._name);

        public int GetHashCode(IEqualityComparer comp) => this.GetHashCode();

        public override string ToString() => this._name;
    }
}
