using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.FSLogic.Models.AuthorizationModels
{
    /// <summary>
    /// The verdict of an authorization check, as the F# union
    /// <c>Success | Failure of (IAuthorizationRequirement * AuthorizationFailureReason)[]</c> shows itself to C#.
    /// </summary>
    [Serializable]
    public abstract class AuthorizationResult : IEquatable<AuthorizationResult>
    {
        public static class Tags
        {
            public const int Success = 0;
            public const int Failure = 1;
        }

        private static readonly AuthorizationResult _unique_Success = new _Success();

        private AuthorizationResult()
        {
        }

        public abstract int Tag { get; }

        public static AuthorizationResult Success => _unique_Success;

        public static AuthorizationResult NewFailure(Tuple<IAuthorizationRequirement, AuthorizationFailureReason>[] item) => new Failure(item);

        public bool IsSuccess => this.Tag == Tags.Success;

        public bool IsFailure => this.Tag == Tags.Failure;

        /// <summary>True when every requirement was authorized.</summary>
        public bool Succeeded => this.IsSuccess;

        /// <summary>The reasons of the failed requirements; none for a success.</summary>
        public IEnumerable<AuthorizationFailureReason> GetFailureReasons() =>
            this is Failure f ? f.item.Select(x => x.Item2) : Enumerable.Empty<AuthorizationFailureReason>();

        /// <summary>The verdict and the reasons of the failed requirements, for callers that take both at once.</summary>
        public void Deconstruct(out bool succeeded, out IEnumerable<AuthorizationFailureReason> failureReasons)
        {
            succeeded = this.Succeeded;
            failureReasons = this.GetFailureReasons();
        }

        /// <summary>The message of the first failed requirement, for a refusal told in one line.</summary>
        public string GetSingleFailMessage() =>
            this.GetFailureReasons().Select(x => x?.Message).FirstOrDefault(x => !string.IsNullOrEmpty(x))
            ?? "Unable to authorize the requested action.";

        /// <summary>The exception that reports this result as a refusal.</summary>
        public OperationNotAuthorizedException AsException() =>
            new OperationNotAuthorizedException(
                this is Failure f && f.item.Length > 0
                    ? string.Join("; ", f.item.Select(x => x.Item2?.Message))
                    : "Unable to authorize the requested action.",
                this is Failure g ? g.item : Array.Empty<Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>());

        [Serializable]
        public sealed class _Success : AuthorizationResult
        {
            public override int Tag => Tags.Success;
        }

        [Serializable]
        public sealed class Failure : AuthorizationResult
        {
            internal readonly Tuple<IAuthorizationRequirement, AuthorizationFailureReason>[] item;

            internal Failure(Tuple<IAuthorizationRequirement, AuthorizationFailureReason>[] item)
            {
                this.item = item;
            }

            public override int Tag => Tags.Failure;

            public Tuple<IAuthorizationRequirement, AuthorizationFailureReason>[] Item => this.item;
        }

        public bool Equals(AuthorizationResult other)
        {
            if (other is null || other.Tag != this.Tag) return false;
            return this is not Failure f || f.item.SequenceEqual(((Failure)other).item);
        }

        public override bool Equals(object obj) => this.Equals(obj as AuthorizationResult);

        public override int GetHashCode() => this is Failure f ? HashCode.Combine(this.Tag, f.item.Length) : this.Tag;

        public override string ToString() => this is Failure f ? $"Failure [{f.item.Length}]" : "Success";
    }
}
