using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

#nullable enable
namespace Views;

/// <summary>
/// Allows the user to choose a Microsoft Teams bot channel.
/// </summary>
internal sealed class TeamsBotChannelEditor : UserControl
{
    /// <summary>
    /// The list, URL, parameter and column strings double as option labels and as the keys that map
    /// the selected option back to a selection type, so each must stay distinct after localization.
    /// </summary>
    private static readonly string SelectFromListText = Localizer.Localize(ResourceStrings.ResolveString(548554029));
    private static readonly string EnterUrlText = Localizer.Localize(ResourceStrings.ResolveString(548581214));
    private static readonly string FromParameterText = Localizer.Localize(ResourceStrings.ResolveString(548581196));
    private static readonly string FromColumnText = Localizer.Localize(ResourceStrings.ResolveString(548581238));

    private readonly TextBlock labelText;
    private readonly SelectionOptionControl typeOptions;
    private readonly ActionTextBox urlTextBox;
    private readonly ParameterComboBox parameterComboBox;
    private readonly MissableItemComboBox columnComboBox;
    private readonly ActionTextBox channelTextBox;
    private readonly Button channelButton;

    /// <summary>
    /// Returns pairs of channel id and channel name; a null or empty list means the picker is never
    /// opened.
    /// </summary>
    private Func<Task<List<Tuple<string, string>>?>>? channelsProvider;
    private string? dialogTitle;
    private IEnumerable<string>? knownColumnNames;
    private TeamsBotChannelSelection? selection;

    /// <summary>
    /// Initializes a new instance of the <see cref="T:TeamsBotChannelEditor"/> class.
    /// </summary>
    public TeamsBotChannelEditor()
    {
        Grid grid = new();
        // Column 0 holds the label at a fixed 80 wide, column 1 stretches for whichever input is
        // visible, column 2 holds the channel button and column 3 the type picker.
        grid.AddGridColumns(new GridLength(80), new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto);

        labelText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        labelText.AddToGrid(grid, 0, 0, 1, 1);

        typeOptions = new SelectionOptionControl { Width = 24, Height = 24, ToolTip = Localizer.Localize(ResourceStrings.ResolveString(548617785)) };
        // Option order here must match the numeric order of TeamsBotChannelSelectionType, because
        // UpdateTypeOption picks the label by casting the type to an index.
        typeOptions.ItemsText = $"{SelectFromListText}{"\n"}{EnterUrlText}{"\n"}{FromParameterText}{"\n"}{FromColumnText}";
        typeOptions.SelectionChanged += TypeOptions_SelectionChanged;
        typeOptions.AddToGrid(grid, 3, 0, 1, 1);

        urlTextBox = ControlFactory.CreateActionTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
        urlTextBox.TextChanged += UrlTextBox_TextChanged;
        // The URL box, parameter box, column box and channel box all share column 1;
        // UpdateVisibility keeps only one of them shown at a time.
        urlTextBox.AddToGrid(grid, 1, 0, 1, 1);

        parameterComboBox = new ParameterComboBox { Height = 24 };
        parameterComboBox.SelectionChanged += ParameterComboBox_SelectionChanged;
        parameterComboBox.AddToGrid(grid, 1, 0, 1, 1);

        columnComboBox = new MissableItemComboBox { Height = 24 };
        columnComboBox.SelectionChanged += ColumnComboBox_SelectionChanged;
        columnComboBox.AddToGrid(grid, 1, 0, 1, 1);

        Content = grid;

        channelTextBox = ControlFactory.CreateActionTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, true);
        channelTextBox.AddToGrid(grid, 1, 0, 1, 1);

        SetDialogTitle(ResourceStrings.ResolveString(548557178));
        channelButton = ControlFactory.CreateTextButton(Localizer.Localize(ResourceStrings.ResolveString(548620873)), Localizer.LocalizeDouble(ResourceStrings.ResolveString(548557157), 50), 24, new Thickness(5, 0, 0, 0), null, HorizontalAlignment.Left, VerticalAlignment.Center, ChannelButton_Click);
        channelButton.AddToGrid(grid, 2, 0, 1, 1);
    }

    public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(nameof(Item),
      typeof(TeamsBotChannelSelection), typeof(TeamsBotChannelEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnItemChanged));

    /// <summary>
    /// Gets the function that provides the channels to choose from.
    /// </summary>
    /// <returns>The function.</returns>
    public Func<Task<List<Tuple<string, string>>?>>? GetChannelsProvider() => channelsProvider;

    /// <summary>
    /// Sets the function that provides the channels to choose from.
    /// </summary>
    /// <param name="value">The function.</param>
    public void SetChannelsProvider(Func<Task<List<Tuple<string, string>>?>>? value) => channelsProvider = value;

    /// <summary>
    /// Gets the title of the dialog window used to choose a Microsoft Teams bot channel.
    /// </summary>
    /// <returns>The title.</returns>
    public string? GetDialogTitle() => dialogTitle;

    /// <summary>
    /// Sets the title of the dialog window used to choose a Microsoft Teams bot channel.
    /// </summary>
    /// <param name="value">The title.</param>
    public void SetDialogTitle(string value) => dialogTitle = value;

    /// <summary>
    /// Handles the Click event of the channel button.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private async void ChannelButton_Click(object sender, RoutedEventArgs e)
    {
        if (channelsProvider != null)
        {
            List<Tuple<string, string>>? list = await channelsProvider();

            if (!CollectionUtil.IsListNullOrEmpty(list) && selection is not null)
            {
                // The picker is opened only while an item is set.
                object value = new ValueTuple<string, string>(selection!.ChannelId, selection.ChannelName);

                // The picker is seeded with a ValueTuple but its result is cast to a Tuple, so a
                // confirmed choice is expected to come back as a Tuple of id and name.
                if (ItemPickerDialog.ShowPicker(list, ref value, ResourceStrings.ResolveString(548581290), GetDialogTitle(), Window.GetWindow(this)))
                {
                    Tuple<string, string> validatedValue = (Tuple<string, string>)value;
                    // Item2 is the display name and Item1 the id, matching the order of the pairs
                    // the provider returns.
                    channelTextBox.Text = validatedValue.Item2;
                    selection!.ChannelName = validatedValue.Item2;
                    selection.ChannelId = validatedValue.Item1;
                    OnValueChanged(EventArgs.Empty);
                }
            }
        }
    }

    private void UrlTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        TextBox source = (TextBox)sender;
        // Stores the URL whatever the current type, but raises no value-changed event, unlike the
        // other inputs.
        selection!.ChannelUrl = source.Text;
    }

    private void TypeOptions_SelectionChanged(object? sender, EventArgs e)
    {
        // Guards against the event firing while no item is bound, including during construction.
        if (selection is { } && typeOptions is { })
        {
            if (typeOptions.SelectedOptionText == SelectFromListText)
            {
                selection.Type = TeamsBotChannelSelectionType.PickFromList;
            }
            else if (typeOptions.SelectedOptionText == EnterUrlText)
            {
                selection.Type = TeamsBotChannelSelectionType.ChannelUrl;
            }
            else if (typeOptions.SelectedOptionText == FromParameterText)
            {
                selection.Type = TeamsBotChannelSelectionType.IdAsParameter;
            }
            else if (typeOptions.SelectedOptionText == FromColumnText)
            {
                selection.Type = TeamsBotChannelSelectionType.IdAsFirstColumnValue;
            }

            // Visibility is refreshed before listeners hear of the type change, so they see the
            // matching controls already shown.
            UpdateVisibility();
            OnTargetTypeChanged(EventArgs.Empty);
        }
    }

    private void ParameterComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        selection!.ParameterName = parameterComboBox.SelectedValue;
        OnValueChanged(e);
    }

    private void ColumnComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        selection!.ColumnName = columnComboBox.SelectedValue;
        OnValueChanged(e);
    }

    /// <summary>
    /// Sets the selected option of the type options.
    /// </summary>
    private void UpdateTypeOption()
    {
        if (selection is { } && typeOptions is { })
        {
            // Detaching the handler stops the programmatic change from being treated as a user
            // choice, which would raise the target-type event while loading an item.
            typeOptions.SelectionChanged -= TypeOptions_SelectionChanged;
            // The type's integer value selects the label; for example FromParameter picks the
            // third label if the enum follows the option order.
            typeOptions.SelectedOptionText = HelperUtil.Choose((int)selection.Type, SelectFromListText, EnterUrlText, FromParameterText, FromColumnText);
            typeOptions.SelectionChanged += TypeOptions_SelectionChanged;
        }
    }

    /// <summary>
    /// Sets the visibility of controls based on <see cref="P:Item" />.
    /// </summary>
    private void UpdateVisibility()
    {
        if (selection is null)
        {
            return;
        }

        // Both the channel name box and its browse button are shown only for list selection.
        WpfUtil.SetVisibility(selection.Type == TeamsBotChannelSelectionType.PickFromList, channelTextBox, channelButton);
        WpfUtil.SetVisibility(selection.Type == TeamsBotChannelSelectionType.ChannelUrl, urlTextBox);
        WpfUtil.SetVisibility(selection.Type == TeamsBotChannelSelectionType.IdAsParameter, parameterComboBox);
        WpfUtil.SetVisibility(selection.Type == TeamsBotChannelSelectionType.IdAsFirstColumnValue, columnComboBox);

        if (selection.Type == TeamsBotChannelSelectionType.ChannelUrl)
        {
            labelText.Text = ResourceStrings.ResolveString(548581214);
        }
        else
        {
            labelText.Text = ResourceStrings.ResolveString(548639219);
        }

        // Parameter and column options are reloaded only when their input becomes the visible one.
        if (selection.Type == TeamsBotChannelSelectionType.IdAsParameter)
        {
            UpdateParameterOptions();
        }
        else if (selection.Type == TeamsBotChannelSelectionType.IdAsFirstColumnValue)
        {
            UpdateColumnOptions();
        }
    }

    /// <summary>
    /// Updates the parameter options.
    /// </summary>
    private void UpdateParameterOptions()
    {
        // The handler is detached so reloading the options does not write back into the selection
        // or raise a value-changed event.
        parameterComboBox.SelectionChanged -= ParameterComboBox_SelectionChanged;
        parameterComboBox.Initialize(selection!.ParameterName);
        parameterComboBox.SelectionChanged += ParameterComboBox_SelectionChanged;
    }

    /// <summary>
    /// Updates the column options.
    /// </summary>
    private void UpdateColumnOptions()
    {
        columnComboBox.SelectionChanged -= ColumnComboBox_SelectionChanged;
        // The current column name is passed so it stays selectable even if the known columns lack
        // it.
        columnComboBox.LoadItemsFromStrings(knownColumnNames, selection!.ColumnName, false);
        columnComboBox.SelectionChanged += ColumnComboBox_SelectionChanged;
    }

    /// <summary>
    /// Focuses on the first visible control.
    /// </summary>
    public void FocusFirstVisibleControl()
    {
        if (selection is null)
        {
            return;
        }

        if (selection.Type == TeamsBotChannelSelectionType.PickFromList)
        {
            channelTextBox.Focus();
            return;
        }

        if (selection.Type == TeamsBotChannelSelectionType.ChannelUrl)
        {
            urlTextBox.Focus();
            return;
        }

        if (selection.Type == TeamsBotChannelSelectionType.IdAsParameter)
        {
            parameterComboBox.Focus();
            return;
        }

        if (selection.Type == TeamsBotChannelSelectionType.IdAsFirstColumnValue)
        {
            columnComboBox.Focus();
        }
    }

    /// <summary>
    /// Enables or disables the action of the URL box.
    /// </summary>
    /// <param name="enabled">True to enable the action.</param>
    public void SetUrlActionEnabled(bool enabled) => urlTextBox.SetActionEnabled(enabled);

    /// <summary>
    /// Initializes this control with the specified item and meta-dataset.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="previousMetaDataset">The previous metadata set.</param>
    public void Initialize(TeamsBotChannelSelection item, MetaDataset? previousMetaDataset)
    {
        // Item must be set before the column names, since SetColumnNames reads the selection.
        Item = item;
        SetColumnNames(previousMetaDataset);
    }

    /// <summary>
    /// Sets the column names from the meta-dataset.
    /// </summary>
    /// <param name="previousMetaDataset">The previous meta-dataset; or null if unknown.</param>
    public void SetColumnNames(MetaDataset? previousMetaDataset)
    {
        // The current column is passed only in column mode so a saved column missing from the
        // metadata is still kept in the list.
        knownColumnNames = MetaDataset.GetKnownColumnNames(previousMetaDataset, selection!.Type == TeamsBotChannelSelectionType.IdAsFirstColumnValue ? selection.ColumnName : null);
        // Called outside UpdateVisibility, so the column list refreshes even when another type is
        // shown; requires Item to be set first.
        UpdateColumnOptions();
    }

    /// <summary>
    /// Allows external code to modify the selected channel.
    /// </summary>
    /// <param name="channelId">The channel identifier.</param>
    /// <param name="channelName">The channel name.</param>
    public void SetChannel(string? channelId, string? channelName)
    {
        // Changes only the stored selection; the channel text box is not updated and no
        // value-changed event is raised.
        selection!.ChannelId = channelId;
        selection.ChannelName = channelName;
    }

    /// <summary>
    /// Gets the new parameter name, if the user created a new parameter.
    /// </summary>
    public string GetNewParameterName() => parameterComboBox.NewParameterName;

    /// <summary>
    /// Sets the new name of a parameter that does not yet exist, but which the user wanted to select.
    /// </summary>
    /// <param name="value">The new name.</param>
    public void SetNewParameterName(string? value) => parameterComboBox.NewParameterName = value;

    /// <summary>
    /// Handles a change of the <see cref="P:Item" /> property.
    /// </summary>
    /// <param name="d">The dependency object.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
    private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((TeamsBotChannelEditor)d).UpdateDisplay((TeamsBotChannelSelection)e.NewValue);

    /// <summary>
    /// The source item.
    /// </summary>
    public TeamsBotChannelSelection? Item
    {
        get => (TeamsBotChannelSelection)GetValue(ItemProperty);
        set => SetValue(ItemProperty, value);
    }

    /// <summary>
    /// Updates the display to match the type of channel that is selected.
    /// </summary>
    /// <param name="value">The selected channel.</param>
    public void UpdateDisplay(TeamsBotChannelSelection? value)
    {
        // The display is rebuilt from the new item; the order of type option, then visibility,
        // then values makes the right input visible before it is filled.
        selection = value;
        if (selection is not null)
        {
            UpdateTypeOption();
            UpdateVisibility();

            if (selection.Type == TeamsBotChannelSelectionType.PickFromList)
            {
                channelTextBox.Text = selection.ChannelName;
            }
            else if (selection.Type == TeamsBotChannelSelectionType.ChannelUrl)
            {
                urlTextBox.Text = selection.ChannelUrl;
            }
            else if (selection.Type == TeamsBotChannelSelectionType.IdAsParameter)
            {
                parameterComboBox.SelectedValue = selection.ParameterName;
            }
            else if (selection.Type == TeamsBotChannelSelectionType.IdAsFirstColumnValue)
            {
                columnComboBox.SelectedValue = selection.ColumnName;
            }
        }
        else
        {
            // With no item everything is reset to list mode and all inputs are hidden, though the
            // channel button keeps its last visibility.
            typeOptions.SelectedOptionIndex = 0;
            channelTextBox.Text = string.Empty;
            parameterComboBox.Clear(false);
            columnComboBox.ClearSelection();
            WpfUtil.SetVisibility(false, urlTextBox, parameterComboBox, columnComboBox, channelTextBox);
        }
    }

    /// <summary>
    /// Occurs when the value changes.
    /// </summary>
    private event EventHandler? valueChanged;

    public void AddValueChangedHandler(EventHandler? handler) => valueChanged += handler;

    public void RemoveValueChangedHandler(EventHandler? handler) => valueChanged -= handler;

    /// <summary>
    /// Occurs when the target type changes.
    /// </summary>
    private event EventHandler? targetTypeChanged;

    public void AddTargetTypeChangedHandler(EventHandler? handler) => targetTypeChanged += handler;

    public void RemoveTargetTypeChangedHandler(EventHandler? handler) => targetTypeChanged -= handler;

    /// <summary>
    /// Raises the value changed event.
    /// </summary>
    protected void OnValueChanged(EventArgs e) => this.valueChanged?.Invoke(this, e);

    /// <summary>
    /// Raises the target type changed event.
    /// </summary>
    protected void OnTargetTypeChanged(EventArgs e) => this.targetTypeChanged?.Invoke(this, e);
}
