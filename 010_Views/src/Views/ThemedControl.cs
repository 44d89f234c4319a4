/*
 * Clearable text box that applies the morphLoad2 style resource when constructed.
 */
using System.Windows;


namespace Views
{
    #pragma warning disable

    internal sealed class ThemedControl : ClearableTextBox
    {
        public ThemedControl()
        {
            Style = (Style)FindResource("morphLoad2");
        }
    }
}
