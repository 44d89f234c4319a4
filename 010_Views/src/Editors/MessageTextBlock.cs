using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// A message line of the editors (a hint, a status or an error text under the inputs); its pages set only its
    /// Text and Visibility, so it is a text block that wraps its text.
    /// </summary>
    internal class MessageTextBlock : TextBlock
    {
        public MessageTextBlock()
        {
            TextWrapping = TextWrapping.Wrap;
        }
    }
}
