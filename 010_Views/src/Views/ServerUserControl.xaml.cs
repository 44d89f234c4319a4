/*
 * Edits a ServerUserDefinition, which names a user in one of three ways: an explicit user from a
 * lookup box, a parameter name, or a column name (the FirstValue type). The three input controls
 * share one grid cell, and only the one that matches the current type is visible. A small type
 * picker switches between them, and a button clears the whole definition. A value assigned to the
 * User dependency property flows through ApplyUser into the picker and the inputs. Edits made in
 * the inputs write into that same definition object and notify listeners through the add and
 * remove handler methods. Handlers are detached during programmatic updates so that loading a
 * value is not read back as an edit.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

using Morph.Controls;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Views;

internal sealed class ServerUserEditor : UserControl
{
    private readonly SelectionOptionControl _typeCombo;
    private readonly UserLookupTextBox _userControl;
    private readonly ParameterComboBox _parameterControl;
    private readonly MissableItemComboBox _columnControl;

    private readonly ImageButton _clear;

    /// <summary>
    /// Column names kept from the last LoadKnownColumns call and reused whenever the column box
    /// reloads.
    /// </summary>
    private IEnumerable<string> _columnNames;

    private EventHandler _userChanged;
    private EventHandler _definitionChanged;
    private EventHandler _validityChanged;

    /// <summary>
    /// The definition currently shown; the input handlers change its fields in place rather than
    /// assigning a new one.
    /// </summary>
    private ServerUserDefinition _userDefinition = ServerUserDefinition.None;

    public ServerUserEditor()
    {
        var grid = new Grid();
        // One star column for the input and two auto columns for the clear button and the type
        // picker.
        WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto);
        _userControl = new UserLookupTextBox();
        _userControl.AddUserSelectedHandler(UserChanged);
        // Resolving a user raises the user-changed event only, while selecting one goes through
        // UserChanged, which updates the definition.
        _userControl.AddUserResolvedHandler((_, e) => RaiseUserChanged(e));
        WpfUtil.AddToGrid(_userControl, grid, 0, 0);
        
        _parameterControl = new ParameterComboBox(){Height = 24};
        _parameterControl.SelectionChanged += ParameterChanged;
        // The parameter and column boxes sit in the same cell as the user box;
        // UpdateInfoVisibility decides which one is seen.
        WpfUtil.AddToGrid(_parameterControl, grid, 0, 0);
        
        _columnControl = new MissableItemComboBox() { Height = 24 };
        _columnControl.SelectionChanged += ColumnChanged;
        WpfUtil.AddToGrid(_columnControl, grid, 0, 0);

        _clear = new ImageButton { Image = Icons.Dialogue.Dialogs.ClearSelections, ToolTip = Localizer.Localize(Local.Clear), Width = 24, Height = 24 };
        _clear.Click += ClearClicked;
        WpfUtil.AddToGrid(_clear, grid, 1, 0);

        _typeCombo = new SelectionOptionControl
        {
            Width = 24,
            Height = 24,
            ToolTip = Localizer.Localize(ResourceStrings.ResolveString(548641399)),
            ItemsText = $"{ActionUserIdStr}{ResourceStrings.ResolveString(548617661)}{ActionParameterNameStr}{ResourceStrings.ResolveString(548617661)}{ActionColumnNameStr}"
        };
        _typeCombo.SelectionChanged += TypeComboSelectionChanged;
        WpfUtil.AddToGrid(_typeCombo, grid, 2, 0);

        Content = grid;
    }

    /// <summary>
    /// These localized labels are both the picker's item text and the values it is compared against
    /// when mapping a selection back to a type.
    /// </summary>
    private static readonly string ActionUserIdStr = Localizer.Localize(ResourceStrings.ResolveString(548641301));
    private static readonly string ActionParameterNameStr = Localizer.Localize(ResourceStrings.ResolveString(548616768));
    private static readonly string ActionColumnNameStr = Localizer.Localize(ResourceStrings.ResolveString(548617625));

    /// <summary>
    /// Binds two-way by default, and any change of value runs ActionUserChanged. Its default is
    /// null, unlike the field's starting value.
    /// </summary>
    public static readonly DependencyProperty UserProperty =
        DependencyProperty.Register(ResourceStrings.ResolveString(548641301), typeof(ServerUserDefinition), typeof(ServerUserEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ActionUserChanged));

    private void UserChanged(object sender, EventArgs e)
    {
        // Copies the name and id from the lookup box into the definition, then reports the change.
        _userDefinition.UserDisplayName = _userControl.GetUserName();
        _userDefinition.UserId = _userControl.GetUserId();
        RaiseDefinitionChanged(e);
    }

    private void ClearClicked(object sender, RoutedEventArgs e)
    {
        // Goes through the dependency property, so ApplyUser runs and any two-way binding receives
        // the cleared value.
        User = ServerUserDefinition.None;
    }

    void TypeComboSelectionChanged(object sender, EventArgs e)
    {
        if (_userDefinition == null || _typeCombo == null)
        {
            return;
        }

        // Matches by label text; text that matches none of the three labels leaves Type unchanged.
        if (_typeCombo.SelectedOptionText == ActionUserIdStr)
        {
            _userDefinition.Type = ServerUserDefinitionType.Explicit;
        }
        else if (_typeCombo.SelectedOptionText == ActionParameterNameStr)
        {
            _userDefinition.Type = ServerUserDefinitionType.Parameter;
        }
        else if (_typeCombo.SelectedOptionText == ActionColumnNameStr)
        {
            // FirstValue is the type used for the column option.
            _userDefinition.Type = ServerUserDefinitionType.FirstValue;
        }

        UpdateInfoVisibility();
        // A type switch can make the definition valid or invalid, so validity is announced after
        // the visible input changes.
        RaiseValidityChanged(EventArgs.Empty);
    }

    void ParameterChanged(object sender, SelectionChangedEventArgs e)
    {
        _userDefinition.ParameterName = _parameterControl.SelectedValue;
        RaiseDefinitionChanged(e);
    }

    void ColumnChanged(object sender, SelectionChangedEventArgs e)
    {
        _userDefinition.ColumnName = _columnControl.SelectedValue;
        RaiseDefinitionChanged(e);
    }

    private void UpdateActionTypeUi()
    {
        if (_userDefinition == null || _typeCombo == null)
        {
            return;
        }

        // Setting the text below would otherwise fire the handler and write the type back into the
        // definition.
        _typeCombo.SelectionChanged -= TypeComboSelectionChanged;

        // Choose picks by the numeric Type, so the enum order must be Explicit, Parameter,
        // FirstValue.
        _typeCombo.SelectedOptionText = HelperUtil.Choose((int)_userDefinition.Type, ActionUserIdStr, ActionParameterNameStr, ActionColumnNameStr);

        _typeCombo.SelectionChanged += TypeComboSelectionChanged;
    }

    private void UpdateInfoVisibility()
    {
        if (_userDefinition == null)
        {
            return;
        }

        // Types other than these three leave the visibility as it was.
        if (_userDefinition.Type == ServerUserDefinitionType.Explicit)
        {
            WpfUtil.SetVisibility(true, _userControl);
            WpfUtil.SetVisibility(false, _parameterControl, _columnControl);
        }
        else if (_userDefinition.Type == ServerUserDefinitionType.Parameter)
        {
            WpfUtil.SetVisibility(true, _parameterControl);
            WpfUtil.SetVisibility(false, _userControl, _columnControl);
            UpdateActionParameterSelection();
        }
        else if (_userDefinition.Type == ServerUserDefinitionType.FirstValue)
        {
            WpfUtil.SetVisibility(true, _columnControl);
            WpfUtil.SetVisibility(false, _userControl, _parameterControl);
            UpdateActionColumnSelection();
        }
    }

    void UpdateActionParameterSelection()
    {
        // Initializing with the stored name must not be reported as a user edit.
        _parameterControl.SelectionChanged -= ParameterChanged;
        _parameterControl.Initialize(_userDefinition.ParameterName);
        _parameterControl.SelectionChanged += ParameterChanged;
    }

    void UpdateActionColumnSelection()
    {
        _columnControl.SelectionChanged -= ColumnChanged;

        // Rebuilds the items from the cached names, keeping the stored column as the selection.
        _columnControl.LoadItemsFromStrings(_columnNames, _userDefinition?.ColumnName, false);

        _columnControl.SelectionChanged += ColumnChanged;
    }

    /// <summary>
    /// Only the visible input is checked, and onFail is passed on to it. A missing definition gives
    /// false, and an unknown type throws.
    /// </summary>
    public bool Validate(string name, Action onFail)
    {
        if (_userDefinition == null)
        {
            return false;
        }

        switch (_userDefinition.Type)
        {
            case ServerUserDefinitionType.Explicit:
                return _userControl.TryExecuteAction(onFail);
            case ServerUserDefinitionType.Parameter:
                return _parameterControl.ValidateRequired(ResourceStrings.ResolveString(548616768), onFail);
            case ServerUserDefinitionType.FirstValue:
                return _columnControl.ValidateRequired(ResourceStrings.ResolveString(548617553), onFail);
            default:
                throw new InvalidOperationException(ResourceStrings.ResolveString(548641290));
        }
    }

    public void FocusFirstInput()
    {
        if (_userDefinition == null)
        {
            return;
        }

        if (_userDefinition.Type == ServerUserDefinitionType.Explicit)
        {
            _userControl.Focus();
            return;
        }

        if (_userDefinition.Type == ServerUserDefinitionType.Parameter)
        {
            _parameterControl.Focus();
            return;
        }

        // Any type other than Explicit or Parameter focuses the column box.
        _columnControl.Focus();
    }

    public void Load(ServerUserDefinition user, MetaDataset dataset)
    {
        // The user is set before reading columns, since the stored column is passed when the type
        // is FirstValue.
        User = user;
        LoadKnownColumns(dataset);
    }

    public void LoadKnownColumns(MetaDataset dataset)
    {
        // The current column name is passed only for FirstValue definitions.
        _columnNames = MetaDataset.GetKnownColumnNames(dataset, _userDefinition?.Type == ServerUserDefinitionType.FirstValue ? _userDefinition.ColumnName : null);
        // Reloads the column box at once, so it shows the new names.
        UpdateActionColumnSelection();
    }

    public string NewParameterName
    {
        get => _parameterControl.NewParameterName;
        set => _parameterControl.NewParameterName = value;
    }

    private static void ActionUserChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ServerUserEditor)d).ApplyUser((ServerUserDefinition)e.NewValue);
    }

    public ServerUserDefinition User
    {
        get => (ServerUserDefinition)GetValue(UserProperty);
        set => SetValue(UserProperty, value);
    }

    /// <summary>
    /// Order matters: the picker is set first, then the matching input is shown, then the stored
    /// value is put into that input.
    /// </summary>
    public void ApplyUser(ServerUserDefinition user)
    {
        _userDefinition = user;
        if (_userDefinition != null)
        {
            UpdateActionTypeUi();
            UpdateInfoVisibility();
            switch (_userDefinition.Type)
            {
                case ServerUserDefinitionType.Explicit:
                    _userControl.SetUser(_userDefinition.UserDisplayName, _userDefinition.UserId);
                    break;
                case ServerUserDefinitionType.Parameter:
                    _parameterControl.SelectedValue = _userDefinition.ParameterName;
                    break;
                case ServerUserDefinitionType.FirstValue:
                    _columnControl.SelectedValue = _userDefinition.ColumnName;
                    break;
            }
            return;
        }

        // With no definition, the picker resets to its first option. The type handler stops at its
        // null check, so nothing is written, and all three inputs are cleared and hidden.
        _typeCombo.SelectedOptionIndex = 0;
        _userControl.ClearUser();
        _parameterControl.Clear(false);
        _columnControl.ClearSelection();
        WpfUtil.SetVisibility(false, _userControl, _parameterControl, _columnControl);
    }

    public void AddUserChangedHandler(EventHandler handler)
    {
        _userChanged += handler;
    }

    public void RemoveUserChangedHandler(EventHandler handler)
    {
        _userChanged -= handler;
    }

    public void AddDefinitionChangedHandler(EventHandler handler)
    {
        _definitionChanged += handler;
    }

    public void RemoveDefinitionChangedHandler(EventHandler handler)
    {
        _definitionChanged -= handler;
    }

    public void AddValidityChangedHandler(EventHandler handler)
    {
        _validityChanged += handler;
    }

    public void RemoveValidityChangedHandler(EventHandler handler)
    {
        _validityChanged -= handler;
    }

    private void RaiseUserChanged(EventArgs e)
    {
        // With no subscribers, the null-conditional call does nothing.
        _userChanged?.Invoke(this, e);
    }

    private void RaiseDefinitionChanged(EventArgs e)
    {
        _definitionChanged?.Invoke(this, e);
    }

    private void RaiseValidityChanged(EventArgs e)
    {
        _validityChanged?.Invoke(this, e);
    }
}
