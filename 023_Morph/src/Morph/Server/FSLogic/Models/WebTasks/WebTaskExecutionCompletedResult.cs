using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// What a finished web task execution shows its web user (an F# union), as the execution handler reports it to
    /// the gateway: completed with no text of its own, or a plain text message.
    /// </summary>
    [Serializable]
    public abstract class WebTaskExecutionCompletedResult
    {
        public static class Tags
        {
            public const int Completed = 0;
            public const int PlainText = 1;
        }

        private WebTaskExecutionCompletedResult()
        {
        }

        public abstract int Tag { get; }

        public static WebTaskExecutionCompletedResult Completed { get; } = new _Completed();

        public static WebTaskExecutionCompletedResult NewPlainText(string message) => new PlainText(message);

        public bool IsCompleted => this.Tag == Tags.Completed;
        public bool IsPlainText => this.Tag == Tags.PlainText;

        [Serializable]
        private sealed class _Completed : WebTaskExecutionCompletedResult
        {
            public override int Tag => Tags.Completed;
        }

        [Serializable]
        public sealed class PlainText : WebTaskExecutionCompletedResult
        {
            // ReSharper disable once InconsistentNaming
            internal readonly string _message;

            internal PlainText(string message)
            {
                this._message = message;
            }

            public override int Tag => Tags.PlainText;

            public string Message => this._message;
        }
    }
}
