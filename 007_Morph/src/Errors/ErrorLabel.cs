using Morph.Controls;
using Morph.Util;

namespace Morph.Errors;

/// <summary>
/// A label that's used to show error text to the user.
/// </summary>
internal class ErrorLabel : ImageLabel
{
    /// <summary>
    /// Initializes a new instance of <see cref="ErrorLabel"/>.
    /// </summary>
    public ErrorLabel()
    {
        // The brush lookups throw if the resources cannot be found from this control at
        // construction time.
        Border.Background = (System.Windows.Media.Brush)FindResource("ErrorBackgroundBrush");
        Border.BorderBrush = (System.Windows.Media.Brush)FindResource("ErrorBorderBrush");
        Border.BorderThickness = new System.Windows.Thickness(1);
        Border.Padding = new System.Windows.Thickness(5);
        Image = ResourceHelper.GetImageSource("Warning");
    }
}
