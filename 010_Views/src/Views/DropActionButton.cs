using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views;

/// <summary>
/// The button of a file item that dragged files are dropped on: it shows the icon and text of the drop action and is
/// highlighted while a drop hovers over it.
/// </summary>
internal sealed class DropActionButton : Border
{
    private readonly Image image = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) };
    private readonly TextBlock textBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
    private bool isHighlighted;

    public DropActionButton()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(image);
        panel.Children.Add(textBlock);
        Child = panel;
        BorderThickness = new Thickness(1);
        Padding = new Thickness(4, 2, 4, 2);
    }

    public ImageSource Image
    {
        get => image.Source;
        set => image.Source = value;
    }

    public string Text
    {
        get => textBlock.Text;
        set => textBlock.Text = value;
    }

    public bool IsHighlighted
    {
        get => isHighlighted;
        set
        {
            isHighlighted = value;
            BorderBrush = value ? SystemColors.HighlightBrush : null;
        }
    }
}
