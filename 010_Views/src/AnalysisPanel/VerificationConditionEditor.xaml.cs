/*
 * Edits one verification condition, which holds a used flag, a typed number value and a period.
 * PopulateEditor copies the condition into the controls, ValidateChanges records each field that
 * differs into a change list, and ApplyChanges writes the controls back. When the condition is
 * unused, only the used flag is compared or written, and the base steps are skipped. The check box
 * turns the value, period and action controls on or off.
 */
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions.Verify;
using Morph.CSContracts.Util;

namespace AnalysisPanel
{
	internal sealed partial class VerificationConditionEditor : ActionEditorBase
	{
		public VerificationConditionEditor()
		{
			InitializeComponent();
		}

		public VerificationConditionPeriod GetVerificationCondition()
		{
			return (VerificationConditionPeriod)GetEditedObject();
		}

		protected override void PopulateEditor()
		{
			base.PopulateEditor();
			DisplayTextBlock.Text = GetVerificationCondition().DisplayText;
			DisplayText2Block.Text = GetVerificationCondition().DisplayText2;
			SetConditionUsed(GetVerificationCondition().IsUsed);
			// The value is cloned, so the input works on a copy, not on the condition's own value.
			Value = GetVerificationCondition().Value.Clone();
			SetSelectedPeriod(GetVerificationCondition().Period);
			UpdateControlStates();
		}

		public override void ValidateChanges(PropertyChangeList changes)
		{
			// A change to the used flag is recorded whatever the new state is.
			if (IsConditionUsed() != GetVerificationCondition().IsUsed)
				changes.Add(GetVerificationCondition(), ResourceStrings.GetString(-472232391), GetVerificationCondition().IsUsed, IsConditionUsed());

			// An unused condition skips the value and period comparison and the base validation.
			if (!IsConditionUsed())
				return;

			if (!Value.Equals(GetVerificationCondition().Value))
				changes.Add(GetVerificationCondition(), ResourceStrings.GetString(-472214900), GetVerificationCondition().Value, Value);
			if (GetSelectedPeriod() != GetVerificationCondition().Period)
				changes.Add(GetVerificationCondition(), ResourceStrings.GetString(-472233783), GetVerificationCondition().Period, GetSelectedPeriod());
			base.ValidateChanges(changes);
		}

		public override void ApplyChanges()
		{
			GetVerificationCondition().IsUsed = IsConditionUsed();
			// When unused, only the flag is stored; the old value and period stay on the
			// condition.
			if (!IsConditionUsed())
				return;

			GetVerificationCondition().Value = Value;
			GetVerificationCondition().Period = GetSelectedPeriod();
			base.ApplyChanges();
		}

		private void UpdateControlStates()
		{
			WpfUtil.EnableControls(IsConditionUsed(), ActionButton, ValueInput, PeriodComboBox);
			// The second text line is hidden when it is empty.
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(DisplayText2Block.Text), DisplayText2Block);
		}

		private void IsUsedCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
		{
			UpdateControlStates();
		}

		private void DisplayTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Clicking the display text toggles the check box, as a label would.
			IsUsedCheckBox.IsChecked = !IsUsedCheckBox.IsChecked;
		}

		private void ActionButton_Click(object sender, RoutedEventArgs e)
		{
			PerformAction();
		}

		public bool IsConditionUsed()
		{
			// .Value throws if the check box ever holds null, so it must stay two-state.
			return IsUsedCheckBox.IsChecked.Value;
		}

		public void SetConditionUsed(bool used)
		{
			IsUsedCheckBox.IsChecked = used;
		}

		public TypifiedNumber Value
		{
			get { return ValueInput.TypifiedNumber; }
			// Passes the action's first input, or null when there is no action.
			set { ValueInput.SetTypifiedNumber(value, Action?.FirstInput); }
		}

		public VerificationPeriod GetSelectedPeriod()
		{
			return PeriodComboBox.SelectedEnumValue<VerificationPeriod>();
		}

		public void SetSelectedPeriod(VerificationPeriod period)
		{
			// Fills the combo box from the enum values with the given period selected.
			PeriodComboBox.Initialize<VerificationPeriod>(period, null);
		}

		public bool IsBorderHighlighted
		{
			get { return GetHighlight(ConditionBorder); }
			set { SetHighlight(ConditionBorder, value); }
		}
	}
}
