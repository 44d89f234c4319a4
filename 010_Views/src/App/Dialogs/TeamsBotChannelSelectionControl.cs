/*
 * Edits a TeamsBotChannelSelection in place through a WPF user control that offers four ways to
 * choose a Teams channel: a name picked from a browse dialog, a URL or parameter text, an entity
 * parameter, or a dataset column. The Item dependency property feeds ApplySelection, which syncs
 * the type selector, shows the one input matching the selection's Type and loads that input's
 * value. User edits are written straight back onto the same selection object, and listeners are
 * told through the ValueChanged and TypeChanged handler lists. Handlers are detached while the
 * code itself sets the selector or dropdowns, so loading never counts as a user edit.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Commands;

namespace App.Dialogs
{
    internal sealed class TeamsBotChannelSelectionControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Localized once per type. The selector's Options string and the Text comparisons in
        /// OnTypeButtonClicked both use these instances, so the labels must stay identical between
        /// the two places.
        /// </summary>
        private static readonly string _optionSpecified = Localizer.Localize("TeamsBotChannelSelectionSpecific");
        private static readonly string _optionFileParameter = Localizer.Localize("TeamsBotChannelSelectionParameter");
        private static readonly string _optionColumnValue = Localizer.Localize("TeamsBotChannelSelectionColumn");
        private static readonly string _optionEntityParameter = Localizer.Localize("TeamsBotChannelSelectionEntity");

        private readonly TextBlock _typeTextBlock;
        private readonly ModeSelector _typeButton;
        private readonly ValidatedTextBox _channelUrlTextBox;
        private readonly Morph.Parameters.ParameterComboBox _parameterNameComboBox;
        private readonly ColumnComboBox _columnNameComboBox;
        private readonly ValidatedTextBox _channelNameTextBox;
        private readonly Button _channelBrowseButton;
        /// <summary>
        /// Async source of (id, display name) pairs for the browse dialog. While it is null, the
        /// Browse button does nothing.
        /// </summary>
        private Func<Task<List<Tuple<string, string>>>> _browseChannelsAsync;
        /// <summary>
        /// Passed to ChannelPickerDialog.Pick. The constructor sets it from a StringTable entry,
        /// and SetPickerSubtitle can replace it.
        /// </summary>
        private string _parameterScope = null;

        /// <summary>
        /// Column names handed to the column dropdown whenever it is populated. LoadColumns fills
        /// it; until then the dropdown gets null.
        /// </summary>
        private IEnumerable<string> _knownColumnNames;
        /// <summary>
        /// The object being edited. It is the same instance as Item, and handlers mutate its fields
        /// directly rather than assigning a new Item.
        /// </summary>
        private TeamsBotChannelSelection _channelSelection;

        #region WPF properties

        /// <summary>
        /// Binds two-way by default. WPF calls OnItemPropertyChanged only when the value actually
        /// changes, so re-setting the same instance does not re-run ApplySelection.
        /// </summary>
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(TeamsBotChannelSelection), typeof(TeamsBotChannelSelectionControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnItemPropertyChanged));

        /// <summary>
        /// Plain delegate fields used as events. Callers subscribe through the Add/Remove methods
        /// near the end of the class.
        /// </summary>
        private EventHandler _selectionChanged;
        private EventHandler _typeChanged;

        public Func<Task<List<Tuple<string, string>>>> GetChannelListProvider()
        {
            return _browseChannelsAsync;
        }

        public void SetChannelListProvider(Func<Task<List<Tuple<string, string>>>> value)
        {
            _browseChannelsAsync = value;
        }

        public string GetPickerSubtitle()
        {
            return _parameterScope;
        }

        public void SetPickerSubtitle(string value)
        {
            _parameterScope = value;
        }

        public TeamsBotChannelSelection Item
        {
            get { return (TeamsBotChannelSelection)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        /// <summary>
        /// Runs only when a provider and a selection both exist. A thrown provider exception goes
        /// to Morph.Global.HandleException, and a null or empty list ends quietly. The current id
        /// and name are passed by ref so the dialog can start from them. Only when Pick returns
        /// true are the chosen values copied to the name box and the selection, followed by a
        /// ValueChanged event.
        /// </summary>
        private async void OnBrowseChannelClicked(object s, RoutedEventArgs e)
        {
            if (_browseChannelsAsync is null || _channelSelection is null)
            {
                return;
            }

            List<Tuple<string, string>> options;
            try
            {
                options = await _browseChannelsAsync();
            }
            catch (Exception ex)
            {
                Morph.Global.HandleException(ex);
                return;
            }
            if (CollectionUtil.IsListNullOrEmpty(options))
            {
                return;
            }

            // Named tuple built from the current channel so the dialog can both read and overwrite
            // it.
            var result = (Id: _channelSelection.ChannelId, DisplayName: _channelSelection.ChannelName);
            bool done = ChannelPickerDialog.Pick(options, ref result, StringTable.Get(1113321250),
                _parameterScope, Window.GetWindow(this));
            if (done)
            {
                (var channelId, var channelName) = result;
                _channelNameTextBox.Text = channelName;
                _channelSelection.ChannelName = channelName;
                _channelSelection.ChannelId = channelId;
                OnValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Routes dependency property changes to the instance method so that setting Item from code
        /// or from a binding behaves the same way.
        /// </summary>
        private static void OnItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TeamsBotChannelSelectionControl)d).ApplySelection((TeamsBotChannelSelection)e.NewValue);
        }

        /// <summary>
        /// The order matters. UpdateType sets the selector label silently, and UpdateVisibility
        /// shows the right input and repopulates its dropdown. Only then is the value for the
        /// current Type copied into that input; the values of the hidden inputs are left untouched.
        /// </summary>
        public void ApplySelection(TeamsBotChannelSelection newValue)
        {
            _channelSelection = newValue;
            // A non-null selection is displayed.
            if (_channelSelection is not null) {

                UpdateType();
                UpdateVisibility();
                if (_channelSelection.Type == TeamsBotChannelSelectionType.Specified)
                {
                    _channelNameTextBox.Text = _channelSelection.ChannelName;
                }
                else if (_channelSelection.Type == TeamsBotChannelSelectionType.FileParameter)
                {
                    _channelUrlTextBox.Text = _channelSelection.ChannelUrl;
                }
                else if (_channelSelection.Type == TeamsBotChannelSelectionType.EntityParameter)
                {
                    _parameterNameComboBox.SelectedValue = _channelSelection.ParameterName;
                }
                else if (_channelSelection.Type == TeamsBotChannelSelectionType.ColumnValue)
                {
                    _columnNameComboBox.SelectedValue = _channelSelection.ColumnName;
                }
            }
            else {
                // A null selection puts the selector back on its first option, clears the inputs
                // and hides all four input controls. The Browse button's visibility is not changed
                // here.
                _typeButton.SelectedIndex = 0;

                _channelNameTextBox.Text = string.Empty;
                _parameterNameComboBox.Clear(forceRefresh: false);
                _columnNameComboBox.ResetDropdown();
                WpfUtil.SetVisibility(false, _channelUrlTextBox,
                    _parameterNameComboBox,
                    _columnNameComboBox,
                    _channelNameTextBox);
            }
        }
        #endregion

        /// <summary>
        /// Builds a one-row grid with four columns. All four inputs share column 1 and rely on
        /// UpdateVisibility to show one at a time.
        /// </summary>
        public TeamsBotChannelSelectionControl()
        {
            // Overall structure is a 1x4 grid
            // -> 1st col is a Label
            // -> 2nd col has 4 stacked controls:
            //      [URL TextBox, Parameter ComboBox, Column Browser, Channel TextBox]
            //      Only one is shown at a time.
            // -> 3rd col is the Browse Button
            // -> 4th col is the type selector
            Grid grid = new()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength(80.0) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = GridLength.Auto },
                    new ColumnDefinition() { Width = GridLength.Auto }
                }
            };

            // 1st Col
            // Label
            _typeTextBlock = new TextBlock()
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            WpfUtil.AddToGrid(_typeTextBlock, grid, 0, 0, 1, 1);

            // The four option labels are joined with the same StringTable entry between each, in
            // the order Specified, FileParameter, EntityParameter, ColumnValue. UpdateType assumes
            // this same order.
            _typeButton = new ModeSelector()
            {
                Width = 24.0,
                Height = 24.0,
                ToolTip = Localizer.Localize("TeamsBotChannelSelectionType"),
                Options = _optionSpecified
                    + StringTable.Get(1113228947) + _optionFileParameter
                    + StringTable.Get(1113228947) + _optionEntityParameter
                    + StringTable.Get(1113228947) + _optionColumnValue
            };
            // OnTypeButtonClicked fires on any Text change, which is why UpdateType unsubscribes
            // it while it sets the Text.
            _typeButton.TextChanged += OnTypeButtonClicked;
            WpfUtil.AddToGrid(_typeButton, grid, 3, 0, 1, 1);

            _channelUrlTextBox = ControlFactory.CreateTextBox(
                null,
                null,
                24.0,
                null,
                HorizontalAlignment.Stretch,
                VerticalAlignment.Center,
                null,
                false);
            // This is the only handler for the URL box. It updates ChannelUrl but raises no
            // ValueChanged.
            _channelUrlTextBox.TextChanged += OnChannelUrlTextChanged;
            WpfUtil.AddToGrid(_channelUrlTextBox, grid, 1, 0, 1, 1);

            _parameterNameComboBox = new Morph.Parameters.ParameterComboBox()
            {
                Height = 24.0
            };
            _parameterNameComboBox.SelectionChanged += OnParameterNameSelectionChanged;
            WpfUtil.AddToGrid(_parameterNameComboBox, grid, 1, 0, 1, 1);

            _columnNameComboBox = new ColumnComboBox()
            {
                Height = 24.0
            };
            _columnNameComboBox.SelectionChanged += OnColumnNameSelectionChanged;
            WpfUtil.AddToGrid(_columnNameComboBox, grid, 1, 0, 1, 1);

            // Content is assigned before the name box and button are added. The grid is shared by
            // reference, so the later children still appear.
            Content = grid;

            _channelNameTextBox = ControlFactory.CreateTextBox(
                null,
                null,
                24.0,
                null,
                HorizontalAlignment.Stretch,
                VerticalAlignment.Center,
                null,
                true);
            WpfUtil.AddToGrid(_channelNameTextBox, grid, 1, 0, 1, 1);

            // Default subtitle for the picker dialog. Callers may override it with
            // SetPickerSubtitle.
            SetPickerSubtitle(StringTable.Get(1113323586));

            // The button width comes from Localizer.LocalizeDouble given a StringTable key and
            // 50.0. The button appears only in Specified mode.
            _channelBrowseButton = ControlFactory.CreateButton(
                Localizer.Localize("Browse..."),
                Localizer.LocalizeDouble(StringTable.Get(1113323615), 50.0),
                24.0,
                new Thickness(5.0, 0, 0, 0),
                null,
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                OnBrowseChannelClicked);
            WpfUtil.AddToGrid(_channelBrowseButton, grid, 2, 0, 1, 1);
        }

        private void OnChannelUrlTextChanged(object s, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)s;
            // Dereferences _channelSelection, so any text change needs a selection to be loaded
            // first.
            _channelSelection.ChannelUrl = tb.Text;
        }

        /// <summary>
        /// Maps the selector's label back to a Type by string equality. If Text matches no label,
        /// Type stays as it was, yet visibility is still refreshed and TypeChanged is still raised.
        /// </summary>
        private void OnTypeButtonClicked(object s, EventArgs e)
        {
            if (_channelSelection is not null && _typeButton is not null)
            {
                if (_typeButton.Text == _optionSpecified)
                {
                    _channelSelection.Type = TeamsBotChannelSelectionType.Specified;
                }
                else if (_typeButton.Text == _optionFileParameter)
                {
                    _channelSelection.Type = TeamsBotChannelSelectionType.FileParameter;
                }
                else if (_typeButton.Text == _optionEntityParameter)
                {
                    _channelSelection.Type = TeamsBotChannelSelectionType.EntityParameter;
                }
                else if (_typeButton.Text == _optionColumnValue)
                {
                    _channelSelection.Type = TeamsBotChannelSelectionType.ColumnValue;
                }
                UpdateVisibility();
                OnTypeChanged(EventArgs.Empty);
            }
        }

        private void OnParameterNameSelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Copies the selected parameter name onto the selection and forwards the original
            // event args to ValueChanged listeners.
            _channelSelection.ParameterName = _parameterNameComboBox.SelectedValue;
            OnValueChanged(e);
        }

        private void OnColumnNameSelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Same pattern for columns: writes ColumnName, then raises ValueChanged with the
            // combo's args.
            _channelSelection.ColumnName = _columnNameComboBox.SelectedValue;
            OnValueChanged(e: e);
        }

        /// <summary>
        /// Detaching the handler keeps this programmatic Text change from writing Type back and
        /// raising TypeChanged during loading.
        /// </summary>
        private void UpdateType()
        {
            if (_channelSelection is not null && _typeButton is not null)
            {
                _typeButton.TextChanged -= OnTypeButtonClicked;
                // The enum's integer value picks a label. The labels are listed in the same order
                // as the Options string.
                _typeButton.Text = HelperUtil.Choose((int)_channelSelection.Type,
                    _optionSpecified,
                    _optionFileParameter,
                    _optionEntityParameter,
                    _optionColumnValue);
                _typeButton.TextChanged += OnTypeButtonClicked;
            }
        }

        /// <summary>
        /// Each SetVisibility call is true for exactly one Type, so one input shows at a time, with
        /// the Browse button tied to the name box. The label reads the parameter label in
        /// FileParameter mode and "ChannelUrl" otherwise.
        /// </summary>
        private void UpdateVisibility()
        {
            if (_channelSelection is null)
            {
                return;
            }

            WpfUtil.SetVisibility(_channelSelection.Type == TeamsBotChannelSelectionType.Specified,
                _channelNameTextBox, _channelBrowseButton);

            WpfUtil.SetVisibility(_channelSelection.Type == TeamsBotChannelSelectionType.FileParameter,
                _channelUrlTextBox);

            WpfUtil.SetVisibility(_channelSelection.Type == TeamsBotChannelSelectionType.EntityParameter,
                _parameterNameComboBox);

            WpfUtil.SetVisibility(_channelSelection.Type == TeamsBotChannelSelectionType.ColumnValue,
                _columnNameComboBox);

            if (_channelSelection.Type == TeamsBotChannelSelectionType.FileParameter)
            {
                _typeTextBlock.Text = Localizer.Localize("TeamsBotChannelSelectionParameter");
            }
            else
            {
                _typeTextBlock.Text = Localizer.Localize("ChannelUrl");
            }

            // Only the dropdown that becomes visible is repopulated, using the value already
            // stored on the selection.
            if (_channelSelection.Type == TeamsBotChannelSelectionType.EntityParameter)
            {
                PopulateEntityDropdown();
            }
            else if (_channelSelection.Type == TeamsBotChannelSelectionType.ColumnValue)
            {
                PopulateColumnDropdown();
            }
        }

        /// <summary>
        /// Re-initializing would otherwise raise SelectionChanged and write a possibly different
        /// ParameterName back, and also fire ValueChanged.
        /// </summary>
        private void PopulateEntityDropdown()
        {
            _parameterNameComboBox.SelectionChanged -= OnParameterNameSelectionChanged;
            _parameterNameComboBox.Initialize(_channelSelection.ParameterName);
            _parameterNameComboBox.SelectionChanged += OnParameterNameSelectionChanged;
        }

        /// <summary>
        /// Same guard as the entity dropdown. The trailing false is passed through to Populate
        /// unchanged.
        /// </summary>
        private void PopulateColumnDropdown()
        {
            _columnNameComboBox.SelectionChanged -= OnColumnNameSelectionChanged;
            _columnNameComboBox.Populate(_knownColumnNames, _channelSelection.ColumnName, false);
            _columnNameComboBox.SelectionChanged += OnColumnNameSelectionChanged;
        }

        /// <summary>
        /// Validates only the input for the current Type. setFocus reaches only the two combo box
        /// validations. The method returns false when no selection exists or the Type matches none
        /// of the four cases.
        /// </summary>
        public bool ValidateSelection(string tabName, Action setFocus)
        {
            if (_channelSelection is null)
            {
                return false;
            }

            if (_channelSelection.Type == TeamsBotChannelSelectionType.Specified)
            {
                return _channelNameTextBox.ValidateRequired("ChannelUrl", false, null, false);
            }

            if (_channelSelection.Type == TeamsBotChannelSelectionType.FileParameter)
            {
                return _channelUrlTextBox.ValidateRequired("ChannelUrl", false, null, false);
            }

            if (_channelSelection.Type == TeamsBotChannelSelectionType.EntityParameter)
            {
                return _parameterNameComboBox.ValidateRequired("ParameterName", setFocus);
            }

            if (_channelSelection.Type == TeamsBotChannelSelectionType.ColumnValue)
            {
                return _columnNameComboBox.ValidateRequired("ColumnName", setFocus);
            }

            return false;
        }

        /// <summary>
        /// Focuses the same input that ValidateSelection checks for the current Type. Without a
        /// selection it does nothing.
        /// </summary>
        public void FocusInvalidField()
        {
            if (_channelSelection is null)
            {
                return;
            }

            if (_channelSelection.Type == TeamsBotChannelSelectionType.Specified)
            {
                _channelNameTextBox.Focus();
            }
            else if (_channelSelection.Type == TeamsBotChannelSelectionType.FileParameter)
            {
                _channelUrlTextBox.Focus();
            }
            else if (_channelSelection.Type == TeamsBotChannelSelectionType.EntityParameter)
            {
                _parameterNameComboBox.Focus();
            }
            else if (_channelSelection.Type == TeamsBotChannelSelectionType.ColumnValue)
            {
                _columnNameComboBox.Focus();
            }
        }

        public void SetChannelUrlEnabled(bool value)
        {
            _channelUrlTextBox.SetEnabled(value);
        }

        /// <summary>
        /// Setting Item runs ApplySelection (when the value differs) before the columns are loaded.
        /// The dropdown is then populated a second time, now with known names.
        /// </summary>
        public void LoadSelection(TeamsBotChannelSelection value, MetaDataset knownMetadata)
        {
            Item = value;
            LoadColumns(knownMetadata);
        }

        public void LoadColumns(MetaDataset knownMetadata)
        {
            // The current column name is passed only in ColumnValue mode; otherwise null goes in.
            // This line dereferences _channelSelection, so a selection must be loaded first.
            _knownColumnNames = MetaDataset.GetKnownColumnNames(knownMetadata, _channelSelection.Type == TeamsBotChannelSelectionType.ColumnValue ? _channelSelection.ColumnName : null);
            // Repopulates the column dropdown even when it is hidden, so it is ready if the user
            // switches to ColumnValue.
            PopulateColumnDropdown();
        }

        /// <summary>
        /// Writes the channel onto the selection only. The name text box is not updated and no
        /// ValueChanged is raised, unlike a confirmed browse.
        /// </summary>
        public void SetChannel(string id, string name)
        {
            _channelSelection.ChannelId = id;
            _channelSelection.ChannelName = name;
        }

        public string GetNewParameterName()
        {
            // Passes straight through to the parameter combo box.
            return _parameterNameComboBox.NewParameterName;
        }


        public void SetNewParameterName(string value)
        {
            _parameterNameComboBox.NewParameterName = value;
        }

        public void AddValueChanged(EventHandler handler)
        {
            _selectionChanged += handler;
        }

        public void RemoveValueChanged(EventHandler handler)
        {
            _selectionChanged -= handler;
        }

        public void AddTypeChanged(EventHandler handler)
        {
            _typeChanged += handler;
        }

        public void RemoveTypeChanged(EventHandler handler)
        {
            _typeChanged -= handler;
        }

        protected void OnValueChanged(EventArgs e)
        {
            // Raised after a confirmed browse or a parameter or column pick. Null-conditional
            // invoke means having no subscribers is fine.
            _selectionChanged?.Invoke(this, e);
        }

        protected void OnTypeChanged(EventArgs e)
        {
            // Raised only from OnTypeButtonClicked, after visibility has already been updated for
            // the new Type.
            _typeChanged?.Invoke(this, e);
        }
    }
}
