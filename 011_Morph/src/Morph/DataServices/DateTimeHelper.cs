using System;
using Microsoft.FSharp.Core;
using Morph.DataServices.Aux.DateTimeFormat;

namespace Morph.DataServices
{
    /// <summary>
    /// Detection of the date format of a text, through the date-time format detector.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class DateTimeHelper
    {
        /// <summary>
        /// The outcome of a detection: exactly one format fits (Unique, with its .NET format
        /// string), several fit (Ambiguous), or none (NotDetected).
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class DetectionResult
        {
            public static class Tags
            {
                public const int Unique = 0;
                public const int Ambiguous = 1;
                public const int NotDetected = 2;
            }

            internal readonly int _tag;

            internal DetectionResult(int tag)
            {
                _tag = tag;
            }

            public int Tag => _tag;

            public bool IsUnique => _tag == Tags.Unique;

            public bool IsAmbiguous => _tag == Tags.Ambiguous;

            public bool IsNotDetected => _tag == Tags.NotDetected;

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static DetectionResult NewUnique(string fmt) => new Unique(fmt);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static DetectionResult Ambiguous_ => Ambiguous.Instance;

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static DetectionResult NotDetected_ => NotDetected.Instance;

            [Serializable]
            public sealed class Unique : DetectionResult
            {
                internal readonly string fmt;

                internal Unique(string fmt) : base(Tags.Unique)
                {
                    this.fmt = fmt;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public string Fmt => fmt;
            }

            [Serializable]
            public sealed class Ambiguous : DetectionResult
            {
                internal static readonly Ambiguous Instance = new Ambiguous();

                internal Ambiguous() : base(Tags.Ambiguous)
                {
                }
            }

            [Serializable]
            public sealed class NotDetected : DetectionResult
            {
                internal static readonly NotDetected Instance = new NotDetected();

                internal NotDetected() : base(Tags.NotDetected)
                {
                }
            }
        }

        /// <summary>
        /// Detects the format of one date text, strictly: a day and month that could be swapped
        /// make it ambiguous.
        /// </summary>
        public static DetectionResult dectectDateText(string text)
        {
            switch (DateTimeFormatDetector.DetectFormat(new[] { text }, true, out string format))
            {
                case FormatDetectionResult.Success:
                    return DetectionResult.NewUnique(format);
                case FormatDetectionResult.FailAmbiguous:
                    return DetectionResult.Ambiguous_;
                default:
                    return DetectionResult.NotDetected_;
            }
        }
    }
}
