using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// A text shown to web space users, as plain text or as HTML.
    /// </summary>
    [Serializable]
    public abstract class MessageText
    {
        public static class Tags
        {
            public const int PlainText = 0;
            public const int Html = 1;
        }

        private MessageText()
        {
        }

        public abstract int Tag { get; }

        public static MessageText NewPlainText(string text) => new PlainText(text);
        public static MessageText NewHtml(string html) => new Html(html);
        public static MessageText PlainTextEmpty() => NewPlainText(string.Empty);

        public bool IsPlainText => this.Tag == Tags.PlainText;
        public bool IsHtml => this.Tag == Tags.Html;

        [Serializable]
        public sealed class PlainText : MessageText
        {
            internal PlainText(string text) { this.text = text; }
            public override int Tag => Tags.PlainText;
            // ReSharper disable once InconsistentNaming
            public string text { get; }
        }

        [Serializable]
        public sealed class Html : MessageText
        {
            internal Html(string html) { this.html = html; }
            public override int Tag => Tags.Html;
            // ReSharper disable once InconsistentNaming
            public string html { get; }
        }
    }
}
