/*
 * Editor for a period-based verification condition. LoadState copies the condition's texts, used
 * flag, value (as a clone) and period into the controls. LogChanges records the differences, and
 * SaveState writes them back. When the toggle is off, only IsUsed is logged and saved, and the
 * value, period and the base class's state are left as they were. The toggle also enables or
 * disables the action button, value input and period combo box.
 */
using System.Windows;
using Morph.CSContracts.Actions.Verify;
using Morph.Wpf.Common.Utils;


namespace Views
{
    /// <summary>
    /// Interaction logic for VerificationConditionEditor3.xaml
    /// </summary>
    internal sealed partial class VerificationConditionEditor3 : ActionEditorBase2
    {
        #region Constructors and Destructors

        public VerificationConditionEditor3()
        {
            InitializeComponent();
        }

        #endregion


        #region Properties


        #endregion


        #region Public Methods and Operators

        public new VerificationConditionPeriod GetCondition()
        {
            // The condition object comes from the base class and is cast to the period-based type
            // this editor handles.
            return (VerificationConditionPeriod)base.GetCondition();
            
        }
        #endregion


        #region Methods

        override protected void LoadState()
        {
            base.LoadState();

            // Both texts are set before SetThresholdEnabling runs, because that method hides
            // SecondaryText when it is empty.
            PrimaryText.Text = GetCondition().DisplayText;
            SecondaryText.Text = GetCondition().DisplayText2;
            SetConditionUsed(GetCondition().IsUsed);
            // clone, because we are going to modify it but not apply it until 
            // an OK of the dialog
            this.Value = GetCondition().Value.Clone();
            SetPeriod(GetCondition().Period);

            // Runs after SetConditionUsed, so the enabled state of the controls matches the loaded
            // IsUsed flag.
            SetThresholdEnabling();
        }

        override public void LogChanges(NamedItemCollection b)
        {
            if (IsConditionUsed() != GetCondition().IsUsed)
            {
                b.AddItem(GetCondition(), "IsUsed", GetCondition().IsUsed, IsConditionUsed());
            }

            // Example: a user edits the value and then switches the condition off. Only the IsUsed
            // change is logged, and the edited value is dropped.
            if (IsConditionUsed())
            {
                if (!this.Value.Equals(GetCondition().Value))
                {
                    b.AddItem(GetCondition(), "Value", GetCondition().Value, this.Value);
                }
                if (GetPeriod() != GetCondition().Period)
                {
                    b.AddItem(GetCondition(), "Period", GetCondition().Period, GetPeriod());
                }
                base.LogChanges(b);
            }
        }

        override public void SaveState()
        {
            GetCondition().IsUsed = IsConditionUsed();
            if (IsConditionUsed())
            {
                // The value assigned here is the one held by the input, bound in LoadState to a
                // clone of the original.
                GetCondition().Value = this.Value;
                GetCondition().Period = GetPeriod();
                base.SaveState();
            }
        }

        private void SetThresholdEnabling()
        {
            WpfUtil.EnableControls(
                IsConditionUsed(),
                ActionButton, ValueInput, PeriodComboBox);
            WpfUtil.SetVisibility(
                !string.IsNullOrEmpty(SecondaryText.Text),
                SecondaryText);
        }

        #endregion


        #region Event Handlers
        void EnabledToggle_Checked(object b, RoutedEventArgs d)
        {
            SetThresholdEnabling();
        }

        void PrimaryText_MouseLeftButtonUp(object b, System.Windows.Input.MouseButtonEventArgs d)
        {
            // Clicking the primary text flips the toggle, which lets the label act as part of the
            // switch.
            EnabledToggle.IsChecked = !EnabledToggle.IsChecked;
        }

        void ActionButton_Click(object b, RoutedEventArgs d)
        {
            EditVerdict();
        }
        #endregion

        public bool IsConditionUsed()
        {
            // Reads the toggle's nullable state as a bool. LoadState always sets it from a bool
            // through SetConditionUsed.
            return EnabledToggle.IsChecked.Value;
            
        }

        public void SetConditionUsed(bool b)
        {
            EnabledToggle.IsChecked = b;
        }

        public Morph.CSContracts.TypifiedNumber Value
        {
            get
            {
                return ValueInput.TypifiedNumber;
            }
            set
            {
                // The input is bound together with the action's first input, and null is passed
                // when there is no action.
                ValueInput.BindTo(value, Action?.FirstInput);
            }
        }

        public VerificationPeriod GetPeriod()
        {
            return PeriodComboBox.SelectedEnumValue<VerificationPeriod>();

        }

        public void SetPeriod(VerificationPeriod b)
        {
            // The combo box is filled with the enum's values and the given period is selected.
            PeriodComboBox.Initialize<VerificationPeriod>(b, null);
        }


        #region TestAccess


        /// <summary>
        /// Hides the base member and maps the property to the bottom border of ContentBorder, so
        /// setting it shows or hides that border.
        /// </summary>
        public new bool IsFrameVisible
        {
            get
            {
                return ActionEditorBase2.HasBottomBorder(ContentBorder);
            }
            set
            {
                ActionEditorBase2.SetBottomBorder(ContentBorder, value);
            }
        }

        #endregion
    }
}
