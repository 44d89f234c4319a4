/*
 * Lets the user choose where a Slack channel comes from: a fixed channel picked from a loaded
 * list, a parameter, or a dataset column. A four-column grid holds a label, three value editors
 * stacked in the same cell, a pick button and a source drop-down, and only the editor for the
 * current selection type is made visible. Handlers write user edits straight into the stored
 * selection object and then raise SelectionChanged or SelectionTypeChanged. Refresh methods detach
 * a control's handler while they re-initialise it, so that refresh is not handled as a user edit.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.SlackBot.Dto;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed class SlackChannelSelectionView : UserControl
    {
        /// <summary>
        /// These three localized texts are the drop-down's options and also the values compared
        /// against to map a choice back to a SlackBotChannelSelectionType. UpdateOption passes them
        /// to HelperUtil.Choose in this order, indexed by the type's integer value.
        /// </summary>
        private static readonly string OptionConstant = Localizer.Localize("Constant");

        private static readonly string OptionParameter = Localizer.Localize("Parameter");

        private static readonly string OptionColumn = Localizer.Localize("Column");

        private readonly TextBlock label;

        private readonly MappedComboBox optionComboBox;

        private readonly ParameterComboBox parameterComboBox;

        private readonly ColumnSelector columnComboBox;

        private readonly ChannelNameBox constantTextBox;

        private readonly Button pickButton;

        /// <summary>
        /// Set by the host through SetChannelLoader; while it is null, the pick button does
        /// nothing.
        /// </summary>
        private Func<Task<System.Collections.Generic.List<SlackChannel>>>? onPick;

        /// <summary>
        /// Marked null! because the constructor always assigns a default through SetDialogTitle.
        /// </summary>
        private string pickerTitle = null!;

        /// <summary>
        /// Filled by LoadColumnNames; until then UpdateColumnCombobox passes null despite the
        /// null-forgiving operator.
        /// </summary>
        private System.Collections.Generic.IEnumerable<string>? columnNames;

        /// <summary>
        /// Handlers change this object's properties in place rather than replacing it, and most
        /// handlers assume it has been set.
        /// </summary>
        private SlackBotChannelSelection? selection;

        /// <summary>
        /// Kept private and exposed only through the Add/Remove methods below.
        /// </summary>
        private event EventHandler? SelectionChanged;

        private event EventHandler? SelectionTypeChanged;

        public SlackChannelSelectionView()
        {
            var grid = new Grid();
            // Grid columns: an 80-pixel label, a stretching value area, an auto-sized pick button
            // and an auto-sized source drop-down.
            WpfUtil.AddGridColumns(grid, new[] { new GridLength(80), new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto });

            label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            WpfUtil.AddToGrid(label, grid, 0, 0, 1, 1);

            optionComboBox = new MappedComboBox
            {
                Width = 24,
                Height = 24,
                ToolTip = Localizer.Localize("Slack Channel or Group source"),
                OptionsText = $"{OptionConstant}|{OptionParameter}|{OptionColumn}",
            };
            optionComboBox.UserChangedSelection += OnOptionComboBoxInput;
            WpfUtil.AddToGrid(optionComboBox, grid, 3, 0, 1, 1);

            parameterComboBox = new ParameterComboBox { Height = 24 };
            parameterComboBox.SelectionChanged += OnParameterComboBoxInput;
            WpfUtil.AddToGrid(parameterComboBox, grid, 1, 0, 1, 1);

            columnComboBox = new ColumnSelector { Height = 24 };
            columnComboBox.SelectionChanged += OnColumnComboBoxInput;
            // Shares cell (1,0) with the parameter box and the constant text box;
            // UpdateDisplayedComponent keeps at most one of them visible.
            WpfUtil.AddToGrid(columnComboBox, grid, 1, 0, 1, 1);

            Content = grid;
            constantTextBox = ControlFactory.CreateReadOnlyTextBox(null, null, 24, null, HorizontalAlignment.Stretch,
                VerticalAlignment.Center, null, true);
            WpfUtil.AddToGrid(constantTextBox, grid, 1, 0, 1, 1);

            // Default title for the picker dialog; the host can replace it through SetDialogTitle.
            SetDialogTitle("Select Slack Channel or Group");

            pickButton = ControlFactory.CreateButton(
                Localizer.Localize("Pick Slack Channel or Group"),
                Localizer.LocalizeDouble("SlackChannelPickButtonWidth", 50d),
                24,
                new Thickness(5, 0, 0, 0),
                null,
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                OnPickButtonClick);
            WpfUtil.AddToGrid(pickButton, grid, 2, 0, 1, 1);
        }

        public Func<Task<System.Collections.Generic.List<SlackChannel>>>? GetChannelLoader() => onPick;

        public void SetChannelLoader(Func<Task<System.Collections.Generic.List<SlackChannel>>> pick) => onPick = pick;

        public string GetDialogTitle() => pickerTitle;

        public void SetDialogTitle(string title) => pickerTitle = title;

        /// <summary>
        /// Awaits the loader and shows no dialog if the list is null or empty. It preselects the
        /// channel whose name and id both match the current selection. On confirmation it writes
        /// the name and id into the selection and the text box, then raises SelectionChanged.
        /// </summary>
        private async void OnPickButtonClick(object sender, RoutedEventArgs e)
        {
            if (onPick is not null)
            {
                var channels = await onPick();
                if (!CollectionUtil.IsListNullOrEmpty(channels))
                {
                    // Typed object? because the dialog takes it by ref and returns the chosen item
                    // through it; it is null when no channel matches the stored name and id.
                    object? channelToSelect =
                        channels.FirstOrDefault(x => x.Name == selection!.ChannelName && x.Id == selection!.ChannelId);
                    if (ChannelPicker.ShowItemPickerDialog(channels, ref channelToSelect, nameof(SlackChannel), GetDialogTitle(),
                            Window.GetWindow(this)))
                    {
                        var channel = (SlackChannel)channelToSelect!;
                        constantTextBox.Text = channel.Name;
                        selection!.ChannelName = channel.Name;
                        selection.ChannelId = channel.Id;
                        RaiseSelectionChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Text matching none of the three options leaves Type unchanged, but the display is still
        /// refreshed and SelectionTypeChanged is still raised.
        /// </summary>
        private void OnOptionComboBoxInput(object? sender, EventArgs e)
        {
            if (selection != null && optionComboBox != null)
            {
                if (optionComboBox.SelectedOptionText == OptionConstant)
                {
                    selection.Type = SlackBotChannelSelectionType.Constant;
                }
                else if (optionComboBox.SelectedOptionText == OptionParameter)
                {
                    selection.Type = SlackBotChannelSelectionType.Parameter;
                }
                else if (optionComboBox.SelectedOptionText == OptionColumn)
                {
                    selection.Type = SlackBotChannelSelectionType.Column;
                }

                UpdateDisplayedComponent();
                RaiseSelectionTypeChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Writes directly into the selection, so a selection must already be loaded before the
        /// user can change the parameter.
        /// </summary>
        private void OnParameterComboBoxInput(object _, SelectionChangedEventArgs e)
        {
            selection!.ParameterName = parameterComboBox.SelectedValue!;
            RaiseSelectionChanged(e);
        }

        private void OnColumnComboBoxInput(object _, SelectionChangedEventArgs e)
        {
            selection!.ColumnName = columnComboBox.SelectedValue!;
            RaiseSelectionChanged(e);
        }

        /// <summary>
        /// Detaching the handler stops syncing the drop-down to a loaded type from counting as a
        /// user change, which would otherwise raise SelectionTypeChanged.
        /// </summary>
        private void UpdateOption()
        {
            if (selection != null && optionComboBox != null)
            {
                optionComboBox.UserChangedSelection -= OnOptionComboBoxInput;
                optionComboBox.SelectedOptionText = HelperUtil.Choose((int)selection.Type,
                    [OptionConstant, OptionParameter, OptionColumn]);
                optionComboBox.UserChangedSelection += OnOptionComboBoxInput;
            }
        }

        /// <summary>
        /// The Constant type shows both the text box and the pick button. The parameter or column
        /// editor is re-initialised whenever it becomes the visible one, so it reflects the stored
        /// name.
        /// </summary>
        private void UpdateDisplayedComponent()
        {
            if (selection is null)
            {
                return;
            }

            WpfUtil.SetVisibility(selection.Type == SlackBotChannelSelectionType.Constant,
                constantTextBox, pickButton);
            WpfUtil.SetVisibility(selection.Type == SlackBotChannelSelectionType.Parameter,
                parameterComboBox);
            WpfUtil.SetVisibility(selection.Type == SlackBotChannelSelectionType.Column, columnComboBox);
            label.Text = ":";
            if (selection.Type == SlackBotChannelSelectionType.Parameter)
            {
                UpdateParameterCombobox();
            }
            else if (selection.Type == SlackBotChannelSelectionType.Column)
            {
                UpdateColumnCombobox();
            }
        }

        private void UpdateParameterCombobox()
        {
            parameterComboBox.SelectionChanged -= OnParameterComboBoxInput;
            parameterComboBox.Initialize(selection!.ParameterName);
            parameterComboBox.SelectionChanged += OnParameterComboBoxInput;
        }

        /// <summary>
        /// Uses selection?.ColumnName, so this runs without a selection, unlike
        /// UpdateParameterCombobox, which dereferences it.
        /// </summary>
        private void UpdateColumnCombobox()
        {
            columnComboBox.SelectionChanged -= OnColumnComboBoxInput;
            columnComboBox.Initialize(columnNames!, selection?.ColumnName, false);
            columnComboBox.SelectionChanged += OnColumnComboBoxInput;
        }

        /// <summary>
        /// Does nothing when there is no selection or when the type matches none of the three
        /// cases.
        /// </summary>
        public void FocusActiveControl()
        {
            if (selection == null)
            {
                return;
            }

            if (selection.Type == SlackBotChannelSelectionType.Constant)
            {
                constantTextBox.Focus();
            }
            else if (selection.Type == SlackBotChannelSelectionType.Parameter)
            {
                parameterComboBox.Focus();
            }
            else if (selection.Type == SlackBotChannelSelectionType.Column)
            {
                columnComboBox.Focus();
            }
        }

        /// <summary>
        /// The selection is stored first because LoadColumnNames reads its type and column name.
        /// </summary>
        public void LoadSelection(SlackBotChannelSelection value, MetaDataset metaDataset)
        {
            UpdateControlWithoutColumnUpdate(value);
            LoadColumnNames(metaDataset);
        }

        public void LoadColumnNames(MetaDataset metaDataset)
        {
            // The stored column name is passed along only in Column mode. For example, with Type
            // Parameter it receives null even if ColumnName is set.
            columnNames = MetaDataset.GetKnownColumnNames(metaDataset,
                selection != null && selection.Type == SlackBotChannelSelectionType.Column ? selection.ColumnName : null);
            UpdateColumnCombobox();
        }

        /// <summary>
        /// Updates only the selection; the constant text box keeps its old text until the next load
        /// or pick.
        /// </summary>
        public void SetChannel(string id, string name)
        {
            selection!.ChannelId = id;
            selection.ChannelName = name;
        }

        public string GetNewParameterName() => parameterComboBox.NewParameterName;

        public void SetNewParameterName(string value)
        {
            parameterComboBox.NewParameterName = value;
        }

        public SlackBotChannelSelection? GetSelection() => selection;

        /// <summary>
        /// Stores the value without touching any control; LoadSelection also refreshes the display.
        /// </summary>
        public void SetSelection(SlackBotChannelSelection value) => selection = value;

        /// <summary>
        /// Does not rebuild the column name list, but in Column mode UpdateDisplayedComponent still
        /// re-initialises the column box with the current names. With no selection, every editor is
        /// reset and hidden.
        /// </summary>
        private void UpdateControlWithoutColumnUpdate(SlackBotChannelSelection value)
        {
            selection = value;
            if (selection != null)
            {
                UpdateOption();
                UpdateDisplayedComponent();
                if (selection.Type == SlackBotChannelSelectionType.Constant)
                {
                    constantTextBox.Text = selection.ChannelName;
                }
                else if (selection.Type == SlackBotChannelSelectionType.Parameter)
                {
                    parameterComboBox.SelectedValue = selection.ParameterName;
                }
                else if (selection.Type == SlackBotChannelSelectionType.Column)
                {
                    columnComboBox.SelectedValue = selection.ColumnName;
                }
            }
            else
            {
                // If this raises UserChangedSelection, the option handler does nothing because
                // selection is now null.
                optionComboBox.SelectedIndex = 0;
                constantTextBox.Text = string.Empty;
                parameterComboBox.Clear(false);
                columnComboBox.Clear();
                // Hide the 3 elements used to display the value, and the pick button
                WpfUtil.SetVisibility(false,
                    parameterComboBox, columnComboBox, constantTextBox, pickButton);
            }
        }

        public void AddSelectionChanged(EventHandler handler) => SelectionChanged += handler;

        public void RemoveSelectionChanged(EventHandler handler) => SelectionChanged -= handler;

        public void AddSelectionTypeChanged(EventHandler handler) => SelectionTypeChanged += handler;

        public void RemoveSelectionTypeChanged(EventHandler handler) => SelectionTypeChanged -= handler;

        /// <summary>
        /// Sender is this control; parameter and column edits forward the combo box's
        /// SelectionChangedEventArgs, and the other callers pass EventArgs.Empty.
        /// </summary>
        protected void RaiseSelectionChanged(EventArgs e) => SelectionChanged?.Invoke(this, e);

        protected void RaiseSelectionTypeChanged(EventArgs e) => SelectionTypeChanged?.Invoke(this, e);
    }
}
