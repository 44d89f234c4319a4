/*
 * Edits one numeric-comparison verification condition, which it handles both as
 * VerificationConditionCompareNumbers and as VerificationCondition. LoadFromCondition copies the
 * condition into the controls, ReportChanges logs differences into an ActivityLogEntry, and
 * ApplyChanges writes the control values back. The IsUsed checkbox gates everything: relation,
 * value and base changes are reported and applied only while it is checked. The comparison box
 * holds two entries, and its index encodes AllowEqual (0 strict, 1 or-equal). ReportChanges must
 * run before ApplyChanges, since it compares against stored values that ApplyChanges overwrites.
 */
using System.Windows;
using System.Windows.Input;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions.Verify;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for VerificationCondition.xaml
    /// </summary>
    internal sealed partial class VerificationConditionEditor : FilterItemBase
    {
        public VerificationConditionEditor()
        {
            InitializeComponent();
        }

        public VerificationConditionCompareNumbers GetCondition()
        {
            // The cast throws InvalidCastException if the verification is of another type.
            return (VerificationConditionCompareNumbers)GetVerification();
        }

        /// <inheritdoc />
        protected override void LoadFromCondition()
        {
            // Base state is loaded first, then this editor's own controls.
            base.LoadFromCondition();

            DisplayBox.Text = ((VerificationCondition)GetCondition()).DisplayText;
            // Whether the number box accepts fractions follows AllowDecimal. Its DecimalValue is
            // null when fractions are allowed and 1 otherwise.
            NumberBox.IsAllowFraction = GetCondition().AllowDecimal;
            NumberBox.DecimalValue = GetCondition().AllowDecimal ? (decimal?)null : decimal.One;
            SetIsUsed(((VerificationCondition)GetCondition()).IsUsed); //No change handling
            // The two entries are filled before SetAllowEqual, so index 0 or 1 refers to an
            // existing entry. The texts say less or greater depending on Comparison.
            ComparisonBox.ItemsSource = GetCondition().Comparison == VerificationComparison.Less
                ? new[] { Morph.Language.VerificationConditionCompareNumbers_CheckIfLess, Morph.Language.VerificationConditionCompareNumbers_CheckLessOrEqual }
                : new[] { Morph.Language.VerificationConditionCompareNumbers_CheckIfGreater, Morph.Language.VerificationConditionCompareNumbers_CheckGreaterOrEqual };
            SetAllowEqual(GetCondition().AllowEqual); //No change handling
            // A clone is loaded so edits in the box do not touch the stored value before
            // ApplyChanges, which keeps the Equals check in ReportChanges meaningful.
            Value = GetCondition().Value.Clone();

            // Enables or disables the inputs to match the loaded IsUsed state.
            RefreshAllowed();
        }

        /// <inheritdoc />
        public override void ReportChanges(ActivityLogEntry batch)
        {
            // Handling of changes of VerificationCondition must be done here
            if (GetIsUsed() != ((VerificationCondition)GetCondition()).IsUsed)
            {
                // Logged under "AllowVerifications" with the old and new state; this is reported
                // even when the box is being unchecked.
                batch.RecordChange(GetCondition(), "AllowVerifications", ((VerificationCondition)GetCondition()).IsUsed, GetIsUsed());
            }

            // While unused, relation, value and base changes are neither logged nor compared.
            if (GetIsUsed())
            {
                if (GetAllowEqual() != GetCondition().AllowEqual)
                {
                    batch.RecordChange(GetCondition(), Morph.Language.VerificationCondition_Relation, GetCondition().AllowEqual, GetAllowEqual());
                }
                // For example, a stored 5 and a box value of 7 log the change from 5 to 7.
                if (!Value.Equals(GetCondition().Value))
                {
                    batch.RecordChange(GetCondition(), Morph.Language.VerificationConditionCompareNumbers_Value, GetCondition().Value, Value);
                }
                base.ReportChanges(batch);
            }

        }

        /// <inheritdoc />
        public override void ApplyChanges()
        {
            ((VerificationCondition)GetCondition()).IsUsed = GetIsUsed();
            // When unused, only IsUsed is written; relation, value and base settings keep their
            // previous values.
            if (GetIsUsed())
            {
                GetCondition().AllowEqual = GetAllowEqual();
                GetCondition().Value = Value;
                base.ApplyChanges();
            }
        }

        /// <summary>
        /// Status des Controls freigeben, wenn die Verifizierung Feature unterstützt
        /// </summary>
        private void RefreshAllowed()
        {
            // The action button, comparison box and number box are enabled only while the checkbox
            // is checked.
            WpfUtil.EnableControls(GetIsUsed(), ActionButton, ComparisonBox, NumberBox);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads the checkbox so the inputs follow its current state.
            RefreshAllowed();
        }

        private void AllowLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the checkbox from its label; a null IsChecked stays null, because negating a
            // null bool? yields null.
            IsUsedBox.IsChecked = !IsUsedBox.IsChecked;
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveItem();
        }

        /// <summary>
        /// Gets the Allow Checkbox
        /// </summary>
        public bool GetIsUsed()
        {
            // Value throws InvalidOperationException if IsChecked is null.
            return IsUsedBox.IsChecked.Value;
        }

        /// <summary>
        /// Sets the Allow Checkbox
        /// </summary>
        /// <param name="allowed"></param>
        public void SetIsUsed(bool allowed)
        {
            IsUsedBox.IsChecked = allowed;
        }

        /// <summary>
        /// Is the compare value allowed to be equal to the Value
        /// </summary>
        public bool GetAllowEqual()
        {
            // Only index 1 means equality is allowed; index 0 or no selection (-1) both mean
            // strict.
            return ComparisonBox.SelectedIndex == 1;
        }

        /// <summary>
        /// Sets whether the compare value is allowed to be equal to the Value
        /// </summary>
        public void SetAllowEqual(bool allowEqual)
        {
            ComparisonBox.SelectedIndex = allowEqual ? 1 : 0;
        }

        /// <summary>
        /// TypifiedNumber value representing the the value allowed in this condition
        /// </summary>
        public TypifiedNumber Value
        {
            get => NumberBox.TypifiedNumber;
            // The number box receives the value together with the action's first input, or null
            // when Action is null.
            set => NumberBox.SetNumberAndDataset(value, Action?.FirstInput);
        }

        public bool IsFrameVisible
        {
            // Frame visibility is delegated to the static FilterItemBase helpers, applied to
            // EditorFrame.
            get => FilterItemBase.GetFrameVisible(EditorFrame);
            set => FilterItemBase.SetFrameVisible(EditorFrame, value);
        }
    }
}
