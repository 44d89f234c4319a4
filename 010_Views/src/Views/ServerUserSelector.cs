/*
 * Lets the user define a server user in one of three ways: a picked user, a parameter name or a
 * column name. The user picker, parameter combo box and column selector share one grid cell, and
 * UpdateVisibility shows only the one matching the definition's Type, next to a reset button and a
 * mode selector. The User dependency property drives the control: setting it calls ApplyUser,
 * which syncs the mode selector, the visibility and the visible input. Edits in the inputs write
 * straight into the current definition object and raise the value event, while mode changes set
 * its Type and raise the type event. Initialize sets User before SetDataset loads the column
 * names.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed class ServerUserSelector : UserControl
    {

        private readonly OptionSelector modeSelector;

        private readonly UserPicker userPicker;

        private readonly ParameterComboBox parameterComboBox;

        private readonly FieldSelector columnSelector;

        private readonly ImageButton resetButton;

        private IEnumerable<string> knownColumnNames;

        /// <summary>
        /// The definition being edited. The input handlers change this object in place rather than
        /// assigning a new one to User.
        /// </summary>
        private ServerUserDefinition currentUser = ServerUserDefinition.None;

        /// <summary>
        /// Plain delegate fields reached through the Add and Remove methods below, so state, value
        /// and type changes are each reported separately.
        /// </summary>
        private EventHandler stateChanged;

        private EventHandler valueChanged;

        private EventHandler typeChanged;

        /// <summary>
        /// Localized once for the type; OnModeChanged and UpdateModeSelector compare the selector's
        /// option text against these exact strings.
        /// </summary>
        private static readonly string selectedUserText = Localizer.Localize(ResourceStrings.Get(-1197644361));

        private static readonly string fromParameterText = Localizer.Localize(ResourceStrings.Get(-1197620984));

        private static readonly string fromColumnText = Localizer.Localize(ResourceStrings.Get(-1197613999));

        /// <summary>
        /// Binds two-way by default, so a reset made through this property flows back to a bound
        /// source. The default is null, which ApplyUser treats as no definition.
        /// </summary>
        public static readonly DependencyProperty UserProperty = DependencyProperty.Register(ResourceStrings.Get(-1197644361), typeof(ServerUserDefinition), typeof(ServerUserSelector), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnUserPropertyChanged));

        public ServerUserSelector()
        {
            Grid grid = new Grid();
            WpfUtil.AddGridColumns(grid, new GridLength[3]
            {
                new GridLength(1.0, GridUnitType.Star),
                GridLength.Auto,
                GridLength.Auto
            });
            userPicker = new UserPicker();
            userPicker.AddUserChanged(OnUserChanged);
            userPicker.AddStateChanged(OnUserPickerStateChanged);
            // All three inputs are placed in the same column and row; UpdateVisibility decides
            // which one shows.
            WpfUtil.AddToGrid(userPicker, grid, 0, 0, 1, 1);
            parameterComboBox = new ParameterComboBox
            {
                Height = 24.0
            };
            parameterComboBox.SelectionChanged += OnParameterSelectionChanged;
            WpfUtil.AddToGrid(parameterComboBox, grid, 0, 0, 1, 1);
            columnSelector = new FieldSelector
            {
                Height = 24.0
            };
            columnSelector.SelectionChanged += OnColumnSelectionChanged;
            WpfUtil.AddToGrid(columnSelector, grid, 0, 0, 1, 1);
            resetButton = new ImageButton
            {
                Image = ImageLoader.GetImage(ResourceStrings.Get(-1197648657)),
                ToolTip = Localizer.Localize(ResourceStrings.Get(-1197644318)),
                Width = 24.0,
                Height = 24.0
            };
            resetButton.Click += OnResetClick;
            WpfUtil.AddToGrid(resetButton, grid, 1, 0, 1, 1);
            modeSelector = new OptionSelector
            {
                Width = 24.0,
                Height = 24.0,
                ToolTip = Localizer.Localize(ResourceStrings.Get(-1197644335)),
                Options = selectedUserText + ResourceStrings.Get(-1197614003) + fromParameterText + ResourceStrings.Get(-1197614003) + fromColumnText
            };
            modeSelector.SelectedOptionChanged += OnModeChanged;
            WpfUtil.AddToGrid(modeSelector, grid, 2, 0, 1, 1);
            base.Content = grid;
        }

        private void OnUserChanged(object b, EventArgs d)
        {
            // Writes into the shared definition object, so anything holding that object sees the
            // new user without User being reassigned.
            currentUser.UserDisplayName = userPicker.GetUserDisplayName();
            currentUser.UserId = userPicker.GetUserId();
            OnValueChanged(d);
        }

        private void OnUserPickerStateChanged(object b, EventArgs d)
        {
            OnStateChanged(d);
        }

        private void OnResetClick(object b, RoutedEventArgs d)
        {
            // Goes through the dependency property, so ApplyUser runs and any two-way binding is
            // updated.
            User = ServerUserDefinition.None;
        }

        private void OnModeChanged(object b, EventArgs d)
        {
            // Returns early with no definition. This also covers the case where ApplyUser's reset
            // of the option index raises this event after currentUser has been set to null.
            if (currentUser == null || modeSelector == null)
            {
                return;
            }
            // If the text matches none of the three, Type stays unchanged, but visibility is still
            // refreshed and the type event still fires.
            if (modeSelector.SelectedOptionText == selectedUserText)
            {
                currentUser.Type = ServerUserDefinitionType.SelectedUser;
            }
            else if (modeSelector.SelectedOptionText == fromParameterText)
            {
                currentUser.Type = ServerUserDefinitionType.FromParameter;
            }
            else if (modeSelector.SelectedOptionText == fromColumnText)
            {
                currentUser.Type = ServerUserDefinitionType.FromColumn;
            }
            UpdateVisibility();
            OnTypeChanged(EventArgs.Empty);
        }

        private void OnParameterSelectionChanged(object b, SelectionChangedEventArgs d)
        {
            currentUser.ParameterName = parameterComboBox.SelectedValue;
            OnValueChanged(d);
        }

        private void OnColumnSelectionChanged(object b, SelectionChangedEventArgs d)
        {
            currentUser.ColumnName = columnSelector.SelectedValue;
            OnValueChanged(d);
        }

        private void UpdateModeSelector()
        {
            if (currentUser == null || modeSelector == null)
            {
                return;
            }
            // Unsubscribing during a programmatic sync keeps OnModeChanged from running and
            // raising a type change the user didn't make; LoadParameters and LoadColumns use the
            // same pattern for their inputs.
            modeSelector.SelectedOptionChanged -= OnModeChanged;
            // The Type's integer value selects one of the three texts, in the same order as the
            // Options string.
            modeSelector.SelectedOptionText = HelperUtil.Choose((int)currentUser.Type, new string[] { selectedUserText, fromParameterText, fromColumnText });
            modeSelector.SelectedOptionChanged += OnModeChanged;
        }

        private void UpdateVisibility()
        {
            if (currentUser == null)
            {
                return;
            }
            if (currentUser.Type == ServerUserDefinitionType.SelectedUser)
            {
                WpfUtil.SetVisibility(true, userPicker);
                WpfUtil.SetVisibility(false, parameterComboBox, columnSelector);
            }
            else if (currentUser.Type == ServerUserDefinitionType.FromParameter)
            {
                WpfUtil.SetVisibility(true, parameterComboBox);
                WpfUtil.SetVisibility(false, userPicker, columnSelector);
                // Parameters and columns are reloaded each time their input is shown, with the
                // definition's current name as the selection.
                LoadParameters();
            }
            else if (currentUser.Type == ServerUserDefinitionType.FromColumn)
            {
                WpfUtil.SetVisibility(true, columnSelector);
                WpfUtil.SetVisibility(false, userPicker, parameterComboBox);
                LoadColumns();
            }
        }

        private void LoadParameters()
        {
            parameterComboBox.SelectionChanged -= OnParameterSelectionChanged;
            parameterComboBox.Initialize(currentUser.ParameterName);
            parameterComboBox.SelectionChanged += OnParameterSelectionChanged;
        }

        private void LoadColumns()
        {
            columnSelector.SelectionChanged -= OnColumnSelectionChanged;
            columnSelector.LoadItems(knownColumnNames, currentUser.ColumnName, false);
            columnSelector.SelectionChanged += OnColumnSelectionChanged;
        }

        /// <summary>
        /// Only the input for the current Type is checked, and values left in the hidden inputs are
        /// ignored. A null definition fails, and a Type outside the three cases throws.
        /// </summary>
        public bool Validate(string b, Action d)
        {
            if (currentUser == null)
            {
                return false;
            }
            switch (currentUser.Type)
            {
                case ServerUserDefinitionType.SelectedUser:
                    return userPicker.Validate(d);
                case ServerUserDefinitionType.FromParameter:
                    return parameterComboBox.ValidateRequired(ResourceStrings.Get(-1197620984), d);
                case ServerUserDefinitionType.FromColumn:
                    return columnSelector.ValidateRequired(ResourceStrings.Get(-1197614055), d);
                default:
                    throw new InvalidOperationException(ResourceStrings.Get(-1197644356));
            }
        }

        /// <summary>
        /// Any Type other than SelectedUser or FromParameter focuses the column selector.
        /// </summary>
        public void FocusInput()
        {
            if (currentUser != null)
            {
                if (currentUser.Type == ServerUserDefinitionType.SelectedUser)
                {
                    userPicker.Focus();
                }
                else if (currentUser.Type == ServerUserDefinitionType.FromParameter)
                {
                    parameterComboBox.Focus();
                }
                else
                {
                    columnSelector.Focus();
                }
            }
        }

        /// <summary>
        /// User is set first so that SetDataset can read the definition's Type and ColumnName when
        /// building the column list.
        /// </summary>
        public void Initialize(ServerUserDefinition b, MetaDataset d)
        {
            User = b;
            SetDataset(d);
        }

        public void SetDataset(MetaDataset b)
        {
            // The current column name is passed only in FromColumn mode, otherwise null; the list
            // is then reloaded at once, even while the column selector is hidden.
            knownColumnNames = MetaDataset.GetKnownColumnNames(b, (currentUser.Type == ServerUserDefinitionType.FromColumn) ? currentUser.ColumnName : null);
            LoadColumns();
        }

        public string NewParameterName
        {
            get
            {
                return parameterComboBox.NewParameterName;
            }
            set
            {
                parameterComboBox.NewParameterName = value;
            }
        }

        /// <summary>
        /// Static callback required by the property metadata; it forwards the new value to the
        /// instance's ApplyUser.
        /// </summary>
        private static void OnUserPropertyChanged(DependencyObject b, DependencyPropertyChangedEventArgs d)
        {
            ((ServerUserSelector)b).ApplyUser((ServerUserDefinition)d.NewValue);
        }

        public ServerUserDefinition User
        {
            get
            {
                return (ServerUserDefinition)GetValue(UserProperty);
            }
            set
            {
                SetValue(UserProperty, value);
            }
        }

        /// <summary>
        /// UpdateModeSelector and UpdateVisibility run before the switch, so the matching input is
        /// shown and loaded before its value is set. A null definition instead resets the mode
        /// selector to its first option and clears and hides all three inputs.
        /// </summary>
        public void ApplyUser(ServerUserDefinition b)
        {
            currentUser = b;
            if (currentUser != null)
            {
                UpdateModeSelector();
                UpdateVisibility();
                switch (currentUser.Type)
                {
                    case ServerUserDefinitionType.SelectedUser:
                        userPicker.SetUser(currentUser.UserDisplayName, currentUser.UserId);
                        break;
                    case ServerUserDefinitionType.FromParameter:
                        parameterComboBox.SelectedValue = currentUser.ParameterName;
                        break;
                    case ServerUserDefinitionType.FromColumn:
                        columnSelector.SelectedValue = currentUser.ColumnName;
                        break;
                }
            }
            else
            {
                modeSelector.SelectedOptionIndex = 0;
                userPicker.ClearUser();
                parameterComboBox.Clear(false);
                columnSelector.ClearItems();
                WpfUtil.SetVisibility(false, userPicker, parameterComboBox, columnSelector);
            }
        }

        /// <summary>
        /// Handlers are kept in the private delegate fields; removing a handler that was never
        /// added has no effect.
        /// </summary>
        public void AddStateChanged(EventHandler b)
        {
            stateChanged += b;
        }

        public void RemoveStateChanged(EventHandler b)
        {
            stateChanged -= b;
        }

        public void AddValueChanged(EventHandler b)
        {
            valueChanged += b;
        }

        public void RemoveValueChanged(EventHandler b)
        {
            valueChanged -= b;
        }

        public void AddTypeChanged(EventHandler b)
        {
            typeChanged += b;
        }

        public void RemoveTypeChanged(EventHandler b)
        {
            typeChanged -= b;
        }

        /// <summary>
        /// Forwards the user picker's state change unchanged; no other input raises it.
        /// </summary>
        protected void OnStateChanged(EventArgs b)
        {
            stateChanged?.Invoke(this, b);
        }

        /// <summary>
        /// Raised after an input writes a new value into the definition, passing on the args of the
        /// source event.
        /// </summary>
        protected void OnValueChanged(EventArgs b)
        {
            valueChanged?.Invoke(this, b);
        }

        /// <summary>
        /// Raised only from OnModeChanged, after visibility has been updated; ApplyUser never
        /// raises it because its mode sync runs with the handler detached.
        /// </summary>
        protected void OnTypeChanged(EventArgs b)
        {
            typeChanged?.Invoke(this, b);
        }
    }
}
