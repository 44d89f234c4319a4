/*
 * Edits one number-comparison condition of a verification action. It has a checkbox for whether
 * the condition is used, a comparator list of Equal plus either LesserThan or GreaterThan, and a
 * number editor. LoadState fills the controls from the condition. LogChanges and SaveState always
 * handle IsUsed, but handle AllowEqual, Value and the base state only while the box is checked.
 * The comparator, number and action button are enabled only while checked.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions.Verify;
using Morph.Wpf.Common.Utils;
using System.Windows.Controls;

namespace Views
{
    internal sealed partial class VerificationConditionCompareNumbersControl : ActionEditorBase2
    {
        public VerificationConditionCompareNumbersControl()
        {
            InitializeComponent();
        }

        public VerificationConditionCompareNumbers VerificationConditionCompareNumbers()
        {
            return (VerificationConditionCompareNumbers)GetCondition();
        }

        protected override void LoadState()
        {
            base.LoadState();

            Text.Text = VerificationConditionCompareNumbers().DisplayText;
            Number.AllowNegative = VerificationConditionCompareNumbers().AllowDecimal;
            // Without decimals the editor has a lower bound of 1. With decimals it has none.
            Number.LowerBound = VerificationConditionCompareNumbers().AllowDecimal ? null : 1;

            SetChecked(VerificationConditionCompareNumbers().IsUsed);
            // The list must be filled before SetAllowEqual sets SelectedIndex. The second entry
            // follows Comparison, e.g. Lesser with AllowEqual false selects index 1, LesserThan.
            Comparator.ItemsSource = VerificationConditionCompareNumbers().Comparison == VerificationComparison.Lesser ?
                new[] { Strings.Equal, Strings.LesserThan } :
                new[] { Strings.Equal, Strings.GreaterThan };
            SetAllowEqual(VerificationConditionCompareNumbers().AllowEqual);
            Value = VerificationConditionCompareNumbers().Value.Clone();

            // Called directly so enabling matches the loaded IsUsed whether or not a check event
            // fired.
            EnableControls();
        }

        public override void LogChanges(NamedItemCollection recorder)
        {
            if (IsChecked() != VerificationConditionCompareNumbers().IsUsed)
            {
                recorder.AddItem(VerificationConditionCompareNumbers(), nameof(Morph.CSContracts.Actions.Verify.VerificationCondition.IsUsed),
                    VerificationConditionCompareNumbers().IsUsed, IsChecked());
            }

            // An unchecked condition logs no other changes, even if the comparator or number was
            // edited.
            if (IsChecked())
            {
                if (IsAllowEqual() != VerificationConditionCompareNumbers().AllowEqual)
                {
                    recorder.AddItem(VerificationConditionCompareNumbers(), nameof(Morph.CSContracts.Actions.Verify.VerificationConditionCompareNumbers.AllowEqual), VerificationConditionCompareNumbers().AllowEqual,
                        IsAllowEqual());
                }
                if (!Value.Equals(VerificationConditionCompareNumbers().Value))
                {
                    recorder.AddItem(VerificationConditionCompareNumbers(), nameof(Morph.CSContracts.Actions.Verify.VerificationConditionCompareNumbers.Value),
                        VerificationConditionCompareNumbers().Value, Value);
                }
                base.LogChanges(recorder);
            }
        }

        public override void SaveState()
        {
            // IsUsed is always saved. Unchecking therefore leaves the previous AllowEqual and
            // Value on the condition.
            VerificationConditionCompareNumbers().IsUsed = IsChecked();
            if (IsChecked())
            {
                VerificationConditionCompareNumbers().AllowEqual = IsAllowEqual();
                VerificationConditionCompareNumbers().Value = Value;
                base.SaveState();
            }
        }

        private void EnableControls()
        {
            WpfUtil.EnableControls(IsChecked(), ActionButton, Comparator, Number);
        }

        private void CheckButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            EnableControls();
        }

        private void Panel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A mouse press anywhere on the panel toggles the checkbox.
            CheckButton.IsChecked = !CheckButton.IsChecked;
        }

        private void Delete_Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            EditVerdict();
        }

        public bool IsChecked()
        {
            return CheckButton.IsChecked.Value;
        }

        public void SetChecked(bool isChecked)
        {
            CheckButton.IsChecked = isChecked;
        }

        public bool IsAllowEqual()
        {
            // Index 0 is the Equal entry in ItemsSource, so allowing equality maps to it.
            return Comparator.SelectedIndex == 0;
        }

        public void SetAllowEqual(bool allowEqual)
        {
            // False selects index 1, the LesserThan or GreaterThan entry.
            Comparator.SelectedIndex = allowEqual ? 0 : 1;
        }

        public TypifiedNumber Value
        {
            get
            {
                return Number.TypifiedNumber;
            }
            set
            {
                // Binds with the action's first input, or with null when there is no action.
                Number.BindTo(value, Action?.FirstInput);
            }
        }

        public bool ShowBottomBorder
        {
            get
            {
                // Reads and sets only the bottom edge of OuterBorder.
                return HasBottomBorder(OuterBorder);
            }
            set
            {
                SetBottomBorder(OuterBorder, value);
            }
        }
    }
}
