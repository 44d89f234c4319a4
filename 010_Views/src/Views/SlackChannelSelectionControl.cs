/*
 * Provides a control that edits a SlackBotChannelSelection in one of three modes chosen through a
 * SelectionOptionControl. The modes are a fixed channel picked from a list, a channel name taken
 * from a parameter, and a channel name taken from a dataset column. The text box, parameter combo
 * box and column combo box share one grid cell, and UpdateControls makes visible only the one that
 * matches selection.Type. User edits are written straight into the shared selection object and
 * announced through the channel-selection and selection-type events. Programmatic refreshes detach
 * the matching handler first, so they neither write back nor raise events. Initialize or
 * SetSelection must supply a selection before SetDataset or any user input, because those paths
 * dereference it without a null check.
 */
namespace Views {
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.SlackBot.Dto;
    using Morph.Parameters;
    using Morph.Wpf.Common.Utils;
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    
    
    internal sealed class SlackChannelSelectionControl : UserControl {
        
        private readonly TextBlock channelLabel;
        
        private readonly SelectionOptionControl selectionTypeOption;
        
        private readonly ParameterComboBox parameterComboBox;
        
        private readonly MissableItemComboBox columnComboBox;
        
        private readonly ActionTextBox channelTextBox;
        
        private readonly Button selectButton;
        
        /// <summary>
        /// Invoked on every Select click to get the channels for the picker. While it is null, the
        /// click does nothing.
        /// </summary>
        private global::System.Func<Task<global::System.Collections.Generic.List<SlackChannel>>> channelLoader;
        
        private string pickerTitle;
        
        /// <summary>
        /// Computed in SetDataset. In column mode the selection's ColumnName is passed along; in
        /// the other modes null is passed.
        /// </summary>
        private global::System.Collections.Generic.IEnumerable<string> knownColumnNames;
        
        /// <summary>
        /// The object being edited. Handlers change its properties in place rather than replacing
        /// it.
        /// </summary>
        private SlackBotChannelSelection selection;
        
        /// <summary>
        /// Backing delegates for the two events. They are changed only through the compare-and-swap
        /// loops below.
        /// </summary>
        private global::System.EventHandler channelSelectionChanged;
        
        private global::System.EventHandler selectionTypeChanged;
        
        /// <summary>
        /// Grid columns are an 80-pixel label, a star-sized input, an auto-sized Select button and
        /// an auto-sized mode chooser. All three inputs go into column 1 of row 0 and overlap, so
        /// visibility alone decides which one is seen.
        /// </summary>
        public SlackChannelSelectionControl() {
            Grid grid = new Grid();
            WpfUtil.AddGridColumns(grid, new System.Windows.GridLength[] {
                        new System.Windows.GridLength(80, System.Windows.GridUnitType.Pixel),
                        new System.Windows.GridLength(1, System.Windows.GridUnitType.Star),
                        System.Windows.GridLength.Auto,
                        System.Windows.GridLength.Auto});
            this.channelLabel = new TextBlock {
                    VerticalAlignment = VerticalAlignment.Center};
            WpfUtil.AddToGrid(this.channelLabel, grid, 0, 0);
            this.selectionTypeOption = new SelectionOptionControl {
                    Width = 24,
                    Height = 24,
                    ToolTip = Localizer.Localize("CardSlackMessageChannelType.ToolTip")};
            // The order fixed, dynamic, column must match the text array in
            // UpdateSelectionTypeOption. The static texts are already set because static
            // initializers run before any instance constructor.
            this.selectionTypeOption.ItemsText = $"{FixedChannelTypeText} | {DynamicChannelTypeText} | {ColumnChannelTypeText}";
            this.selectionTypeOption.SelectionChanged += this.OnSelectionTypeOptionChanged;
            WpfUtil.AddToGrid(this.selectionTypeOption, grid, 3, 0);
            this.parameterComboBox = new ParameterComboBox {
                    Height = 24};
            this.parameterComboBox.SelectionChanged += this.OnParameterSelectionChanged;
            WpfUtil.AddToGrid(this.parameterComboBox, grid, 1, 0);
            this.columnComboBox = new MissableItemComboBox {
                    Height = 24};
            this.columnComboBox.SelectionChanged += this.OnColumnSelectionChanged;
            WpfUtil.AddToGrid(this.columnComboBox, grid, 1, 0);
            base.Content = grid;
            this.channelTextBox = ControlFactory.CreateActionTextBox(null, default(global::System.Nullable<double>), 24, default(global::System.Nullable<System.Windows.Thickness>), HorizontalAlignment.Stretch, VerticalAlignment.Center, null, true);
            WpfUtil.AddToGrid(this.channelTextBox, grid, 1, 0);
            // The picker title starts as an empty string rather than null.
            this.SetPickerTitle("");
            string buttonText = Localizer.Localize("CardSlackMessageChannel.SelectButton");
            global::System.Nullable<double> buttonWidth = Localizer.LocalizeDouble("SlackChannelCard.SelectButton.Width", 50);
            global::System.Nullable<double> buttonHeight = 24;
            global::System.Nullable<System.Windows.Thickness> buttonMargin = new System.Windows.Thickness(5, 0, 0, 0);
            System.Windows.RoutedEventHandler clickHandler = this.OnSelectButtonClick;
            this.selectButton = ControlFactory.CreateTextButton(buttonText, buttonWidth, buttonHeight, buttonMargin, default(global::System.Nullable<System.Windows.Thickness>), HorizontalAlignment.Left, VerticalAlignment.Center, clickHandler);
            WpfUtil.AddToGrid(this.selectButton, grid, 2, 0);
        }
        
        private static readonly string FixedChannelTypeText = Localizer.Localize("CardSlackMessageChannel.FixedChannelType");
        
        private static readonly string DynamicChannelTypeText = Localizer.Localize("CardSlackMessageChannel.DynamicChannelType");
        
        private static readonly string ColumnChannelTypeText = Localizer.Localize("CardSlackMessageChannel.ColumnChannelType");
        
        /// <summary>Gets or sets the delegate that loads the available Slack channels for the picker dialog.
        /// </summary>
        public global::System.Func<Task<global::System.Collections.Generic.List<SlackChannel>>> GetChannelLoader() {
            return this.channelLoader;
        }
        
        public void SetChannelLoader(global::System.Func<Task<global::System.Collections.Generic.List<SlackChannel>>> loader) {
            this.channelLoader = loader;
        }
        
        /// <summary>Gets or sets the title passed to the channel picker dialog.
        /// </summary>
        public string GetPickerTitle() {
            return this.pickerTitle;
        }
        
        public void SetPickerTitle(string title) {
            this.pickerTitle = title;
        }
        
        /// <summary>
        /// The picker opens preselected on the channel whose name and id both equal the current
        /// selection. A null or empty channel list skips the picker, and so does a cancelled
        /// picker. On confirmation the text box and the selection are updated and
        /// ChannelSelectionChanged is raised.
        /// </summary>
        private async void OnSelectButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.GetChannelLoader() != null)) {
                global::System.Collections.Generic.List<SlackChannel> channels = await this.GetChannelLoader()();
                if ((CollectionUtil.IsListNullOrEmpty(channels) == false)) {
                    object selected = channels.FirstOrDefault((SlackChannel channel) => (channel.Name == this.selection.ChannelName) && (channel.Id == this.selection.ChannelId));
                    if (ItemPickerDialog.ShowPicker(channels, ref selected, ResourceStrings.ResolveString(548613903), this.GetPickerTitle(), Window.GetWindow(this))) {
                        SlackChannel channel = ((SlackChannel)(selected));
                        this.channelTextBox.Text = channel.Name;
                        this.selection.ChannelName = channel.Name;
                        this.selection.ChannelId = channel.Id;
                        this.OnChannelSelectionChanged(global::System.EventArgs.Empty);
                    }
                }
            }
        }
        
        /// <summary>
        /// Does nothing when selection is null or its Type is none of the three handled values.
        /// </summary>
        public void FocusActiveControl() {
            if ((this.selection == null)) {
                return;
            }
            if ((this.selection.Type == SlackBotChannelSelectionType.PickFromList)) {
                this.channelTextBox.Focus();
            }
            else {
                if ((this.selection.Type == SlackBotChannelSelectionType.ChannelNameAsParameter)) {
                    this.parameterComboBox.Focus();
                }
                else {
                    if ((this.selection.Type == SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue)) {
                        this.columnComboBox.Focus();
                    }
                }
            }
        }
        
        /// <summary>
        /// ApplySelection must run first because SetDataset reads selection.Type.
        /// </summary>
        public void Initialize(SlackBotChannelSelection channelSelection, MetaDataset dataset) {
            this.ApplySelection(channelSelection);
            this.SetDataset(dataset);
        }
        
        /// <summary>
        /// Rebuilds the column list and reloads the column combo box with the current ColumnName.
        /// Requires a non-null selection.
        /// </summary>
        public void SetDataset(MetaDataset dataset) {
            this.knownColumnNames = MetaDataset.GetKnownColumnNames(dataset, ((this.selection.Type == SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue) 
                            ? (this.selection.ColumnName) : null));
            this.LoadColumns();
        }
        
        /// <summary>
        /// Changes only the selection object. The text box keeps its old text and no event is
        /// raised.
        /// </summary>
        public void SetChannel(string channelId, string channelName) {
            this.selection.ChannelId = channelId;
            this.selection.ChannelName = channelName;
        }
        
        /// <summary>
        /// Passes straight through to the parameter combo box; this control stores nothing itself.
        /// </summary>
        public string GetNewParameterName() {
            return this.parameterComboBox.NewParameterName;
        }
        
        public void SetNewParameterName(string name) {
            this.parameterComboBox.NewParameterName = name;
        }
        
        public SlackBotChannelSelection GetSelection() {
            return this.selection;
        }
        
        /// <summary>
        /// Only stores the object. The controls are not refreshed, unlike Initialize.
        /// </summary>
        public void SetSelection(SlackBotChannelSelection channelSelection) {
            this.selection = channelSelection;
        }
        
        /// <summary>
        /// A non-null selection first syncs the mode chooser and the input visibility, then loads
        /// its value into the active input. A null selection resets the chooser to index 0, clears
        /// the inputs and hides all three. If that reset raises SelectionChanged,
        /// OnSelectionTypeOptionChanged returns at once because selection is null.
        /// </summary>
        private void ApplySelection(SlackBotChannelSelection channelSelection) {
            this.selection = channelSelection;
            if ((this.selection != null)) {
                this.UpdateSelectionTypeOption();
                this.UpdateControls();
                if ((this.selection.Type == SlackBotChannelSelectionType.PickFromList)) {
                    this.channelTextBox.Text = this.selection.ChannelName;
                }
                else {
                    if ((this.selection.Type == SlackBotChannelSelectionType.ChannelNameAsParameter)) {
                        this.parameterComboBox.SelectedValue = this.selection.ParameterName;
                    }
                    else {
                        if ((this.selection.Type == SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue)) {
                            this.columnComboBox.SelectedValue = this.selection.ColumnName;
                        }
                    }
                }
            }
            else {
                this.selectionTypeOption.SelectedOptionIndex = 0;
                this.channelTextBox.Text = global::System.String.Empty;
                this.parameterComboBox.Clear(false);
                this.columnComboBox.ClearSelection();
                WpfUtil.SetVisibility(false, new UIElement[] {
                            this.parameterComboBox,
                            this.columnComboBox,
                            this.channelTextBox});
            }
        }
        
        /// <summary>
        /// Lock-free add. The handler is combined with a snapshot, and CompareExchange stores the
        /// result only if the field still holds that snapshot; otherwise the loop retries with the
        /// newer value.
        /// </summary>
        public void AddChannelSelectionChanged(global::System.EventHandler handler) {
            global::System.EventHandler current = this.channelSelectionChanged;
            global::System.EventHandler previous;
            do  {
                previous = current;
                global::System.EventHandler combined = ((global::System.EventHandler)(global::System.Delegate.Combine(previous, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.channelSelectionChanged, combined, previous);
            }
            while ((current != previous));
        }
        
        /// <summary>
        /// Same loop as the add. Delegate.Remove returns the list unchanged when the handler is
        /// absent, and returns null when it removes the last one.
        /// </summary>
        public void RemoveChannelSelectionChanged(global::System.EventHandler handler) {
            global::System.EventHandler current = this.channelSelectionChanged;
            global::System.EventHandler previous;
            do  {
                previous = current;
                global::System.EventHandler remaining = ((global::System.EventHandler)(global::System.Delegate.Remove(previous, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.channelSelectionChanged, remaining, previous);
            }
            while ((current != previous));
        }
        
        public void AddSelectionTypeChanged(global::System.EventHandler handler) {
            global::System.EventHandler current = this.selectionTypeChanged;
            global::System.EventHandler previous;
            do  {
                previous = current;
                global::System.EventHandler combined = ((global::System.EventHandler)(global::System.Delegate.Combine(previous, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.selectionTypeChanged, combined, previous);
            }
            while ((current != previous));
        }
        
        public void RemoveSelectionTypeChanged(global::System.EventHandler handler) {
            global::System.EventHandler current = this.selectionTypeChanged;
            global::System.EventHandler previous;
            do  {
                previous = current;
                global::System.EventHandler remaining = ((global::System.EventHandler)(global::System.Delegate.Remove(previous, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.selectionTypeChanged, remaining, previous);
            }
            while ((current != previous));
        }
        
        /// <summary>
        /// The delegate is copied to a local first, so a concurrent removal between the null check
        /// and the call cannot leave it null.
        /// </summary>
        protected void OnChannelSelectionChanged(global::System.EventArgs e) {
            global::System.EventHandler handler = this.channelSelectionChanged;
            if ((handler != null)) {
                handler(this, e);
            }
        }
        
        protected void OnSelectionTypeChanged(global::System.EventArgs e) {
            global::System.EventHandler handler = this.selectionTypeChanged;
            if ((handler != null)) {
                handler(this, e);
            }
        }
        
        /// <summary>
        /// A channel matches only when both name and id are equal. Requires a non-null selection.
        /// </summary>
        private bool IsCurrentChannel(SlackChannel channel) {
            return ((channel.Name == this.selection.ChannelName) 
                        && (channel.Id == this.selection.ChannelId));
        }
        
        /// <summary>
        /// Maps the chosen text back to the enum by comparing it with the localized strings. If the
        /// text matches none of them, Type stays as it was, but the controls are still refreshed
        /// and SelectionTypeChanged is still raised.
        /// </summary>
        private void OnSelectionTypeOptionChanged(object sender, System.EventArgs e) {
            if (((this.selection == null) 
                        || (this.selectionTypeOption == null))) {
                return;
            }
            if ((this.selectionTypeOption.SelectedOptionText == FixedChannelTypeText)) {
                this.selection.Type = SlackBotChannelSelectionType.PickFromList;
            }
            else {
                if ((this.selectionTypeOption.SelectedOptionText == DynamicChannelTypeText)) {
                    this.selection.Type = SlackBotChannelSelectionType.ChannelNameAsParameter;
                }
                else {
                    if ((this.selectionTypeOption.SelectedOptionText == ColumnChannelTypeText)) {
                        this.selection.Type = SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue;
                    }
                }
            }
            this.UpdateControls();
            this.OnSelectionTypeChanged(global::System.EventArgs.Empty);
        }
        
        /// <summary>
        /// Writes the chosen value into the selection, then raises ChannelSelectionChanged with the
        /// combo box's own event args.
        /// </summary>
        private void OnParameterSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.selection.ParameterName = this.parameterComboBox.SelectedValue;
            this.OnChannelSelectionChanged(e);
        }
        
        private void OnColumnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.selection.ColumnName = this.columnComboBox.SelectedValue;
            this.OnChannelSelectionChanged(e);
        }
        
        /// <summary>
        /// The handler is detached while the text is set, so this programmatic change does not
        /// switch the type or raise SelectionTypeChanged. Choose receives the enum's integer value
        /// and the three texts in ItemsText order.
        /// </summary>
        private void UpdateSelectionTypeOption() {
            if (((this.selection != null) 
                        && (this.selectionTypeOption != null))) {
                this.selectionTypeOption.SelectionChanged -= this.OnSelectionTypeOptionChanged;
                this.selectionTypeOption.SelectedOptionText = HelperUtil.Choose(((int)(this.selection.Type)), new string[] {
                            FixedChannelTypeText,
                            DynamicChannelTypeText,
                            ColumnChannelTypeText});
                this.selectionTypeOption.SelectionChanged += this.OnSelectionTypeOptionChanged;
            }
        }
        
        /// <summary>
        /// Besides visibility, the parameter mode reinitializes the parameter combo box and the
        /// column mode reloads the columns. The fixed mode reloads nothing.
        /// </summary>
        private void UpdateControls() {
            if ((this.selection == null)) {
                return;
            }
            WpfUtil.SetVisibility((this.selection.Type == SlackBotChannelSelectionType.PickFromList), new UIElement[] {
                        this.channelTextBox,
                        this.selectButton});
            WpfUtil.SetVisibility((this.selection.Type == SlackBotChannelSelectionType.ChannelNameAsParameter), new UIElement[] {
                        this.parameterComboBox});
            WpfUtil.SetVisibility((this.selection.Type == SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue), new UIElement[] {
                        this.columnComboBox});
            this.channelLabel.Text = Localizer.Localize("CardSlackMessageChannel.Channel");
            if ((this.selection.Type == SlackBotChannelSelectionType.ChannelNameAsParameter)) {
                this.InitializeParameterComboBox();
            }
            else {
                if ((this.selection.Type == SlackBotChannelSelectionType.ChannelNameAsFirstColumnValue)) {
                    this.LoadColumns();
                }
            }
        }
        
        /// <summary>
        /// Detaching the handler keeps reinitialization from writing ParameterName back or raising
        /// ChannelSelectionChanged.
        /// </summary>
        private void InitializeParameterComboBox() {
            this.parameterComboBox.SelectionChanged -= this.OnParameterSelectionChanged;
            this.parameterComboBox.Initialize(this.selection.ParameterName);
            this.parameterComboBox.SelectionChanged += this.OnParameterSelectionChanged;
        }
        
        /// <summary>
        /// Same detach pattern as the parameter combo box, so loading the items does not overwrite
        /// ColumnName or raise an event.
        /// </summary>
        private void LoadColumns() {
            this.columnComboBox.SelectionChanged -= this.OnColumnSelectionChanged;
            this.columnComboBox.LoadItemsFromStrings(this.knownColumnNames, this.selection.ColumnName, false);
            this.columnComboBox.SelectionChanged += this.OnColumnSelectionChanged;
        }
    }
}
