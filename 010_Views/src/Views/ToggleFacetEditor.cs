/*
 * Edits a single condition as a checkbox-style toggle with a caption and an action button.
 * LoadState shows the condition's DisplayText and IsUsed flag. SaveState and LogChanges always
 * handle IsUsed, but hand off to the base class only while the toggle is checked. The action
 * button is enabled only while the toggle is checked, and clicking the caption flips the toggle in
 * the same way a direct click does.
 */
using System.Windows;
using System.Windows.Input;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for ToggleFacetEditor.xaml
    /// </summary>
    internal sealed partial class ToggleFacetEditor : ActionEditorBase2
    {
        public ToggleFacetEditor()
        {
            InitializeComponent();
        }

        //METHODS

        protected override void LoadState()
        {
            base.LoadState();

            //Display texts
            this.Caption.Text = this.GetCondition().DisplayText;
            this.SetChecked(this.GetCondition().IsUsed);

            //Visuals
            this.SetVisualsByPotentialPlus();
        }

        public override void LogChanges(NamedItemCollection savedProperties)
        {
            // The IsUsed change is logged whether the toggle is on or off, but the base properties
            // are logged only for a condition that stays in use.
            if (this.GetChecked() != this.GetCondition().IsUsed) { savedProperties.AddItem(this.GetCondition(), "IsUsed", this.GetCondition().IsUsed, this.GetChecked()); }
            if (this.GetChecked())
            {
                base.LogChanges(savedProperties);
            }
        }

        public override void SaveState()
        {
            this.GetCondition().IsUsed = this.GetChecked();
            if (this.GetChecked())
            {
                base.SaveState(); //Should go after the IsUsed property is modified
            }
        }

        #region Events

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            // EditVerdict is reachable only while the button is enabled, which means only while
            // the toggle is checked.
            this.EditVerdict();
        }

        private void Toggle_Click(object sender, RoutedEventArgs e)
        {
            //Visuals
            this.SetVisualsByPotentialPlus();
        }

        private void Caption_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Click on toggle button by activating body text block
            this.Toggle.IsChecked = !this.Toggle.IsChecked;
            // Setting IsChecked in code does not raise the toggle's Click event, so the button
            // state has to be updated here. A null IsChecked stays null when negated.
            this.SetVisualsByPotentialPlus();
        }

        #endregion
        //HELPERS

        private void SetVisualsByPotentialPlus()
        {
            WpfUtil.EnableControls(this.GetChecked(), this.ActionButton);
        }

        public bool GetChecked()
        {
            // Reading Value throws InvalidOperationException if the toggle is ever in its null,
            // indeterminate state.
            return this.Toggle.IsChecked.Value;
        }

        public void SetChecked(bool isUsed)
        {
            this.Toggle.IsChecked = isUsed;
        }
        
        public bool GetBorderEnabled()
        {
            // The border state is kept on FrameBorder through ActionEditorBase2's static helpers,
            // not in a field of this editor.
            return ActionEditorBase2.HasBottomBorder(this.FrameBorder);
        }

        public void SetBorderEnabled(bool isBorderEnabled)
        {
            ActionEditorBase2.SetBottomBorder(this.FrameBorder, isBorderEnabled);
        }
    }
}
