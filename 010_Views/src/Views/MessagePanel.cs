using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// A panel that shows a message in place of content: an empty list's notice, or the error a
    /// window shows instead of its editor (its callers show and hide it through its visibility).
    /// </summary>
    internal sealed class MessagePanel : Border
    {
        private readonly TextBlock messageText;

        public MessagePanel()
        {
            messageText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
            Child = messageText;
        }

        public string Text
        {
            get { return messageText.Text; }
            set { messageText.Text = value; }
        }
    }
}
