using System;

namespace Morph.Server.FSLogic.Helpers
{
    /// <summary>
    /// The result of an operation that returns nothing on success: Success, or Failure with the
    /// error (an F# union; Success is tag 0, Failure tag 1).
    /// </summary>
    [Serializable]
    public abstract class UnitResult<TError>
    {
        private UnitResult() { }

        public abstract int Tag { get; }

        public bool IsSuccess => this is SuccessCase;
        public bool IsFailure => this is Failure;

        public static UnitResult<TError> Success { get; } = new SuccessCase();

        public static UnitResult<TError> NewFailure(TError item) => new Failure(item);

        internal sealed class SuccessCase : UnitResult<TError>
        {
            public override int Tag => 0;
        }

        public sealed class Failure : UnitResult<TError>
        {
            internal readonly TError item;

            internal Failure(TError item)
            {
                this.item = item;
            }

            public TError Item => item;

            public override int Tag => 1;
        }
    }
}
