using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The user-editable part of a user account: its name, full name, e-mail, notes and state.
    /// </summary>
    [Serializable]
    public sealed class UserAccountContent : IEquatable<UserAccountContent>, IStructuralEquatable
    {
        internal UserName userName;
        internal FSharpOption<string> fullName;
        internal FSharpOption<string> email;
        internal FSharpOption<string> notes;
        internal UserAccountState state;

        public UserAccountContent(UserName userName, FSharpOption<string> fullName, FSharpOption<string> email, FSharpOption<string> notes, UserAccountState state)
        {
            this.userName = userName;
            this.fullName = fullName;
            this.email = email;
            this.notes = notes;
            this.state = state;
        }

        public UserName UserName => this.userName;

        public FSharpOption<string> FullName => this.fullName;

        public FSharpOption<string> Email => this.email;

        public FSharpOption<string> Notes => this.notes;

        public UserAccountState State => this.state;

        /// <summary>The same content with another state.</summary>
        public UserAccountContent WithState(UserAccountState newState) =>
            new UserAccountContent(this.userName, this.fullName, this.email, this.notes, newState);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is UserAccountContent other
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.userName, other.userName)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.fullName, other.fullName)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.email, other.email)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.notes, other.notes)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.state, other.state);

        public bool Equals(UserAccountContent other) => this.Equals(other, LanguagePrimitives.GenericEqualityComparer);

        public override bool Equals(object obj) => this.Equals(obj, LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.state) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.notes) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.email) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.fullName) + ((num << 6) + (num >> 2)));
            return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.userName) + ((num << 6) + (num >> 2)));
        }

        public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
}
