#nullable enable

using System.Windows;
using System.Windows.Controls;

/// <summary>
/// The check box builder in the form the App.Views check list calls it (content, checked state, margin, tag,
/// alignments, check and uncheck handlers) for a check box of the caller's type: the same steps as
/// <see cref="CreateCheckBox"/>, making the App.Views.DragCheckBox that the list holds.
/// </summary>
internal static partial class ControlFactory
{
    public static T CreateCheckBox<T>(object content, bool? isChecked, Thickness? margin, object? tag, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, RoutedEventHandler? checkHandler, RoutedEventHandler? uncheckHandler)
        where T : CheckBox, new()
    {
        // The left padding of 5 spaces the content away from the check box glyph, as CreateCheckBox does.
        T result = new T()
        {
            Content = content,
            IsChecked = isChecked,
            Padding = new Thickness(5, 0, 0, 0),
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,
            Tag = tag
        };

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (checkHandler != null)
            result.Checked += checkHandler;

        if (uncheckHandler != null)
            result.Unchecked += uncheckHandler;

        return result;
    }
}
