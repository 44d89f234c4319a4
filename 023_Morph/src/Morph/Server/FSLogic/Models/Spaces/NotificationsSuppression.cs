using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// Whether a space suppresses repeated failure notifications: NoSuppression (tag 0) or
    /// RepetitiveErrorsSuppression (tag 1). AsString gives the case name and NewFromString reads it
    /// back. Compares by case, as F# compares a union.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class NotificationsSuppression : IEquatable<NotificationsSuppression>, System.Collections.IStructuralEquatable
    {
        public static class Tags
        {
            public const int NoSuppression = 0;
            public const int RepetitiveErrorsSuppression = 1;
        }

        private readonly int tag;

        private NotificationsSuppression(int tag)
        {
            this.tag = tag;
        }

        public static NotificationsSuppression NoSuppression { get; } = new NotificationsSuppression(Tags.NoSuppression);

        public static NotificationsSuppression RepetitiveErrorsSuppression { get; } = new NotificationsSuppression(Tags.RepetitiveErrorsSuppression);

        public int Tag => tag;

        public bool IsNoSuppression => tag == Tags.NoSuppression;

        public bool IsRepetitiveErrorsSuppression => tag == Tags.RepetitiveErrorsSuppression;

        public string AsString() => IsNoSuppression ? "NoSuppression" : "RepetitiveErrorsSuppression";

        /// <summary>
        /// Reads a case name as AsString writes it; any other text throws.
        /// </summary>
        public static NotificationsSuppression NewFromString(string value)
        {
            switch (value)
            {
                case "NoSuppression":
                    return NoSuppression;
                case "RepetitiveErrorsSuppression":
                    return RepetitiveErrorsSuppression;
                default:
                    throw new ArgumentException($"Unknown notifications suppression mode '{value}'", nameof(value));
            }
        }

        public bool Equals(NotificationsSuppression other) => other is not null && other.tag == tag;

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => Equals(obj as NotificationsSuppression);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => tag;

        public override bool Equals(object obj) => Equals(obj as NotificationsSuppression);

        public override int GetHashCode() => tag;

        public override string ToString() => AsString();
    }
}
