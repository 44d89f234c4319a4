/*
 * Edits one verification condition model, fetched from the base through GetModel, as a row: a
 * checkbox that turns the condition on, a text before and after a combo box that picks its value,
 * and a help button. RefreshFromModel copies the model into the controls, CollectChanges logs each
 * difference into an ActivityLogEntry, and ApplyChanges writes the differences back. Conditions
 * flagged IsUsedAlways hide the checkbox and are treated as on. The stored value is the combo
 * box's selected index, so an option's position in the list is what gets saved.
 */
namespace Views {
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts.Actions.Verify;
    using Morph.CSContracts.Util;
    using Morph.Wpf.Common.Utils;
    
    
    /// <summary>
    /// TValue is converted to and from the combo box's int index, so it must box to and from an
    /// int-compatible value.
    /// </summary>
    internal class VerificationConditionPanel<TValue> : FilterItemBase {
        
        private readonly System.Windows.Controls.CheckBox checkBox;
        
        private readonly System.Windows.Controls.Border border;
        
        private readonly System.Windows.Controls.Grid grid;
        
        private readonly System.Windows.Controls.WrapPanel panel;
        
        private readonly GroupedComboBox comboBox;
        
        private readonly Morph.Controls.ImageButton helpButton;
        
        private readonly ClickableTextBlock displayTextBlock;
        
        private readonly ClickableTextBlock displayText2Block;
        
        /// <summary>
        /// Builds a bordered row with a one-unit bottom rule around a three-column grid: checkbox,
        /// a wrap panel that flows the first text, combo box and second text in that order, and the
        /// help button.
        /// </summary>
        public VerificationConditionPanel() {
            this.border = ControlFactory.CreateBorder(null, "DarkGray", "WhiteSmoke", new System.Windows.Thickness(0, 0, 0, 1), null, null, null);
            this.Content = this.border;
            this.grid = new System.Windows.Controls.Grid();
            WpfUtil.AddGridColumns(this.grid, System.Windows.GridLength.Auto, new System.Windows.GridLength(1, System.Windows.GridUnitType.Star), System.Windows.GridLength.Auto);
            this.border.Child = this.grid;
            // OnCheckBoxChanged is passed for both handler arguments, so checking and unchecking
            // each re-evaluate which controls are enabled.
            this.checkBox = ControlFactory.CreateCheckBox(string.Empty, false, new System.Windows.Thickness(0, 5, 0, 5), null, HorizontalAlignment.Left, VerticalAlignment.Center, new RoutedEventHandler(this.OnCheckBoxChanged), new RoutedEventHandler(this.OnCheckBoxChanged));
            WpfUtil.AddToGrid(this.checkBox, this.grid, 0, 0, 1, 1);
            this.panel = new System.Windows.Controls.WrapPanel();
            WpfUtil.AddToGrid(this.panel, this.grid, 1, 0, 1, 1);
            this.displayTextBlock = new ClickableTextBlock() {
                    Margin = new System.Windows.Thickness(5, 5, 0, 5), 
                    HorizontalAlignment = HorizontalAlignment.Left, 
                    Height = 24d};
            // Clicking the leading text toggles the checkbox like a label, except for always-used
            // conditions, whose hidden checkbox must stay checked.
            this.displayTextBlock.MouseLeftButtonUp += (sender, e) => {
                if ((this.GetCondition().IsUsedAlways != true)) {
                    this.checkBox.IsChecked = !this.checkBox.IsChecked;
                }
            };
            this.panel.Children.Add(this.displayTextBlock);
            this.comboBox = ControlFactory.CreateComboBox(null, 150, new System.Windows.Thickness(5, 5, 0, 5), HorizontalAlignment.Left, VerticalAlignment.Center, null);
            this.panel.Children.Add(this.comboBox);
            this.displayText2Block = new ClickableTextBlock() {
                    Margin = new System.Windows.Thickness(5), 
                    HorizontalAlignment = HorizontalAlignment.Left, 
                    Height = 24d};
            this.panel.Children.Add(this.displayText2Block);
            this.helpButton = ControlFactory.CreateImageButton(ImageLoader.LoadImage("/AutoResource/Images/VSmall_Help_16x_modLime-.png"), "Select a column to compare the condition against.", new System.Nullable<double>(24), new System.Nullable<double>(24), 16, 16, new System.Windows.Thickness(0, 5, 0, 5), new System.Windows.Thickness(0), null, true, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, new RoutedEventHandler(this.OnHelpButtonClick));
            WpfUtil.AddToGrid(this.helpButton, this.grid, 2, 0, 1, 1);
        }
        
        public Morph.CSContracts.Actions.Verify.VerificationConditionEnum<TValue> GetCondition() {
            return ((Morph.CSContracts.Actions.Verify.VerificationConditionEnum<TValue>)(this.GetModel()));
        }
        
        /// <summary>
        /// ItemsSource is assigned before Value so the index set refers to the options just loaded;
        /// SetConditionEnabled runs before UpdateEnabledState so enabling follows the new check
        /// state.
        /// </summary>
        protected override void RefreshFromModel() {
            base.RefreshFromModel();
            WpfUtil.SetVisibility((this.GetCondition().IsUsedAlways != true), this.checkBox);
            WpfUtil.EnableControls((this.GetCondition().IsUsedAlways != true), this.checkBox);
            this.displayTextBlock.Text = this.GetCondition().DisplayText;
            // With no custom options, TValue's enum descriptions fill the list; an enum of three
            // members gives indices 0 to 2.
            this.comboBox.ItemsSource = (CollectionUtil.IsListNullOrEmpty(this.GetCondition().CustomOptions) 
                            ? (System.Collections.IEnumerable)EnumUtil.GetEnumDescriptions<TValue>().ToArray() : this.GetCondition().CustomOptions);
            this.displayText2Block.Text = this.GetCondition().DisplayText2;
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.displayText2Block.Text), this.displayText2Block);
            // Always-used conditions are shown checked whatever their IsUsed holds.
            this.SetConditionEnabled(((this.GetCondition().IsUsedAlways == true) 
                        || (this.GetCondition().IsUsed == true)));
            this.Value = this.GetCondition().Value;
            this.UpdateEnabledState();
        }
        
        /// <summary>
        /// IsUsed is logged only for optional conditions; value and base changes are logged only
        /// while the condition is on, so edits to a switched-off condition leave no entry.
        /// </summary>
        public override void CollectChanges(ActivityLogEntry changes) {
            if (((this.GetCondition().IsUsedAlways != true) 
                        && (this.IsConditionEnabled() != this.GetCondition().IsUsed))) {
                changes.AddChange(this.GetCondition(), "IsUsed", this.GetCondition().IsUsed, this.IsConditionEnabled());
            }
            if (this.IsConditionEnabled()) {
                if (this.Value.Equals(this.GetCondition().Value) != true) {
                    changes.AddChange(this.GetCondition(), "Value", this.GetCondition().Value, this.Value);
                }
                base.CollectChanges(changes);
            }
        }
        
        /// <summary>
        /// Mirrors CollectChanges: an optional condition first takes IsUsed from the checkbox, then
        /// the value is written only if the condition ends up in use.
        /// </summary>
        public override void ApplyChanges() {
            if ((this.GetCondition().IsUsedAlways != true)) {
                this.GetCondition().IsUsed = this.IsConditionEnabled();
            }
            // Reads the model's IsUsed after it was just updated; an always-used condition
            // applies its value whatever its stored IsUsed holds.
            if (((this.GetCondition().IsUsedAlways == true) 
                        || this.GetCondition().IsUsed)) {
                this.GetCondition().Value = this.Value;
                base.ApplyChanges();
            }
        }
        
        /// <summary>
        /// The help button and combo box are usable only while the condition is on; always-used
        /// conditions keep them enabled.
        /// </summary>
        private void UpdateEnabledState() {
            WpfUtil.EnableControls(((this.GetCondition().IsUsedAlways == true) 
                            || (this.IsConditionEnabled() == true)), this.helpButton, this.comboBox);
        }
        
        private void OnCheckBoxChanged(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateEnabledState();
        }
        
        private void OnHelpButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            this.ShowHelp();
        }
        
        /// <summary>
        /// Reports off when no checkbox exists.
        /// </summary>
        public bool IsConditionEnabled() {
            System.Windows.Controls.CheckBox box = this.checkBox;
            if ((box is null)) {
                return false;
            }
            return box.IsChecked.Value;
        }
        
        public void SetConditionEnabled(bool enabled) {
            if ((this.checkBox is null != true)) {
                this.checkBox.IsChecked = enabled;
            }
        }
        
        /// <summary>
        /// The getter returns the selected index as TValue, so index 2 reads back as the TValue
        /// whose numeric value is 2; the setter does the reverse, so a value of 1 selects the
        /// second option.
        /// </summary>
        public TValue Value {
            get {
                return ((TValue)(object)(this.comboBox.SelectedIndex));
            }
            set {
                this.comboBox.SelectedIndex = System.Convert.ToInt32(value);
            }
        }
        
        /// <summary>
        /// Row visibility is kept on the border, so the whole row, rule included, is shown or
        /// hidden together.
        /// </summary>
        public bool IsRowVisible {
            get {
                return FilterItemBase.GetRowVisible(this.border);
            }
            set {
                FilterItemBase.SetRowVisible(this.border, value);
            }
        }
    }
}
