using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// What a web task shows when its run succeeds: nothing (the page stays), a message, or the
    /// last status message of the run. Each case keeps the message text it was configured with.
    /// </summary>
    [Serializable]
    public abstract class WebTaskSuccessBehaviour
    {
        public static class Tags
        {
            public const int Nothing = 0;
            public const int RenderMessage = 1;
            public const int UseLastStatusMessage = 2;
        }

        private WebTaskSuccessBehaviour()
        {
        }

        public abstract int Tag { get; }

        public static WebTaskSuccessBehaviour NewNothing(MessageText preservedText) => new Nothing(preservedText);
        public static WebTaskSuccessBehaviour NewRenderMessage(MessageText messageText) => new RenderMessage(messageText);
        public static WebTaskSuccessBehaviour NewUseLastStatusMessage(MessageText preservedText) => new UseLastStatusMessage(preservedText);

        public static WebTaskSuccessBehaviour DoNothing() => NewNothing(MessageText.PlainTextEmpty());

        public bool IsNothing => this.Tag == Tags.Nothing;
        public bool IsRenderMessage => this.Tag == Tags.RenderMessage;
        public bool IsUseLastStatusMessage => this.Tag == Tags.UseLastStatusMessage;

        // ReSharper disable InconsistentNaming
        [Serializable]
        public sealed class Nothing : WebTaskSuccessBehaviour
        {
            internal Nothing(MessageText preservedText) { this.preservedText = preservedText; }
            public override int Tag => Tags.Nothing;
            public MessageText preservedText { get; }
        }

        [Serializable]
        public sealed class RenderMessage : WebTaskSuccessBehaviour
        {
            internal RenderMessage(MessageText messageText) { this.messageText = messageText; }
            public override int Tag => Tags.RenderMessage;
            public MessageText messageText { get; }
        }

        [Serializable]
        public sealed class UseLastStatusMessage : WebTaskSuccessBehaviour
        {
            internal UseLastStatusMessage(MessageText preservedText) { this.preservedText = preservedText; }
            public override int Tag => Tags.UseLastStatusMessage;
            public MessageText preservedText { get; }
        }
        // ReSharper restore InconsistentNaming
    }
}
