using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// One field of a record result: empty, a text, or a stream left in the output mailbox under a token (an F# union).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class ComputationResultRecordValue
    {
        private static readonly ComputationResultRecordValue nothing = new _Nothing();

        private ComputationResultRecordValue()
        {
        }

        public static ComputationResultRecordValue Nothing => nothing;

        public static ComputationResultRecordValue NewText(string value) => new Text(value);

        public static ComputationResultRecordValue NewStreamed(string outputToken) => new Streamed(outputToken);

        public bool IsNothing => this is _Nothing;

        public bool IsText => this is Text;

        public bool IsStreamed => this is Streamed;

        /// <summary>The text of a Text value; None for the other cases.</summary>
        public Microsoft.FSharp.Core.FSharpOption<string> AsTextOrNone() =>
            this is Text text ? Microsoft.FSharp.Core.FSharpOption<string>.Some(text.value) : Microsoft.FSharp.Core.FSharpOption<string>.None;

        [Serializable]
        internal sealed class _Nothing : ComputationResultRecordValue
        {
        }

        [Serializable]
        public sealed class Text : ComputationResultRecordValue
        {
            internal Text(string value)
            {
                this.value = value;
            }

            public string value { get; }
        }

        [Serializable]
        public sealed class Streamed : ComputationResultRecordValue
        {
            internal Streamed(string outputToken)
            {
                this.outputToken = outputToken;
            }

            public string outputToken { get; }
        }
    }
}
