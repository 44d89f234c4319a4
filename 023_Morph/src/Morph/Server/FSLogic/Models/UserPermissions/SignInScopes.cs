using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;

namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// The set of scopes one sign-in was made for.
    /// </summary>
    [Serializable]
    public sealed class SignInScopes : IEquatable<SignInScopes>
    {
        internal readonly FSharpSet<SignInScope> signInScopesPossibleValues;

        public SignInScopes(IEnumerable<SignInScope> scopes)
        {
            this.signInScopesPossibleValues = SetModule.OfSeq(scopes);
        }

        public FSharpSet<SignInScope> SignInScopesPossibleValues => this.signInScopesPossibleValues;

        /// <summary>True when the sign-in was made for the given scope.</summary>
        public bool HasScope(SignInScope scope) => this.signInScopesPossibleValues.Contains(scope);

        public bool Equals(SignInScopes other) => other is not null && this.signInScopesPossibleValues.Equals(other.signInScopesPossibleValues);

        public override bool Equals(object obj) => this.Equals(obj as SignInScopes);

        public override int GetHashCode() => this.signInScopesPossibleValues.GetHashCode();

        public override string ToString() => this.signInScopesPossibleValues.ToString();
    }
}
