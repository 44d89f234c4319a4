/*
 * Draws each row of a checkable list as a four-column grid: a thin marker bar, a check box, an
 * image and text. The constructor configures the list and makes it a shared-size scope, so the
 * marker column takes one width across all rows. BuildItemVisualTree then fills the grid built by
 * GetStackPanel with the bar from GetRectangle and with the check box, image and text factories
 * from the base class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;


namespace Views;

internal sealed class SharedSizeRowTemplate : CheckableListBox
{
    public SharedSizeRowTemplate()
    {
        Configure(true,
            Strings.TabOffsetRange,
            Strings.TabAvailable,
            Strings.Header_FloatingPointConversionError,
            Strings.CheckBox_SubstituteMissingEmbeddedContent,
            Strings.CheckBox_ImportProlog
        );
        // Column 0 of every row belongs to the Left0Border size group, and this scope makes WPF
        // size that column to the widest row, so the check boxes and text line up whether or not a
        // row shows its marker.
        Grid.SetIsSharedSizeScope(this, true);
    }

    protected override FrameworkElementFactory BuildItemVisualTree()
    {
        var dataTemplate = GetStackPanel();
        var path = GetRectangle();
        path.SetValue(Grid.ColumnProperty, 0);
        dataTemplate.AppendChild(path);

        var stackPanel = CreateCheckBoxFactory(CheckBoxPath);
        stackPanel.SetValue(Grid.ColumnProperty, 1);
        dataTemplate.AppendChild(stackPanel);

        var contentStackPanel = CreateImageFactory(ImagePath, ImageTooltipPath);
        contentStackPanel.SetValue(Grid.ColumnProperty, 2);
        dataTemplate.AppendChild(contentStackPanel);

        var left1StackPanel = CreateTextBlockFactory(PrimaryTextPath, SecondaryTextPath, false, 0);
        left1StackPanel.SetValue(Grid.ColumnProperty, 3);
        dataTemplate.AppendChild(left1StackPanel);
        return dataTemplate;
    }

    /// <summary>
    /// Builds a 2-pixel bar stretched to row height, filled from the Current_SelectedTextColor
    /// resource and shown only while the row item's IsInWork is true; when it is false the
    /// converter collapses the bar. With margins of 3 on the left and 0 on the right, a visible bar
    /// needs 5 pixels, which the shared column then reserves in every row.
    /// </summary>
    private FrameworkElementFactory GetRectangle()
    {
        var border = new FrameworkElementFactory(typeof(System.Windows.Shapes.Rectangle));
        border.SetValue(MarginProperty, new Thickness(3, 3, 0, 3));
        border.SetValue(WidthProperty, 2.0);
        border.SetValue(VerticalAlignmentProperty, VerticalAlignment.Stretch);
        border.SetValue(System.Windows.Shapes.Shape.FillProperty, (Brush)FindResource(nameof(WpfAppearance.Current_SelectedTextColor)));
        var visibilityBinding = new Binding(nameof(CheckableListBox.IsInWork))
        {
            Converter = new BooleanToVisibilityConverter(),
        };
        border.SetBinding(VisibilityProperty, visibilityBinding);
        return border;
    }

    private static FrameworkElementFactory GetStackPanel()
    {
        var stackPanel = new FrameworkElementFactory(typeof(Grid));
        var column0Definition = new FrameworkElementFactory(typeof(ColumnDefinition));
        column0Definition.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
        column0Definition.SetValue(DefinitionBase.SharedSizeGroupProperty, nameof(CheckableListBox.Left0Border));
        var column1Definition = new FrameworkElementFactory(typeof(ColumnDefinition));
        column1Definition.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
        var column2Definition = new FrameworkElementFactory(typeof(ColumnDefinition));
        column2Definition.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
        var column3Definition = new FrameworkElementFactory(typeof(ColumnDefinition));
        // The star column gives the text all the width left after the three auto-sized columns.
        column3Definition.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star));
        stackPanel.AppendChild(column0Definition);
        stackPanel.AppendChild(column1Definition);
        stackPanel.AppendChild(column2Definition);
        stackPanel.AppendChild(column3Definition);
        return stackPanel;
    }
}
