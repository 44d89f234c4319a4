using System.Windows;
using System.Windows.Controls;

/// <summary>
/// The line of text shown in place of a list that has nothing in it (the fixed width column editor
/// shows it while there are no columns) or in place of content that failed (the licence purchase
/// error); its users set Text and Margin and show or hide it.
/// </summary>
internal sealed class EmptyListNotice : TextBlock
{
    public EmptyListNotice()
    {
        TextWrapping = TextWrapping.Wrap;
        VerticalAlignment = VerticalAlignment.Center;
    }
}
