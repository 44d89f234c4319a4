using System;
using System.Collections.Generic;

namespace Morph.Server.FSLogic.Models.AuthorizationModels
{
    /// <summary>
    /// What one handler answers for one requirement, as the F# union
    /// <c>Authorize | NotApplicable | Deny of AuthorizationFailureReason</c> shows itself to C#.
    /// </summary>
    [Serializable]
    public abstract class RequirementResult : IEquatable<RequirementResult>
    {
        public static class Tags
        {
            public const int Authorize = 0;
            public const int NotApplicable = 1;
            public const int Deny = 2;
        }

        private static readonly RequirementResult _unique_Authorize = new _Authorize();
        private static readonly RequirementResult _unique_NotApplicable = new _NotApplicable();

        private RequirementResult()
        {
        }

        public abstract int Tag { get; }

        public static RequirementResult Authorize => _unique_Authorize;

        public static RequirementResult NotApplicable => _unique_NotApplicable;

        public static RequirementResult NewDeny(AuthorizationFailureReason item) => new Deny(item);

        public bool IsAuthorize => this.Tag == Tags.Authorize;

        public bool IsNotApplicable => this.Tag == Tags.NotApplicable;

        public bool IsDeny => this.Tag == Tags.Deny;

        [Serializable]
        public sealed class _Authorize : RequirementResult
        {
            public override int Tag => Tags.Authorize;
        }

        [Serializable]
        public sealed class _NotApplicable : RequirementResult
        {
            public override int Tag => Tags.NotApplicable;
        }

        [Serializable]
        public sealed class Deny : RequirementResult
        {
            internal readonly AuthorizationFailureReason item;

            internal Deny(AuthorizationFailureReason item)
            {
                this.item = item;
            }

            public override int Tag => Tags.Deny;

            public AuthorizationFailureReason Item => this.item;
        }

        public bool Equals(RequirementResult other)
        {
            if (other is null || other.Tag != this.Tag) return false;
            return this is not Deny d || EqualityComparer<AuthorizationFailureReason>.Default.Equals(d.item, ((Deny)other).item);
        }

        public override bool Equals(object obj) => this.Equals(obj as RequirementResult);

        public override int GetHashCode() => this is Deny d ? HashCode.Combine(this.Tag, d.item) : this.Tag;

        public override string ToString() => this is Deny d ? $"Deny {d.item?.message}" : (this.Tag == Tags.Authorize ? "Authorize" : "NotApplicable");
    }
}
