using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.DataDrivers.SlackBot.Dto;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Localization;
using Morph.CSContracts.StaticData;
using Morph.Parameters;

namespace App.Dialogs
{
    /// <summary>
    /// Control for selecting the Slack channel to post to
    /// </summary>
    internal sealed class ChannelSelectorControl : UserControl
    {
        //fields
        /// <summary>
        /// Textblock label for the control
        /// </summary>
        private readonly TextBlock _tbLabel;
        /// <summary>
        /// Selector for the channel selection type
        /// </summary>
        private readonly ModeSelector _msSelectionType;
        /// <summary>
        /// The combobox for selecting from parameter.
        /// </summary>
        private readonly ParameterComboBox _cbFromParam;
        /// <summary>
        /// The combobox for selecting from column.
        /// </summary>
        private readonly ColumnComboBox _cbFromColumn;
        /// <summary>
        /// Text box for the directly selected channel
        /// </summary>
        private readonly ValidatedTextBox _ccChannel;
        /// <summary>
        /// Button for querying the list of channels
        /// </summary>
        private readonly Button _btnChannels;
        /// <summary>
        /// Function to get list of slack channels
        /// </summary>
        private Func<Task<List<SlackChannel>>> _getChannelList;
        /// <summary>
        /// Title to use with the channel picker dialog.
        /// </summary>
        private string _windowTitle;
        /// <summary>
        /// The list of known column names.
        /// </summary>
        private IEnumerable<string> _parameterNames;
        /// <summary>
        /// The current channel selection
        /// </summary>
        private SlackBotChannelSelection _iModel;
        /// <summary>
        /// Event for triggering parent save on data control value changed
        /// </summary>
        private EventHandler _parameterChangeEvent;
        /// <summary>
        /// Event raised when the channel selection type is changed
        /// </summary>
        private EventHandler _asyncRefreshOptionEvent;

        /// <summary>
        /// Constructor
        /// </summary>
        public ChannelSelectorControl()
        {
            Grid grid = new();
            grid.AddGridColumns(
                new GridLength(80),
                new GridLength(1, GridUnitType.Star),
                GridLength.Auto,
                GridLength.Auto
                );

            //label
            _tbLabel = new() { VerticalAlignment = VerticalAlignment.Center };
            _tbLabel.AddToGrid(grid, 0, 0);

            //selection type
            ModeSelector selector = new ModeSelector();
            selector.Width = 24;
            selector.Height = 24;
            selector.ToolTip = Localizer.Localize(StringTable.Get(1113228984));
            // The options are built from the same localized strings that OnSelectionTypeChanged
            // compares against, so all three must match exactly.
            selector.Options = _typeDirectSelection + StringTable.Get(1113228947) + _typeFromParameter + StringTable.Get(1113228947) + _typeFromColumn;
            _msSelectionType = selector;
            _msSelectionType.SelectedOptionChanged += OnSelectionTypeChanged;
            _msSelectionType.AddToGrid(grid, 3, 0);

            //the combobox
            _cbFromParam = new() { Height = 24 };
            _cbFromParam.SelectionChanged += OnCbFromParamSelectionChanged;
            _cbFromParam.AddToGrid(grid, 1, 0);

            _cbFromColumn = new() { Height = 24 };
            _cbFromColumn.SelectionChanged += OnCbFromColumnSelectionChanged;
            _cbFromColumn.AddToGrid(grid, 1, 0);

            Content = grid;

            _ccChannel = ControlFactory.CreateComboCompletion(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, true);
            _ccChannel.AddToGrid(grid, 1, 0);

            // Sets a default picker title that callers may replace with SetPickerTitle.
            SetPickerTitle(StringTable.Get(1113323586));

            _btnChannels = ControlFactory.CreateButton(
                Localizer.Localize("Query"),
                Localizer.LocalizeDouble("SlackBotPostQueryButtonWidth", 50),
                24,
                new Thickness(5, 0, 0, 0),
                null,
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                async (object sender, RoutedEventArgs e) =>
                {
                    // With no loader set, the button does nothing.
                    if(_getChannelList is not null)
                    {
                        List<SlackChannel> channels = await _getChannelList.Invoke();

                        // An empty or null result opens no dialog, so the current channel stays as
                        // it is.
                        if (!channels.IsListNullOrEmpty())
                        {
                            // Preselects the current channel only when both name and id match;
                            // otherwise the picker opens with nothing selected.
                            object selectedChannel = channels.FirstOrDefault(b => b.Name == _iModel.ChannelName && b.Id == _iModel.ChannelId);
                            // The selection comes back through the ref argument as object, so it
                            // is cast back to SlackChannel once the dialog reports success.
                            if (ChannelPickerDialog.FindAndSelect(channels, ref selectedChannel, "Name", _windowTitle, Window.GetWindow(this)))
                            {
                                // The text box, name and id are updated together so the shown name
                                // and the stored id stay consistent.
                                var channel = (SlackChannel)selectedChannel;
                                _ccChannel.Text = channel.Name;
                                _iModel.ChannelName = channel.Name;
                                _iModel.ChannelId = channel.Id;
                                OnSelectionChanged(EventArgs.Empty);
                            }
                        }
                    }
                });

            _btnChannels.AddToGrid(grid, 2, 0);
        }

        /// <summary>
        /// Static Items
        /// </summary>
        private static readonly string _typeDirectSelection = Localizer.Localize("Channel");
        private static readonly string _typeFromParameter = Localizer.Localize("SlackBotPostTypeToFromParameter");
        private static readonly string _typeFromColumn = Localizer.Localize("SlackBotPostTypeToFromColumn");

        /// <summary>
        /// The function to get the list of slack channels
        /// </summary>
        /// <returns></returns>
        public Func<Task<List<SlackChannel>>> GetChannelLoader()
        {
            return _getChannelList;
        }
        /// <summary>
        /// Sets the function for geting a list of channels
        /// </summary>
        /// <param name="function">The function to set</param>
        public void SetChannelLoader(Func<Task<List<SlackChannel>>> function)
        {
            _getChannelList = function;
        }
        /// <summary>
        /// Get the title used by the channel picker dialog.
        /// </summary>
        /// <returns></returns>
        public string GetPickerTitle()
        {
            return _windowTitle;
        }
        /// <summary>
        /// Set the title used by the channel picker dialog.
        /// </summary>
        /// <param name="title"></param>
        public void SetPickerTitle(string title)
        {
            _windowTitle = title;
        }

        private void OnSelectionTypeChanged(object sender, EventArgs e)
        {
            // Ignored until a model is bound; there is nothing to update before then.
            if (_iModel is not null && _msSelectionType is not null)
            {
                if (_msSelectionType.SelectedOption == _typeDirectSelection)
                {
                    _iModel.Type = SlackBotChannelSelectionType.Direct;
                }
                else if (_msSelectionType.SelectedOption == _typeFromParameter)
                {
                    _iModel.Type = SlackBotChannelSelectionType.FromParameter;
                }
                else if (_msSelectionType.SelectedOption == _typeFromColumn)
                {
                    _iModel.Type = SlackBotChannelSelectionType.FromColumn;
                }
                // The inputs are shown for the new mode before SelectionCompleted is raised, so
                // handlers see the updated layout.
                RefreshSelectedType();
                OnSelectionCompleted(EventArgs.Empty);
            }
        }

        private void OnCbFromParamSelectionChanged(object sender, SelectionChangedEventArgs sce)
        {
            // Assumes a bound model; this handler is attached from the constructor and
            // dereferences _iModel without a check.
            _iModel.ParameterName = _cbFromParam.SelectedValue;
            OnSelectionChanged(sce);
        }

        private void OnCbFromColumnSelectionChanged(object sender, SelectionChangedEventArgs sce)
        {
            _iModel.ColumnName = _cbFromColumn.SelectedValue;
            OnSelectionChanged(sce);
        }

        /// <summary>
        /// Shows the current selection type in the type selector.
        /// </summary>
        private void RefreshSelectionTypeSelector()
        {
            if (_iModel is not null && _msSelectionType is not null)
            {
                // Unhooked while the option is set from the model, so a programmatic change does
                // not re-enter OnSelectionTypeChanged, which would rewrite the model type and
                // raise SelectionCompleted during binding.
                _msSelectionType.SelectedOptionChanged -= OnSelectionTypeChanged;
                // The model type's integer value indexes the option array, so the enum order must
                // match Direct, FromParameter, FromColumn; for example, a Type of 2 shows the
                // column option.
                _msSelectionType.SelectedOption = HelperUtil.Choose<string>((int)_iModel.Type, new string[] { _typeDirectSelection, _typeFromParameter, _typeFromColumn });
                _msSelectionType.SelectedOptionChanged += OnSelectionTypeChanged;
            }
        }

        private void RefreshSelectedType()
        {
            if (_iModel is null)
            {
                return;
            }

            // Each input is shown only when its mode is the model's type; the query button goes
            // with the direct text box.
            WpfUtil.SetVisibility(_iModel.Type == SlackBotChannelSelectionType.Direct, new UIElement[] { _ccChannel, _btnChannels });
            WpfUtil.SetVisibility(_iModel.Type == SlackBotChannelSelectionType.FromParameter, new UIElement[] { _cbFromParam });
            WpfUtil.SetVisibility(_iModel.Type == SlackBotChannelSelectionType.FromColumn, new UIElement[] { _cbFromColumn });
            _tbLabel.Text = Localizer.Localize("SlackBotPostChannelSelectionType");
            // Only the list for the visible mode is reloaded.
            if (_iModel.Type == SlackBotChannelSelectionType.FromParameter)
            {
                RefreshParameterNames();
            }
            else if (_iModel.Type == SlackBotChannelSelectionType.FromColumn)
            {
                RefreshColumnNames();
            }
        }
        /// <summary>
        /// Refreshes the parameter dropdown.
        /// </summary>
        private void RefreshParameterNames()
        {
            // Unhooked during Initialize so restoring the stored parameter name does not write
            // back to the model or raise SelectionChanged.
            _cbFromParam.SelectionChanged -= OnCbFromParamSelectionChanged;
            _cbFromParam.Initialize(_iModel.ParameterName);
            _cbFromParam.SelectionChanged += OnCbFromParamSelectionChanged;
        }
        /// <summary>
        /// Refreshes the column names in the dropdown.
        /// </summary>
        private void RefreshColumnNames()
        {
            // Unhooked while the items are replaced, so resetting the source does not overwrite
            // the model's column name or raise SelectionChanged.
            _cbFromColumn.SelectionChanged -= OnCbFromColumnSelectionChanged;
            _cbFromColumn.SetItemsSource(_parameterNames, _iModel?.ColumnName, false);
            _cbFromColumn.SelectionChanged += OnCbFromColumnSelectionChanged;
        }
        /// <summary>
        /// Validate the control is filled in correctly.
        /// </summary>
        /// <param name="title">The title to use if the validation fails and shows message box</param>
        /// <param name="failureAction">The action to execute if the validation fails</param>
        /// <returns>True if validation passes, false if it fails.</returns>
        public bool ValidateInput(string title, Action failureAction)
        {
            // Without a bound model, validation always fails.
            if (_iModel is null)
            {
                return false;
            }

            if (_iModel.Type == SlackBotChannelSelectionType.Direct)
            {
                return _ccChannel.ValidateComboCompletion("SlackBotPostChannelSelectionType", false, null, false);
            }
            if (_iModel.Type == SlackBotChannelSelectionType.FromParameter)
            {
                return _cbFromParam.ValidateRequired("SlackBotNewParameterName", failureAction);
            }

            // Any type other than the three known ones fails validation.
            return _iModel.Type == SlackBotChannelSelectionType.FromColumn && _cbFromColumn.ValidateRequired("Column", failureAction);
        }
        /// <summary>
        /// Focuses the input for the current selection type.
        /// </summary>
        public void FocusInput()
        {
            if (_iModel is not null)
            {
                if (_iModel.Type == SlackBotChannelSelectionType.Direct)
                {
                    _ccChannel.Focus();
                }
                else if (_iModel.Type == SlackBotChannelSelectionType.FromParameter)
                {
                    _cbFromParam.Focus();
                }
                else if (_iModel.Type == SlackBotChannelSelectionType.FromColumn)
                {
                    _cbFromColumn.Focus();
                }
            }
        }

        /// <summary>
        /// The selection is applied first so that LoadColumnNames sees the model's type and column
        /// name.
        /// </summary>
        public void Bind(SlackBotChannelSelection model, MetaDataset md)
        {
            ApplySelection(model);
            LoadColumnNames(md);
        }

        /// <summary>
        /// Sets the column names in the dropdown .
        /// </summary>
        public void LoadColumnNames(MetaDataset md)
        {
            // Only in FromColumn mode is the model's current column name passed along with the
            // known names; in other modes null is passed.
            _parameterNames = MetaDataset.GetKnownColumnNames(md, _iModel is not null && _iModel.Type == SlackBotChannelSelectionType.FromColumn ? _iModel.ColumnName : null);
            RefreshColumnNames();
        }

        /// <summary>
        /// Writes only the model; the text box is not updated, and a model must already be bound.
        /// </summary>
        public void SetChannel(string id,  string name)
        {
            _iModel.ChannelId = id;
            _iModel.ChannelName = name;
        }
        /// <summary>
        /// Gets the new parameter name.
        /// </summary>
        /// <returns></returns>
        public string GetNewParameterName()
        {
            return _cbFromParam.NewParameterName;
        }
        /// <summary>
        /// Sets the new parameter name.
        /// </summary>
        /// <param name="name">The value to set.</param>
        public void SetNewParameterName(string name)
        {
            _cbFromParam.NewParameterName = name;
        }

        public SlackBotChannelSelection GetSelection()
        {
            return _iModel;
        }

        /// <summary>
        /// Replaces the model without refreshing any input; use Bind to update the display.
        /// </summary>
        public void SetSelection(SlackBotChannelSelection model)
        {
            _iModel = model;
        }

        private void ApplySelection(SlackBotChannelSelection model)
        {
            _iModel = model;

            if (_iModel is not null)
            {
                // The type selector is set before the visibility refresh, with its handler
                // unhooked, so binding does not rewrite the model type.
                RefreshSelectionTypeSelector();
                RefreshSelectedType();
                if (_iModel.Type == SlackBotChannelSelectionType.Direct)
                    _ccChannel.Text = _iModel.ChannelName;
                else if (_iModel.Type == SlackBotChannelSelectionType.FromParameter)
                {
                    _cbFromParam.SelectedValue = _iModel.ParameterName;
                }
                else if (_iModel.Type == SlackBotChannelSelectionType.FromColumn)
                {
                    _cbFromColumn.SelectedValue = _iModel.ColumnName;
                }
            }
            else
            {
                // With no model, the control resets to the first option and hides every input.
                _msSelectionType.SelectedIndex = 0;
                _ccChannel.Text = string.Empty;
                _cbFromParam.Clear(false);
                _cbFromColumn.Clear();
                WpfUtil.SetVisibility(false, new UIElement[] { _cbFromParam, _cbFromColumn, _ccChannel, _btnChannels });
            }
        }

        /// <summary>
        /// Event for triggering parent save on data control value changed
        /// </summary>
        public void AddSelectionChanged(EventHandler value)
        {
            // Lock-free add: the delegate is combined with a snapshot and written back only if the
            // field still holds that snapshot, otherwise the loop retries with the newer value.
            var newValue = _parameterChangeEvent;
            EventHandler comparand;
            do
            {
                comparand = newValue;
                var combined = (EventHandler)Delegate.Combine(comparand, value);
                newValue = Interlocked.CompareExchange(ref _parameterChangeEvent, combined, comparand);
            }
            while (!ReferenceEquals(newValue, comparand));
        }
        /// <summary>
        /// Event for triggering parent save on data control value changed
        /// </summary>
        public void RemoveSelectionChanged(EventHandler value)
        {
            // Same compare-and-swap loop as the add method, using Delegate.Remove; removing a
            // handler that is not subscribed leaves the list unchanged.
            var newValue = _parameterChangeEvent;
            EventHandler comparand;
            do
            {
                comparand = newValue;
                var combined = (EventHandler)Delegate.Remove(comparand, value);
                newValue = Interlocked.CompareExchange(ref _parameterChangeEvent, combined, comparand);
            }
            while (!ReferenceEquals(newValue, comparand));
        }
        /// <summary>
        /// Event raised when the channel selection type is changed.
        /// </summary>
        public void AddSelectionCompleted(EventHandler value)
        {
            // Compare-and-swap add for the handler raised after the selection type changes.
            var newValue = _asyncRefreshOptionEvent;
            EventHandler comparand;
            do
            {
                comparand = newValue;
                var combined = (EventHandler)Delegate.Combine(comparand, value);
                newValue = Interlocked.CompareExchange(ref _asyncRefreshOptionEvent, combined, comparand);
            }
            while (!ReferenceEquals(newValue, comparand));
        }
        /// <summary>
        /// Event raised when the channel selection type is changed.
        /// </summary>
        public void RemoveSelectionCompleted(EventHandler value)
        {
            // Compare-and-swap remove for the handler raised after the selection type changes.
            var newValue = _asyncRefreshOptionEvent;
            EventHandler comparand;
            do
            {
                comparand = newValue;
                var combined = (EventHandler)Delegate.Remove(comparand, value);
                newValue = Interlocked.CompareExchange(ref _asyncRefreshOptionEvent, combined, comparand);
            }
            while (!ReferenceEquals(newValue, comparand));
        }

        private void OnSelectionChanged(EventArgs e)
        {
            // Raised for value edits within the current mode, for example a new channel, parameter
            // or column.
            _parameterChangeEvent?.Invoke(this, e);
        }

        private void OnSelectionCompleted(EventArgs e)
        {
            // Raised only after the selection type changes.
            _asyncRefreshOptionEvent?.Invoke(this, e);
        }
    }
}
