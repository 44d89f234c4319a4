/*
 * Edits a TeamsBotChannelSelection in one of four modes chosen from a small drop-down: a team
 * channel picked from a list, a file value, a parameter name or a column name. The selection
 * arrives through the two-way ChannelSelection dependency property, whose change callback runs
 * ApplySelection to push its values into the controls. Edits flow back as each control's change
 * handler writes straight into the held selection object, and the channel and type change events
 * are raised for listeners. All four editors share one grid cell, and UpdateVisibility shows only
 * the one matching the selection's type. Handlers are detached around programmatic updates, so
 * filling the controls neither writes back nor raises events.
 */
namespace Editors;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Parameters;

internal sealed class TeamsBotChannelEditor : UserControl
{
    /// <summary>
    /// These localized captions are both the drop-down items and the values compared in
    /// OnTypeSelectionChanged, so both places must use the same strings.
    /// </summary>
    private static readonly string AllText = Localizer.Localize("All");

    private static readonly string FileText = Localizer.Localize("File");

    private static readonly string ParameterText = Localizer.Localize("Parameter");

    private static readonly string ColumnText = Localizer.Localize("Column");

    /// <summary>
    /// Binds two-way by default, so assigning Item updates a bound source. Every new value,
    /// including null, runs ApplySelection.
    /// </summary>
    public static readonly DependencyProperty ChannelSelectionProperty = DependencyProperty.Register("ChannelSelection",
        typeof(TeamsBotChannelSelection),
        typeof(TeamsBotChannelEditor), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnChannelSelectionChanged));

    private readonly TextBlock captionText;

    private readonly DropDownSelector typeSelector;

    private readonly ValidatedTextBox channelUrlBox;

    private readonly ParameterComboBox parameterComboBox;

    private readonly MissableItemComboBox columnComboBox;

    private readonly ValidatedTextBox channelNameBox;

    private readonly Button browseButton;

    /// <summary>
    /// Asynchronous provider of the channels offered by the browse button, as pairs whose first
    /// item is stored as the channel id and second as the channel name.
    /// </summary>
    private Func<Task<List<Tuple<string, string>>>> channelSource;

    private string dialogTitle;

    /// <summary>
    /// Column names offered by the column combo box, computed by SetDataset.
    /// </summary>
    private IEnumerable<string> columnNames;

    /// <summary>
    /// The selection being edited. The control handlers write into this same object, so its holder
    /// sees edits without a new property value being set.
    /// </summary>
    private TeamsBotChannelSelection channelSelection;

    private EventHandler channelChanged;

    private EventHandler typeChanged;

    public TeamsBotChannelSelection Item
    {
        get
        {
            return (TeamsBotChannelSelection)GetValue(ChannelSelectionProperty);
        }

        set
        {
            SetValue(ChannelSelectionProperty, value);
        }
    }

    public TeamsBotChannelEditor()
    {
        Grid grid = new Grid();
        // Four columns: caption, the shared editor cell, the browse button and the type drop-down.
        WpfUtil.AddGridColumns(grid, new GridLength(80.0), new GridLength(1.0, GridUnitType.Star),
            GridLength.Auto, GridLength.Auto);
        captionText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        WpfUtil.AddToGrid(captionText, grid, 0, 0);
        typeSelector = new DropDownSelector
        {
            Width = 24.0,
            Height = 24.0,
            ToolTip = Localizer.Localize("Select a channel"),
            SelectedValue =
                AllText + "|" + FileText + "|" + ParameterText + "|" + ColumnText
        };
        typeSelector.SelectionChanged += OnTypeSelectionChanged;
        WpfUtil.AddToGrid(typeSelector, grid, 3, 0);
        channelUrlBox = ControlFactory.CreateTextBox(null, null, 24.0, null, HorizontalAlignment.Stretch,
            VerticalAlignment.Center, null, false);
        channelUrlBox.TextChanged += OnChannelUrlChanged;
        WpfUtil.AddToGrid(channelUrlBox, grid, 1, 0);
        parameterComboBox = new ParameterComboBox
        {
            Height = 24.0
        };
        parameterComboBox.SelectionChanged += OnParameterChanged;
        // The URL box, parameter box, column box and name box all go into column one; visibility
        // decides which one the user sees.
        WpfUtil.AddToGrid(parameterComboBox, grid, 1, 0);
        columnComboBox = new MissableItemComboBox
        {
            Height = 24.0
        };
        columnComboBox.SelectionChanged += OnColumnChanged;
        WpfUtil.AddToGrid(columnComboBox, grid, 1, 0);
        base.Content = grid;
        channelNameBox = ControlFactory.CreateTextBox(null, null, 24.0, null, HorizontalAlignment.Stretch,
            VerticalAlignment.Center, null, true);
        WpfUtil.AddToGrid(channelNameBox, grid, 1, 0);
        // Default title for the channel picker until SetDialogTitle is called.
        SetDialogTitle("team");
        string text = Localizer.Localize("Browse");
        double? width = Localizer.LocalizeDouble("width", 50.0);
        double? height = 24.0;
        Thickness? margin = new Thickness(5.0, 0.0, 0.0, 0.0);
        browseButton = ControlFactory.CreateButton(text, width, height, margin, null,
            HorizontalAlignment.Left, VerticalAlignment.Center, OnBrowseClick);
        WpfUtil.AddToGrid(browseButton, grid, 2, 0);
    }

    public Func<Task<List<Tuple<string, string>>>> GetChannelSource()
    {
        return channelSource;
    }

    public void SetChannelSource(Func<Task<List<Tuple<string, string>>>> source)
    {
        channelSource = source;
    }

    public string GetDialogTitle()
    {
        return dialogTitle;
    }

    public void SetDialogTitle(string title)
    {
        dialogTitle = title;
    }

    /// <summary>
    /// Does nothing when no channel source is set. The current id and name are passed in as the
    /// preselected item. On a confirmed pick, the chosen pair is copied to the name box and the
    /// selection, and the channel change event fires.
    /// </summary>
    private async void OnBrowseClick(object sender, RoutedEventArgs e)
    {
        if (GetChannelSource() == null)
        {
            return;
        }

        // Awaited from a UI event handler, so the picker opens on the UI thread after the list
        // arrives; a null or empty list shows no picker.
        List<Tuple<string, string>> result = await GetChannelSource().Invoke();
        if (!CollectionUtil.IsListNullOrEmpty(result))
        {
            object item = new ValueTuple<string, string>(
                channelSelection.ChannelId,
                channelSelection.ChannelName);
            if (ChannelPicker.Pick(result, ref item, "Microsoft Teams channel", GetDialogTitle(),
                    Window.GetWindow(this)))
            {
                Tuple<string, string> tuple = (Tuple<string, string>)item;
                channelNameBox.Text = tuple.Item2;
                channelSelection.ChannelName = tuple.Item2;
                channelSelection.ChannelId = tuple.Item1;
                OnChanged(EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Copies every text change into the selection without raising the channel change event.
    /// </summary>
    private void OnChannelUrlChanged(object sender, TextChangedEventArgs e)
    {
        TextBox textBox = (TextBox)sender;
        channelSelection.ChannelUrl = textBox.Text;
    }

    private void OnTypeSelectionChanged(object sender, EventArgs e)
    {
        if (channelSelection != null && typeSelector != null)
        {
            // Maps the selected caption back to a type. An unmatched caption leaves the type as it
            // was but still refreshes visibility and raises the type change event.
            if (typeSelector.GetSelectedText() == AllText)
            {
                channelSelection.Type = TeamsBotChannelSelectionType.All;
            }
            else if (typeSelector.GetSelectedText() == FileText)
            {
                channelSelection.Type = TeamsBotChannelSelectionType.File;
            }
            else if (typeSelector.GetSelectedText() == ParameterText)
            {
                channelSelection.Type = TeamsBotChannelSelectionType.Parameter;
            }
            else if (typeSelector.GetSelectedText() == ColumnText)
            {
                channelSelection.Type = TeamsBotChannelSelectionType.Column;
            }
            UpdateVisibility();
            OnTypeChanged(EventArgs.Empty);
        }
    }

    private void OnParameterChanged(object sender, SelectionChangedEventArgs e)
    {
        // Writes the chosen parameter name into the selection and passes the combo box's event
        // arguments on to channel listeners.
        channelSelection.ParameterName = parameterComboBox.SelectedValue;
        OnChanged(e);
    }

    private void OnColumnChanged(object sender, SelectionChangedEventArgs e)
    {
        channelSelection.ColumnName = columnComboBox.SelectedValue;
        OnChanged(e);
    }

    /// <summary>
    /// Shows the selection's type in the drop-down without running OnTypeSelectionChanged, which
    /// would otherwise raise a type change for a value that came from the model.
    /// </summary>
    private void SelectTypeOption()
    {
        if (channelSelection != null && typeSelector != null)
        {
            typeSelector.SelectionChanged -= OnTypeSelectionChanged;
            // The type's numeric value is passed with the captions in the drop-down's order, so
            // the enum order and the caption order must agree.
            typeSelector.SelectItem(HelperUtil.Choose(((int)channelSelection.Type), new string[]
            {
                AllText,
                FileText,
                ParameterText,
                ColumnText
            }));
            typeSelector.SelectionChanged += OnTypeSelectionChanged;
        }
    }

    private void UpdateVisibility()
    {
        if (channelSelection != null)
        {
            // All mode shows both the name box and the browse button; each other mode shows only
            // its own editor.
            WpfUtil.SetVisibility(channelSelection.Type == TeamsBotChannelSelectionType.All, channelNameBox, browseButton);
            WpfUtil.SetVisibility(channelSelection.Type == TeamsBotChannelSelectionType.File, channelUrlBox);
            WpfUtil.SetVisibility(channelSelection.Type == TeamsBotChannelSelectionType.Parameter, parameterComboBox);
            WpfUtil.SetVisibility(channelSelection.Type == TeamsBotChannelSelectionType.Column, columnComboBox);
            if (channelSelection.Type == TeamsBotChannelSelectionType.File)
            {
                captionText.Text = "File";
            }
            else
            {
                captionText.Text = "Team";
            }

            // The parameter and column lists are reloaded each time their mode is shown, so they
            // reflect the selection's current name.
            if (channelSelection.Type == TeamsBotChannelSelectionType.Parameter)
            {
                RefreshParameters();
                return;
            }

            if (channelSelection.Type == TeamsBotChannelSelectionType.Column)
            {
                RefreshColumns();
            }
        }
    }

    private void RefreshParameters()
    {
        // Detaching the handler keeps Initialize from writing back into the selection and raising
        // a channel change while the list is rebuilt.
        parameterComboBox.SelectionChanged -= OnParameterChanged;
        parameterComboBox.Initialize(channelSelection.ParameterName);
        parameterComboBox.SelectionChanged += OnParameterChanged;
    }

    private void RefreshColumns()
    {
        columnComboBox.SelectionChanged -= OnColumnChanged;
        columnComboBox.SetItems(columnNames, channelSelection.ColumnName, false);
        columnComboBox.SelectionChanged += OnColumnChanged;
    }

    /// <summary>
    /// Returns false when there is no selection or its type matches none of the four modes.
    /// onInvalid is passed only to the parameter and column checks.
    /// </summary>
    public bool ValidateSelection(string fieldName, Action onInvalid)
    {
        if (channelSelection == null)
        {
            return false;
        }

        if (channelSelection.Type == TeamsBotChannelSelectionType.All)
        {
            return channelNameBox.ValidateNotEmpty("Team", false, null);
        }

        if (channelSelection.Type == TeamsBotChannelSelectionType.File)
        {
            return channelUrlBox.ValidateNotEmpty("File", false, null);
        }

        if (channelSelection.Type == TeamsBotChannelSelectionType.Parameter)
        {
            return parameterComboBox.ValidateRequired("Parameter", onInvalid);
        }

        if (channelSelection.Type == TeamsBotChannelSelectionType.Column)
        {
            return columnComboBox.ValidateRequired("Column", onInvalid);
        }

        return false;
    }

    public void FocusSelected()
    {
        if (channelSelection != null)
        {
            if (channelSelection.Type == TeamsBotChannelSelectionType.All)
            {
                channelNameBox.Focus();
                return;
            }

            if (channelSelection.Type == TeamsBotChannelSelectionType.File)
            {
                channelUrlBox.Focus();
                return;
            }

            if (channelSelection.Type == TeamsBotChannelSelectionType.Parameter)
            {
                parameterComboBox.Focus();
                return;
            }

            if (channelSelection.Type == TeamsBotChannelSelectionType.Column)
            {
                columnComboBox.Focus();
            }
        }
    }

    public void SetChannelUrlEnabled(bool enabled)
    {
        channelUrlBox.SetInputEnabled(enabled);
    }

    public void Bind(TeamsBotChannelSelection selection, MetaDataset dataset)
    {
        Item = selection;
        SetDataset(dataset);
    }

    /// <summary>
    /// When the current mode is Column, its column name is passed to GetKnownColumnNames along with
    /// the dataset; other modes pass null. The column combo box is then rebuilt from the result.
    /// </summary>
    public void SetDataset(MetaDataset dataset)
    {
        columnNames = MetaDataset.GetKnownColumnNames(dataset,
            channelSelection.Type == TeamsBotChannelSelectionType.Column ? channelSelection.ColumnName : null);
        RefreshColumns();
    }

    /// <summary>
    /// Updates only the selection object; the name box is not refreshed and no change event is
    /// raised.
    /// </summary>
    public void SetChannel(string channelId, string channelName)
    {
        channelSelection.ChannelId = channelId;
        channelSelection.ChannelName = channelName;
    }

    public string GetNewParameterName()
    {
        return parameterComboBox.NewParameterName;
    }

    public void SetNewParameterName(string name)
    {
        parameterComboBox.NewParameterName = name;
    }

    private static void OnChannelSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TeamsBotChannelEditor)d).ApplySelection((TeamsBotChannelSelection)e.NewValue);
    }

    /// <summary>
    /// Sets the type option first, then visibility, then the value for the mode. With a null
    /// selection, the editor resets to the first drop-down item, clears the name, parameter and
    /// column controls, and hides every editor, including the browse button.
    /// </summary>
    public void ApplySelection(TeamsBotChannelSelection selection)
    {
        channelSelection = selection;
        if (channelSelection != null)
        {
            SelectTypeOption();
            UpdateVisibility();
            if (channelSelection.Type == TeamsBotChannelSelectionType.All)
            {
                channelNameBox.Text = channelSelection.ChannelName;
            }
            else if (channelSelection.Type == TeamsBotChannelSelectionType.File)
            {
                channelUrlBox.Text = channelSelection.ChannelUrl;
            }
            else if (channelSelection.Type == TeamsBotChannelSelectionType.Parameter)
            {
                parameterComboBox.SelectedValue = channelSelection.ParameterName;
            }
            else if (channelSelection.Type == TeamsBotChannelSelectionType.Column)
            {
                columnComboBox.SelectedValue = channelSelection.ColumnName;
            }
        }
        else
        {
            typeSelector.SelectedItemIndex = 0;
            channelNameBox.Text = string.Empty;
            parameterComboBox.Clear(false);
            columnComboBox.ClearSelection();
            WpfUtil.SetVisibility(false, channelUrlBox, parameterComboBox, columnComboBox, channelNameBox, browseButton);
        }
    }

    /// <summary>
    /// Adds the handler without a lock. It combines the handler into a copy of the delegate and
    /// stores it only if no other thread changed the field in the meantime, retrying otherwise. The
    /// remove and type-event methods below use the same loop.
    /// </summary>
    public void AddChannelChangedHandler(EventHandler handler)
    {
        EventHandler eventHandler = channelChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref channelChanged, value, eventHandler2);
        } while (eventHandler != eventHandler2);
    }

    /// <summary>
    /// Delegate.Remove takes out the last matching occurrence; removing a handler that was never
    /// added leaves the field unchanged.
    /// </summary>
    public void RemoveChannelChangedHandler(EventHandler handler)
    {
        EventHandler eventHandler = channelChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref channelChanged, value, eventHandler2);
        } while (eventHandler != eventHandler2);
    }

    public void AddTypeChangedHandler(EventHandler handler)
    {
        EventHandler eventHandler = typeChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref typeChanged, value, eventHandler2);
        } while (eventHandler != eventHandler2);
    }

    public void RemoveTypeChangedHandler(EventHandler handler)
    {
        EventHandler eventHandler = typeChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref typeChanged, value, eventHandler2);
        } while (eventHandler != eventHandler2);
    }

    protected void OnChanged(EventArgs e)
    {
        // The null-conditional call reads the field once, so a concurrent remove between the check
        // and the call cannot cause a null invocation.
        channelChanged?.Invoke(this, e);
    }

    protected void OnTypeChanged(EventArgs e)
    {
        typeChanged?.Invoke(this, e);
    }
}
