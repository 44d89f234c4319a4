using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The user-editable part of a user group: its notes.
    /// </summary>
    [Serializable]
    public sealed class UserGroupContent : IEquatable<UserGroupContent>
    {
        internal readonly FSharpOption<string> notes;

        public UserGroupContent(FSharpOption<string> notes)
        {
            this.notes = notes;
        }

        public FSharpOption<string> Notes => this.notes;

        public bool Equals(UserGroupContent other) => other is not null && Equals(this.notes, other.notes);

        public override bool Equals(object obj) => this.Equals(obj as UserGroupContent);

        public override int GetHashCode() => this.notes == null ? 0 : this.notes.GetHashCode();
    }
}
