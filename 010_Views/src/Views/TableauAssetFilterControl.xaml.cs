using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views;

/// <summary>
///     Interaction logic for TableauAssetFilterControl.xaml
/// </summary>
internal sealed partial class TableauAssetFilterControl : UserControl
{
    /// <summary>
    /// Mirrors the dependency property value so that Validate and ApplyToFilter can use it. Both
    /// use the null-forgiving operator, so they must run only after a filter has been assigned.
    /// </summary>
    private TableauAssetFilter? _filter;

    /// <summary>
    ///     Initializes a new instance of the <see cref="TableauAssetFilterControl" /> class.
    /// </summary>
    public TableauAssetFilterControl()
    {
        InitializeComponent();
    }

    /// <summary>
    ///     Identifies the TableauAssetFilter dependency property.
    /// </summary>
    public static readonly DependencyProperty TableauAssetFilterProperty =
        DependencyProperty.Register(
            nameof(TableauAssetFilter), typeof(TableauAssetFilter), typeof(TableauAssetFilterControl),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TableauFiltersChanged));

    /// <summary>
    ///     Gets or sets the asset filter.
    /// </summary>
    /// <value>The asset filter.</value>
    public TableauAssetFilter? TableauAssetFilter
    {
        // The property binds two-way by default. Edits are written into the same filter object by
        // ApplyToFilter, so no new value is pushed back through the binding.
        get => (TableauAssetFilter?)GetValue(TableauAssetFilterProperty);
        set => SetValue(TableauAssetFilterProperty, value);
    }

    /// <summary>
    ///     Handles a change of the asset filter.
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
    private static void TableauFiltersChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        var tableauAssetFilterControl = (TableauAssetFilterControl)d;
        tableauAssetFilterControl.SetTableauAssetFilter((TableauAssetFilter?)e.NewValue);
    }

    private void SetTableauAssetFilter(TableauAssetFilter? filter)
    {
        _filter = filter;
        LoadControlValuesFromTableauTableFilter();
    }

    private void LoadControlValuesFromTableauTableFilter()
    {
        // When the filter is cleared to null, the controls keep the values of the previous filter.
        if (_filter is null)
        {
            return;
        }

        SetName(_filter.Name);

        // A data-connection filter edits only its value, through the selector. MultipleValues and
        // Separator are neither loaded into the controls nor written back for it.
        if (_filter.TypeHint == TableauFilterTypeHint.DataConnection)
        {
            SetDataConnectionType(_filter.Value);
        }
        else
        {
            SetTextBoxValue(_filter.Value);

            SetMultipleValues(_filter.MultipleValues);
            SetTextSeparatorType(TextSeparator.TextSeparatorTypeFromString(_filter.Separator));
        }

        // fixed or prompt
        if (_filter.TypeHint == TableauFilterTypeHint.Prompt)
        {
            valueBox.SetPlaceholder(ResourceStrings.ResolveString(548550593));
        }
        else
        {
            valueBox.SetPlaceholder(string.Empty);
        }

        typeIcon.Source = GetTypeHintIcon(_filter.TypeHint);
        typeIcon.ToolTip = EnumUtil.GetEnumDescription(_filter.TypeHint);
        // Visibility depends on the toggle state set above, so this must run after
        // SetMultipleValues.
        SetStateAccordingToTableauFilterType();
    }

    /// <summary>
    ///     Checks the validity of input.
    /// </summary>
    /// <param name="addMssgIfboxEmpty">If set, will add message when box empty.</param>
    /// <returns></returns>
    public bool Validate(Action? addMssgIfboxEmpty)
    {
        if (!nameBox.ValidateInput(ResourceStrings.ResolveString(548613903), false, addMssgIfboxEmpty, false))
        {
            return false;
        }

        // A data-connection filter takes its value from the selector, so the value box is
        // validated only for the other types.
        if (_filter!.TypeHint != TableauFilterTypeHint.DataConnection && !valueBox.ValidateInput(
                ResourceStrings.ResolveString(548551810), false, addMssgIfboxEmpty, false))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    ///     Load information from controls to the selected tableau filter.
    /// </summary>
    public void ApplyToFilter()
    {
        _filter!.Name = GetName();

        // if it is a data connection, the value will be static text
        if (_filter.TypeHint == TableauFilterTypeHint.DataConnection)
        {
            _filter.Value = GetDataConnectionType();
        }
        else
        {
            _filter.Value = GetTextBoxValue();
            _filter.MultipleValues = GetMultipleValues();
            // When multiple values are off, the separator is stored as None, whatever is selected
            // in the combo box.
            _filter.Separator = _filter.MultipleValues
                ? TextSeparator.TextSeparatorToString(GetTextSeparatorType())
                : TextSeparator.TextSeparatorToString(TextSeparatorType.NoSeparator);
        }
    }

    /// <summary>
    ///     Focuses the name box.
    /// </summary>
    public void FocusNameBox()
    {
        nameBox.Focus();
    }

    private void SetStateAccordingToTableauFilterType()
    {
        // The separator label and combo box are shown only while multiple values are on. This runs
        // on load and on filter change, not when the toggle flips.
        WpfUtil.SetVisibility(GetMultipleValues(), separatorLabel, cmbSeparatorChar);

        // data connection section
        WpfUtil.SetVisibility(_filter!.TypeHint == TableauFilterTypeHint.DataConnection,
            boolSelector);

        // value section
        WpfUtil.SetVisibility(_filter.TypeHint != TableauFilterTypeHint.DataConnection, grdValue,
            valueBox);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Repeats the visibility pass on Loaded, because the filter may be assigned before the
        // control is loaded. This pass needs a filter to be assigned by then.
        SetStateAccordingToTableauFilterType();
    }

    /// <summary>
    ///     Gets the name.
    /// </summary>
    public string GetName()
    {
        return nameBox.Text;
    }

    /// <summary>
    ///     Sets the name.
    /// </summary>
    /// <param name="s">The String.</param>
    public void SetName(string s)
    {
        nameBox.Text = s;
    }

    /// <summary>
    ///     Gets the value.
    /// </summary>
    private string GetTextBoxValue()
    {
        return valueBox.Text;
    }

    /// <summary>
    ///     Sets the value.
    /// </summary>
    /// <param name="s">The String.</param>
    private void SetTextBoxValue(string s)
    {
        valueBox.Text = s;
    }

    /// <summary>
    ///     Gets the data connection type.
    /// </summary>
    private string GetDataConnectionType()
    {
        // Index 0 maps to one resource string; every other index, including -1 when nothing is
        // selected, maps to the second.
        if (boolSelector.SelectedIndex == 0)
        {
            return ResourceStrings.ResolveString(548550628);
        }

        return ResourceStrings.ResolveString(548550640);
    }

    /// <summary>
    ///     Sets the data connection type.
    /// </summary>
    /// <param name="s">The String.</param>
    private void SetDataConnectionType(string s)
    {
        // The comparison ignores case. Any value that does not match the resource string,
        // including an empty one, selects index 1.
        if (!StringUtil.AreStringsEqualCaseInsensitive(s, ResourceStrings.ResolveString(548550553)))
        {
            boolSelector.SelectedIndex = 1;
        }
        else
        {
            boolSelector.SelectedIndex = 0;
        }
    }

    /// <summary>
    ///     Gets whether multiple values are allowed.
    /// </summary>
    private bool GetMultipleValues()
    {
        // Assumes the toggle is never left in the indeterminate (null) state.
        return multipleToggle.IsChecked!.Value;
    }

    /// <summary>
    ///     Sets whether multiple values are allowed.
    /// </summary>
    /// <param name="b">if set to <c>true</c> [b].</param>
    private void SetMultipleValues(bool b)
    {
        multipleToggle.IsChecked = b;
    }

    /// <summary>
    ///     Gets the separator.
    /// </summary>
    /// <value>The separator.</value>
    private TextSeparatorType GetTextSeparatorType()
    {
        return cmbSeparatorChar.SelectedEnumValue<TextSeparatorType>();
    }

    /// <summary>
    ///     Sets the separator.
    /// </summary>
    /// <param name="separator">The separator.</param>
    private void SetTextSeparatorType(TextSeparatorType separator)
    {
        // Only Comma, Semicolon and NewLine are offered. The stored separator is passed
        // separately, so None or another type still reaches Initialize.
        cmbSeparatorChar.Initialize(separator, TextSeparatorType.Comma, TextSeparatorType.Semicolon,
            TextSeparatorType.NewLine);
    }

    /// <summary>
    ///     Gets the icon for a filter type hint.
    /// </summary>
    /// <param name="filterTypeHint">The filter type hint.</param>
    public static ImageSource GetTypeHintIcon(TableauFilterTypeHint filterTypeHint)
    {
        switch (filterTypeHint)
        {
            case TableauFilterTypeHint.Prompt:
                return ResourceLoader.GetImage(ResourceStrings.ResolveString(548550542));
            case TableauFilterTypeHint.DataConnection:
                return ResourceLoader.GetImage("sql_server_table_16xLG_color.png");
        }

        // Any type hint other than Prompt and DataConnection uses the server icon.
        return ResourceLoader.GetImage("server.png");
    }
}
