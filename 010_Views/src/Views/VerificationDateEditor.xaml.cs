/*
 * Edits one date verification condition: a toggle marks it used, a date picker holds the compared
 * date, and a button edits the verdict. LoadState fills the controls from the condition,
 * LogChanges records differences, and SaveState writes them back. The used flag is always handled,
 * but the date and the base class's state only while the condition is used.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions.Verify;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Input;

namespace Views
{
    internal sealed partial class VerificationDateEditor : ActionEditorBase2
    {
        public VerificationDateEditor() : base()
        {
            this.InitializeComponent();
        }

        public new VerificationConditionDate GetCondition()
        {
            return (VerificationConditionDate)base.GetCondition();
        }

        protected override void LoadState()
        {
            base.LoadState();
            textBlockVerificationField.Text = GetCondition().DisplayText;
            SetConditionUsed(GetCondition().IsUsed);
            SetDate(GetCondition().Date.Clone());
            // Runs after SetConditionUsed so the verdict button and date picker start enabled only
            // when the loaded condition is used.
            EnableDisableControlsBasedOnIsUsed();
        }

        public override void LogChanges(NamedItemCollection handler)
        {
            if (IsConditionUsed() != GetCondition().IsUsed)
            {
                handler.AddItem(GetCondition(), "IsUsed", GetCondition().IsUsed, IsConditionUsed());
            }
            // An unused condition logs no date or base changes, matching SaveState, which then
            // leaves the condition's stored date untouched.
            if(IsConditionUsed())
            {
                if (!GetDate().Equals(GetCondition().Date))
                {
                    handler.AddItem(GetCondition(), "Date", GetCondition().Date, GetDate());
                }

                base.LogChanges(handler);
            }
        }

        /// <summary>
        /// Dialog updates of it's Condition
        /// </summary>
        public override void SaveState()
        {
            GetCondition().IsUsed = IsConditionUsed();
            if (IsConditionUsed())
            {
                GetCondition().Date = GetDate();
                base.SaveState();
            }
        }

        private void EnableDisableControlsBasedOnIsUsed()
        {
            WpfUtil.EnableControls(IsConditionUsed(), buttonVerdict, dateTimePickerControlCriteriaValue);
        }
        
        private void EnabledToggle_Changed(object sender, RoutedEventArgs e)
        {
            EnableDisableControlsBasedOnIsUsed();
        }

        private void textBlockVerificationField_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the field label flips the same toggle the user could click directly.
            EnabledToggle.IsChecked = !EnabledToggle.IsChecked;
        }

        private void buttonVerdict_Click(object sender, RoutedEventArgs e)
        {
            EditVerdict();
        }

        public bool IsConditionUsed()
        {
            // The cast assumes the toggle is never left in the indeterminate null state.
            return (bool)EnabledToggle.IsChecked;
        }
        public void SetConditionUsed(bool value)
        {
            EnabledToggle.IsChecked = value;
        }

        public TypifiedDate GetDate()
        {
            return dateTimePickerControlCriteriaValue.TypifiedDate;
        }
        public void SetDate(TypifiedDate value)
        {
            // With no action, null is passed in place of the action's first input.
            dateTimePickerControlCriteriaValue.SetDateAndColumns(value, Action?.FirstInput);
        }

        public bool IsHighlighted()
        {
            // Highlighting is shown as a bottom border on ContentBorder.
            return HasBottomBorder(ContentBorder);
        }

        public void SetHighlighted(bool value)
        {
            SetBottomBorder(ContentBorder, value);
        }
    }
}
