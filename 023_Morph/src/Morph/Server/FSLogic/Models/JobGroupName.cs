using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The name of a task group in a space. A name is parsed from text before it is used (a blank name
    /// is refused); a task without a group has none. Structural equality on the name, ordinal.
    /// </summary>
    [Serializable]
    public sealed class JobGroupName : IEquatable<JobGroupName>, IStructuralEquatable
    {
        internal readonly string _name;

        private JobGroupName(string name)
        {
            this._name = name;
        }

        public string name => this._name;

        public static JobGroupName NewFromString(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Task group name is empty", nameof(name));
            }

            return new JobGroupName(name);
        }

        /// <summary>None for a missing or blank name.</summary>
        public static FSharpOption<JobGroupName> NewFromNullableString(string name) =>
            string.IsNullOrWhiteSpace(name) ? FSharpOption<JobGroupName>.None : FSharpOption<JobGroupName>.Some(new JobGroupName(name));

        public string AsString() => this._name;

        public bool Equals(JobGroupName other) => other is not null && string.Equals(this._name, other._name, StringComparison.Ordinal);

        public bool Equals(object other, IEqualityComparer comparer) => this.Equals(other as JobGroupName);

        public override bool Equals(object obj) => this.Equals(obj as JobGroupName);

        public int GetHashCode(IEqualityComparer comparer) => this.GetHashCode();

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(this._name);

        public override string ToString() => this._name;
    }
}
