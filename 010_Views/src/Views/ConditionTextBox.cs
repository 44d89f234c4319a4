/*
 * A label used like a text box: Text writes Content, and its getter calls ToString on Content, so
 * Content must be set first.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    internal sealed class ConditionTextBox : Label
    {
        public ConditionTextBox()
        {
            Padding = new Thickness(0);
            VerticalContentAlignment = VerticalAlignment.Center;
        }

        public string Text
        {
            get
            {
                return Content.ToString();
            }
            set
            {
                Content = value;
            }
        }
    }
}
