/*
 * A WPF control that shows and edits one condition row: column and expression icons, the column
 * name, a combo box of condition types, a per-type value editor, a warning link, a grey note and
 * an error tile. SetToken binds a ConditionToken and fills the box, icons, selection and note.
 * Picking a type in the box replaces the token's condition and rebuilds the editor through
 * ShowProperties, which carries entered values across editors by a cache. Editor events are raised
 * again as this control's own events, with the control as sender. Mouse handling selects the row
 * and raises a drag event once the pointer moves past a threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph;
using Morph.Conditions;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Wpf.Common.Utils;
using Views;

internal sealed class ConditionItemControl : UserControl
{
    /// <summary>
    /// The bound data item. Several members dereference it without a null check, so SetToken with a
    /// non-null token must run before them.
    /// </summary>
    private ConditionToken _token;
    /// <summary>
    /// The value editor currently placed in column 4 of row 0 of _mainGrid. ShowProperties detaches
    /// and replaces it; it can be null when the catalog has no editor for the selected type.
    /// </summary>
    private ConditionEditorBase _conditionControl;
    /// <summary>
    /// Focusable wrapper around _mainGrid. OnMouseDown focuses it so a click on the row takes focus
    /// away from the editor.
    /// </summary>
    private readonly Border _markerBorder;

    private readonly Grid _baseGrid;
    private readonly Grid _mainGrid;
    private readonly Image _statusImage;
    private readonly Image _columnIcon;
    private readonly TextBlock _columnNameBlock;
    private readonly TextBlock _noteBlock;
    /// <summary>
    /// Created lazily by ShowErrorMessage the first time there are messages, then reused and only
    /// hidden or shown.
    /// </summary>
    private StyledImageTile _messageBlock;
    private readonly Image _expressionImage;
    private readonly GroupedComboBox _conditionTypesBox;
    private readonly StackPanel _infoWarningPanel;

    private ConditionBuilder _builder;

    /// <summary>
    /// Values kept across editor rebuilds, so switching condition types does not lose what the user
    /// typed.
    /// </summary>
    private ConditionValue[] _cachedValues;

    private bool _isSelected;
    /// <summary>
    /// Set on a left-button press and cleared on mouse up or when a drag starts; OnMouseMove raises
    /// a drag only while it has a value.
    /// </summary>
    private Point? _dragStartPosition;

    /// <summary>
    /// ShowErrorMessage may replace this list with the editor's own validation list instead of
    /// filling it.
    /// </summary>
    private StringListEx _errorMessages = new StringListEx();

    public event MouseEventHandler StartingDragAndDrop;
    public event EventHandler ConditionSelected;
    public event EventHandler ConditionChanged;
    public event EventHandler RequiredValueChanged;
    public event EventHandler SettingChanged;
    public event EventHandler TypeChanged;
    public event ErrorEventHandler UnhandledExceptionHasHappened;

    public event EventHandler ValueExtraAreaShown;
    public event EventHandler ValueExtraAreaHidden;

    /// <summary>
    /// Creates a control that represents a single condition
    /// </summary>
    public ConditionItemControl(ConditionBuilder b)
    {
        // The builder is stored before any child control is created.
        SetBuilder(b);
        AllowDrop = true;

        // Column 0 of the base grid holds the bordered main grid; column 1 holds the note to its
        // right.
        _baseGrid = new Grid();
        _baseGrid.AddGridColumns(
            GridLength.Auto, GridLength.Auto
        );
        Content = _baseGrid;

        _noteBlock = ControlFactory.CreateTextBlock(null, new Thickness(10, 0, 0, 0), HorizontalAlignment.Stretch,
            VerticalAlignment.Center, false, true, false, Brushes.Gray, null);
        _noteBlock.Height = 16;
        _noteBlock.MaxWidth = 1000;
        _noteBlock.FontStyle = FontStyles.Italic;
        _noteBlock.AddToGrid(_baseGrid, 1, 0);

        // Main grid columns, in order: column icon, expression icon, column name (takes the free
        // width), type box, editor, warning panel; row 1 is reserved for the error tile.
        _mainGrid = new Grid { AllowDrop = true };
        _mainGrid.AddGridColumns(
            GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto, GridLength.Auto
        );
        _mainGrid.AddGridRows(
            GridLength.Auto, GridLength.Auto
        );

        _markerBorder = ControlFactory.CreateBorder(_mainGrid, "lightsteelblue", null, null, null, new CornerRadius(2), null);
        _markerBorder.Focusable = true;
        _markerBorder.FocusVisualStyle = null;
        _markerBorder.AddToGrid(_baseGrid, 0, 0);

        _columnIcon = ControlFactory.CreateImage(null, 16, 16, new Thickness(5, 5, 0, 5),
            HorizontalAlignment.Left, VerticalAlignment.Center, null);
        _columnIcon.AllowDrop = true;
        _columnIcon.AddToGrid(_mainGrid, 0, 0);

        _expressionImage = ControlFactory.CreateImage(Global.ExpressionImageSource, 16, 16,
            new Thickness(5, 5, 0, 5), HorizontalAlignment.Left, VerticalAlignment.Center, null);
        _expressionImage.AllowDrop = true;
        _expressionImage.AddToGrid(_mainGrid, 1, 0);

        _columnNameBlock = ControlFactory.CreateTextBlock("", new Thickness(5, 10, 10, 10),
            HorizontalAlignment.Left, VerticalAlignment.Center, false, true, false, null, null);
        _columnNameBlock.MaxWidth = 300;
        _columnNameBlock.AllowDrop = true;
        _columnNameBlock.AddToGrid(_mainGrid, 2, 0);

        // The selection handler is wired here, so any later selection change rebuilds the editor
        // unless the handler is detached first.
        _conditionTypesBox = ControlFactory.CreateItemComboBox(null, 130, new Thickness(0, 5, 5, 5),
            HorizontalAlignment.Stretch, VerticalAlignment.Center, ConditionTypesBoxSelectionChanged);
        // Focusing the box selects the row just as a click does.
        _conditionTypesBox.GotFocus += ConditionTypesBoxGotFocus;
        _conditionTypesBox.AddToGrid(_mainGrid, 3, 0);

        _infoWarningPanel = ControlFactory.CreateStackPanel(Orientation.Horizontal, null, null, HorizontalAlignment.Stretch,
            VerticalAlignment.Stretch);

        _statusImage = ControlFactory.CreateImage(Global.InfoImageSource, 16, 16, new Thickness(5),
            HorizontalAlignment.Left, VerticalAlignment.Center, null);
        _statusImage.AllowDrop = true;
        _infoWarningPanel.Children.Add(_statusImage);

        // Clicking the link shows the condition's warning text; the click is ignored when there is
        // no token or condition.
        var statusLink = ControlFactory.CreateLinkTextBlock("", new Thickness(5, 5, 10, 5),
            (s, d) => { if (_token != null && _token.Condition != null) MessageDialogs.ShowInformation(_token.Condition.Warning, this); },
            HorizontalAlignment.Left, VerticalAlignment.Center, null, null, false, false, null);

        _infoWarningPanel.Children.Add(statusLink);
        _infoWarningPanel.AddToGrid(_mainGrid, 5, 0);
    }

    /// <summary>
    /// Retrieves custom error messages
    /// </summary>
    public StringListEx GetErrorMessages()
    {
        return _errorMessages;
    }

    /// <summary>
    /// Sets error messages
    /// </summary>
    private void SetErrorMessages(StringListEx value)
    {
        _errorMessages = value;
    }

    ///<summary>
    /// Retrieves builder
    ///</summary>
    public ConditionBuilder GetBuilder()
    {
        return _builder;
    }

    /// <summary>
    /// Sets builder
    /// </summary>
    private void SetBuilder(ConditionBuilder value)
    {
        _builder = value;
    }

    /// <summary>
    /// Retrieves column names
    /// </summary>
    public IEnumerable<string> GetColumnNames()
    {
        // Null when no builder was given.
        return GetBuilder()?.ColumnNames;
    }

    /// <summary>
    /// Event signalises that condition type has been changed
    /// </summary>
    private void ConditionTypesBoxSelectionChanged(object sender, SelectionChangedEventArgs d)
    {
        // Exceptions are reported through UnhandledExceptionHasHappened rather than escaping the
        // WPF event.
        try
        {
            // An empty name means the box has no selection, for example after its items were
            // cleared, and nothing changes.
            if (!string.IsNullOrEmpty(GetConditionTypeName()))
            {
                var newConditionType = ConditionCatalog.GetConditionType(GetConditionTypeName());

                // A new condition is created only when the type really differs, so reselecting the
                // current type keeps the existing condition and its values.
                if (_token.Condition == null || _token.Condition.GetType() != newConditionType)
                {
                    // Raised before the token's condition is replaced, so handlers still see the
                    // old condition.
                    TypeChanged?.Invoke(this, EventArgs.Empty);

                    _token.Condition = ConditionCatalog.CreateCondition(GetConditionTypeName());
                    // The fresh condition is tied to the token's column.
                    _token.Condition.Column = _token.Column;
                }

                // The editor is rebuilt first, then errors are recomputed against it, and only
                // then are listeners told that required values changed.
                ShowProperties();
                ShowErrorMessage();
                RequiredValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (Exception anException)
        {
            FireUnhandledExceptionHasHappened(anException, null);
        }
    }

    /// <summary>
    /// Shows condition properties
    /// </summary>
    private void ShowProperties()
    {
        // Before the old editor is dropped, its non-empty values go into the cache and every
        // handler it had is detached, so it no longer forwards events to this control.
        if (_conditionControl != null)
        {
            var valueArray = _conditionControl.GetValues();

            if (!CollectionUtil.IsListNullOrEmpty(valueArray))
            {
                // The cache keeps the longest value set seen so far. A set no longer than the
                // cache replaces only its own slots. For example, a cache of three values followed by an editor
                // returning one value keeps values 2 and 3 and overwrites value 1. Switching back
                // to a multi-value type can then restore them.
                if (_cachedValues == null || _cachedValues.Length < valueArray.Length)
                    _cachedValues = valueArray;
                else
                    Array.Copy(valueArray, _cachedValues, valueArray.Length);
            }

            _mainGrid.Children.Remove(_conditionControl);
            _conditionControl.RemoveConditionChanged(OnConditionControlValueChanged);
            _conditionControl.RemoveValidated(OnConditionControlSettingsChanged);
            _conditionControl.RemoveReset(OnValueExtraAreaShown);
            _conditionControl.RemoveRefreshed(OnValueExtraAreaHidden);
            _conditionControl.RemoveErrorRaised(OnConditionControlUnhandledExceptionHasHappened);
            _conditionControl.GotFocus -= OnControlGotFocus;
            _conditionControl = null;
        }

        // The editor type follows the selected type name; with no column this name is
        // COLUMN_IS_UNDEFINED.
        _conditionControl = ConditionCatalog.CreateConditionEditor(GetConditionTypeName(), this);

        if (_conditionControl != null)
        {
            _conditionControl.AddToGrid(_mainGrid, 4, 0);
            _conditionControl.ShowProperties();

            // Values are reloaded first so cached values, when restored, are applied on top of
            // them.
            _conditionControl.ReloadValues();

            // restore selected as possible values set
            if (!CollectionUtil.IsListNullOrEmpty(_cachedValues))
            {
                // type check
                bool typeIsSame = false;
                // Cached values are restored only when the editor has a condition with a column,
                // and only the first cached value is tested against that column's type.
                if (_conditionControl.GetCondition() != null
                    && _conditionControl.GetCondition().Column != null)
                {
                    typeIsSame = _cachedValues[0].IsCompatible(_conditionControl.GetCondition().Column.Type);
                }

                if (typeIsSame)
                {
                    _conditionControl.SetValues(_cachedValues);
                }
            }

            // The warning panel is shown only when the new editor reports a warning; its tooltip
            // then shows the token condition's warning text.
            WpfUtil.SetVisibility(_conditionControl.HasWarning(), _infoWarningPanel);

            if (_conditionControl.HasWarning())
            {
                _statusImage.ToolTip = _token.Condition.Warning;
            }

            // Handlers are attached only after values are restored, so events raised during
            // restoring are not forwarded.
            _conditionControl.AddConditionChanged(OnConditionControlValueChanged);
            _conditionControl.AddValidated(OnConditionControlSettingsChanged);
            _conditionControl.AddReset(OnValueExtraAreaShown);
            _conditionControl.AddRefreshed(OnValueExtraAreaHidden);
            _conditionControl.AddErrorRaised(OnConditionControlUnhandledExceptionHasHappened);
            _conditionControl.GotFocus += OnControlGotFocus;
        }
        else
        {
            WpfUtil.SetVisibility(false, _infoWarningPanel);
        }
    }

    private void OnConditionControlValueChanged(object sender, EventArgs e)
    {
        ConditionChanged?.Invoke(this, e);
    }

    private void OnConditionControlSettingsChanged(object sender, EventArgs e)
    {
        SettingChanged?.Invoke(this, e);
    }

    private void OnValueExtraAreaShown(object sender, EventArgs e)
    {
        ValueExtraAreaShown?.Invoke(this, e);
    }

    private void OnValueExtraAreaHidden(object sender, EventArgs e)
    {
        ValueExtraAreaHidden?.Invoke(this, e);
    }

    private void OnConditionControlUnhandledExceptionHasHappened(object sender, ExceptionEventArgs2 e)
    {
        FireUnhandledExceptionHasHappened(e);
    }

    private void OnControlGotFocus(object sender, RoutedEventArgs e)
    {
        // ConditionSelected is raised only when the row goes from unselected to selected, not on
        // every focus.
        if (!IsSelected)
        {
            IsSelected = true;
            ConditionSelected?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Retrieves underlying token
    /// </summary>
    public ConditionToken GetToken()
    {
        return _token;
    }

    /// <summary>
    /// Sets underlying data item, and associates it with the control;
    /// </summary>
    public void SetToken(ConditionToken token)
    {
        // A null token is stored, but the displayed content is left as it was.
        _token = token;

        if (_token != null)
        {
            ColumnName = _token.ColumnDisplayName;
            ShowAvailableConditionTypes();
            ShowColumnIcon();
            // Copies the token's flag back through the setter, which also paints the matching
            // background.
            IsSelected = _token.IsSelected;
            StatusUpdate();
        }
    }

    /// <summary>
    /// Shows condition types available for the column
    /// </summary>
    public void ShowAvailableConditionTypes()
    {
        // Three cases: unavailable column hides the type box and editor, available column fills
        // the box, no column hides the box but still rebuilds the editor.
        if (_token.Column != null)
        {
            if (_token.Column.IsUnavailable)
            {
                WpfUtil.SetVisibility(false, _conditionTypesBox, _infoWarningPanel);

                if (_conditionControl != null)
                {
                    WpfUtil.SetVisibility(false, _conditionControl);
                }

                // If clearing the items clears a selection, the handler sees an empty name and
                // does nothing.
                _conditionTypesBox.ItemsSource = null;
            }
            else
            {
                WpfUtil.SetVisibility(true, _conditionTypesBox);
                var names = ConditionCatalog.GetAllowedConditionNames(_token.Column.Type);
                if (_token.Condition != null)
                {
                    var curName = ConditionCatalog.FindConditionByType(_token.Condition.GetType()).DisplayName;
                    // A current type not allowed for this column type is put at the top so it can
                    // still appear as selected; ShowErrorMessage then reports it as not
                    // appropriate.
                    if (!_token.Condition.IsAppropriate(_token.Column.Type))
                        names.Insert(0, curName);
                    // The handler is detached while the box is refilled, so restoring the
                    // selection does not replace the token's condition; the editor is rebuilt
                    // directly instead.
                    _conditionTypesBox.SelectionChanged -= ConditionTypesBoxSelectionChanged;
                    _conditionTypesBox.ItemsSource = names;
                    _conditionTypesBox.SelectedItem = curName;
                    _conditionTypesBox.SelectionChanged += ConditionTypesBoxSelectionChanged;

                    ShowProperties();
                }
                else
                {
                    // With no condition yet, the box lists types with no selection and no editor
                    // is built until the user picks one.
                    _conditionTypesBox.ItemsSource = names;
                }
            }
        }
        else // when nothing is selected :
        {
            WpfUtil.SetVisibility(false, _conditionTypesBox);
            ShowProperties();
        }
    }

    /// <summary>
    /// Shows correct column icon
    /// </summary>
    public void ShowColumnIcon()
    {
        if (_token == null)
            return;

        // A missing column shows the warning icon, which takes precedence over the unavailable
        // case.
        if (_token.Column != null)
        {
            // column icon
            if (_token.Column.IsMissing)
            {
                _columnIcon.Source = Global.WarningImageSource;
            }
            else if (_token.Column.IsUnavailable)
            {
                _columnIcon.Source = null;
            }
            else
            {
                _columnIcon.Source = Global.GetDbColumnTypeImage(_token.Column.Type);
            }

            _columnIcon.ToolTip = _token.Column.TypeName;
            // The icon is hidden whenever its source ended up null, as for an unavailable column.
            WpfUtil.SetVisibility(_columnIcon.Source != null, _columnIcon);

            // expression icon
            WpfUtil.SetVisibility(_token.Column.IsExpression, _expressionImage);
            if (_token.Column.IsExpression)
            {
                _expressionImage.ToolTip = _token.Column.Expression;
            }
        }
        else // when nothing is selected :
        {
            // With no column, an error icon and the undefined-column tooltip are shown and the
            // expression icon is hidden.
            _columnIcon.Source = ResourceLoader.GetImage("error.png");
            _columnIcon.ToolTip = Constants.COLUMN_IS_UNDEFINED;
            WpfUtil.SetVisibility(false, _expressionImage);
        }
    }

    /// <summary>
    /// Retrieves <see cref="IsSelected" />
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Keeps the token's flag in step and colours the row: ControlBrush when selected,
            // ControlLightBrush otherwise.
            _isSelected = value;
            if (_token != null) _token.IsSelected = value;
            _mainGrid.Background = _isSelected
                ? (Brush)FindResource(SystemColors.ControlBrushKey)
                : (Brush)FindResource(SystemColors.ControlLightBrushKey);
        }
    }

    /// <summary>
    /// Retreives selected condition type
    /// </summary>
    public string GetConditionTypeName()
    {
        // Returns an empty string when the column exists but nothing is selected, and
        // COLUMN_IS_UNDEFINED when there is no column.
        if (_token.Column != null)
        {
            if (_conditionTypesBox.SelectedItem == null)
                return string.Empty;

            return _conditionTypesBox.SelectedItem.ToString();
        }

        return Constants.COLUMN_IS_UNDEFINED;
    }

    /// <summary>
    /// Sets selected condition type name
    /// </summary>
    public void SetConditionTypeName(string newConditionName)
    {
        _conditionTypesBox.SelectedItem = newConditionName;
    }

    /// <summary>
    /// Retrieves/assigns column name
    /// </summary>
    public string ColumnName
    {
        get => _columnNameBlock.Text;
        set
        {
            _columnNameBlock.Text = value;
            _columnNameBlock.ToolTip = value;
        }
    }

    /// <summary>
    /// Updates option control
    /// </summary>
    public void OptionUpdate()
    {
        // Refreshes the note and column name from the token and lets the current editor redisplay
        // its properties.
        StatusUpdate();
        ColumnName = _token.ColumnDisplayName;
        _conditionControl?.ShowProperties();
    }

    /// <summary>
    /// Shows possible error message
    /// </summary>
    public void ShowErrorMessage()
    {
        // The list is cleared and rebuilt on every call, so old messages never linger.
        GetErrorMessages().Clear();

        if (_token != null && _token.Column != null)
        {
            if (_token.Condition != null)
            {
                if (_token.Column.IsUnavailable)
                {
                    if (!string.IsNullOrEmpty(_token.Column.UnavailableMessage))
                    {
                        GetErrorMessages().Add(_token.Column.UnavailableMessage);
                    }
                }
                else
                {
                    // Appropriateness is checked before compatibility, so at most one of the two
                    // messages is added.
                    var appropriate = _token.Condition.IsAppropriate(_token.Column.Type);
                    var compatible = _token.Condition.IsCompatible(_token.Column.Type);

                    if (!appropriate)
                    {
                        GetErrorMessages().Add("This condition is not appropriate for selected column");
                    }
                    else if (!compatible)
                    {
                        // For example, a multi-value condition that is not compatible gets "This
                        // condition needs all values" instead of the type-based message.
                        var message = _token.Condition.HasMultipleValues
                            ? "This condition needs all values"
                            : "This condition needs value of " + _token.Condition.ValueDataType.GetEnumDescription().ToLower() + ", differing from column type";

                        GetErrorMessages().Add(message);
                    }

                    if (_conditionControl != null)
                    {
                        // The editor is made read-only while either check fails, and editable
                        // again once both pass.
                        _conditionControl.MakeReadOnly(!appropriate || !compatible);

                        if (appropriate && compatible)
                        {
                            // Only when both checks pass does the editor's own validation become
                            // the message list, replacing the list object.
                            SetErrorMessages(_conditionControl.CollectValidation());
                        }
                    }
                }
            }
            else if (_conditionTypesBox.SelectedIndex == -1)
            {
                GetErrorMessages().Add("Condition is not selected");
            }
        }
        else if (_conditionControl != null)
        {
            SetErrorMessages(_conditionControl.CollectValidation());
        }

        if (CollectionUtil.IsListNullOrEmpty(GetErrorMessages()))
        {
            if (_messageBlock != null)
            {
                _messageBlock.Text = string.Empty;
                WpfUtil.SetVisibility(false, _messageBlock);
            }
        }
        else
        {
            // even if controls already there - show them again
            if (_messageBlock == null)
            {
                _messageBlock = new StyledImageTile
                {
                    Margin = new Thickness(3)
                };

                // The tile goes in row 1 under the editor row; the last argument matches the main
                // grid's six columns.
                _messageBlock.AddToGrid(_mainGrid, 0, 1, 6);
            }

            // Each message takes its own line in the tile.
            _messageBlock.Text = string.Join("\n", GetErrorMessages());
            WpfUtil.SetVisibility(true, _messageBlock);
        }
    }

    /// <summary>
    /// Computes required height for control
    /// </summary>
    public double GetPreferredHeight()
    {
        // 36 is the height with no errors; each message adds 15 plus a fixed 20, so two messages
        // give 36 + 30 + 20 = 86.
        double height = 36;
        if (GetErrorMessages().Count > 0)
        {
            height = (height + ((15 * GetErrorMessages().Count) + 20));
        }
        return height;
    }

    public void ValueExtraAreaCheckpoint()
    {
        // Makes the current editor reload its values; does nothing when there is no editor.
        _conditionControl?.ReloadValues();
    }

    /// <summary>
    /// Shows note for current row. In case of empty one it shows nothing.
    /// </summary>
    private void StatusUpdate()
    {
        // Line breaks in the note become spaces so it fits the single 16-pixel-high line.
        _noteBlock.Text = _token != null && !string.IsNullOrEmpty(_token.Note)
            ? _token.Note.Replace("\n", " ")
            : string.Empty;
    }

    /// <summary>
    /// Handles mouse down events
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        // Focusing the border takes keyboard focus away from the editor or type box.
        _markerBorder.Focus();

        if (!IsSelected)
        {
            IsSelected = true;
            ConditionSelected?.Invoke(this, EventArgs.Empty);
        }

        // Only the left button starts a possible drag; other buttons just select the row.
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            _dragStartPosition = e.GetPosition(this);
        }
        // Marking the event handled stops parent elements from also acting on this click.
        e.Handled = true;
    }

    /// <summary>
    /// Checks if we have to fire dragging
    /// </summary>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        // Releasing the button before the threshold is passed cancels the pending drag.
        _dragStartPosition = null;
        base.OnMouseUp(e);
    }

    /// <summary>
    /// Fires dragging process
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed && _dragStartPosition.HasValue)
        {
            if (WpfHelpers.IsDragBeyondThreshold(e.GetPosition(this), _dragStartPosition.Value, null, null))
            {
                // The start point is cleared before the event is raised, so one press yields at
                // most one drag.
                _dragStartPosition = null;
                PerformDragDrop(e);
            }
        }
    }

    private void ConditionTypesBoxGotFocus(object sender, RoutedEventArgs e)
    {
        if (!IsSelected)
        {
            IsSelected = true;
            ConditionSelected?.Invoke(this, EventArgs.Empty);
        }
    }

    protected void PerformDragDrop(MouseEventArgs e)
    {
        // Listeners run the drag itself; this control only reports that it should start, passing
        // the mouse arguments on.
        StartingDragAndDrop?.Invoke(this, e);
    }

    protected void FireUnhandledExceptionHasHappened(Exception ex, string message)
    {
        // Wraps the exception and message, then raises the event through the other overload.
        FireUnhandledExceptionHasHappened(new ExceptionEventArgs2(ex, message));
    }

    protected void FireUnhandledExceptionHasHappened(ExceptionEventArgs2 e)
    {
        UnhandledExceptionHasHappened?.Invoke(this, e);
    }
}
