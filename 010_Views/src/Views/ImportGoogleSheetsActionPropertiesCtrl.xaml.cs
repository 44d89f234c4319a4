/*
 * An options page edits two settings of a spreadsheet import action: an offset-range flag and the
 * handling of floating-point conversion errors. ShowProperties copies the action's values into a
 * check box and a combo box, and Apply writes them back. GetPropertyChanges compares the controls
 * with the action and logs each value that differs, so it only finds changes when called before
 * Apply.
 */
#pragma warning disable

using System;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Morph.CSContracts;

namespace Views
{
    /// <summary>
    /// Interaction logic for ImportGoogleSheetsActionPropertiesCtrl.xaml
    /// </summary>
    internal sealed partial class ImportGoogleSheetsOptionsPage : ActionOptionsPageBase
    {
        #region Constructors 

        public ImportGoogleSheetsOptionsPage()
        {
            InitializeComponent();
        }

        #endregion


        #region Public members 

        public Morph.CSContracts.Actions.ImportGoogleSheetsAction GetAction()
        {
            // Direct cast of the base class's Action: it throws if a different action type is held
            // and yields null when Action is null.
            return (Morph.CSContracts.Actions.ImportGoogleSheetsAction)Action;
        }

        public override void ShowProperties()
        {
            this.WriteOffsetRange(this.GetAction().OffsetRange);
            this.WriteErrorOption(this.GetAction().FloatingPointConversionErrorOption);
        }

        public override void Apply()
        {
            this.GetAction().OffsetRange = this.ReadOffsetRange();
            this.GetAction().FloatingPointConversionErrorOption = this.ReadErrorOption();
        }

        public override void SetInitialFocus()
        {         
            // Lazy initialization: cover possible ComboBox delayed update on the form show action.
            this.errorOptionComboBox.EnsureInitialized();
        }

        public override void GetPropertyChanges(ActivityLogEntry b)
        {
            // With no action there is nothing to compare, so no change entries are logged.
            if (this.GetAction() == null)
                return;

            if (this.ReadOffsetRange() != this.GetAction().OffsetRange)
                b.AddChange(ResourceStrings.GetString(-1197630284), this.GetAction().OffsetRange, this.ReadOffsetRange());

            if (this.ReadErrorOption() != this.GetAction().FloatingPointConversionErrorOption)
                b.AddChange(ResourceStrings.GetString(-1197630294), this.GetAction().FloatingPointConversionErrorOption, this.ReadErrorOption());
        }

        public override Size DialogSize
        {
            get
            {
                return new Size(450, 220);
            }
        }

        #endregion


        #region Option accessors

        /// <summary>
        /// The check box is inverted, so checked reads as false and unchecked as true.
        /// WriteOffsetRange stores the reverse, so a write followed by a read returns the same
        /// value.
        /// </summary>
        public bool ReadOffsetRange()
        {
            return this.offsetCheckBox.IsChecked.Value == false;
        }

        public void WriteOffsetRange(bool skip)
        {
            this.offsetCheckBox.IsChecked = !skip;
        }

        public FloatingPointConversionErrorOption ReadErrorOption()
        {
            // The combo box items must be in the same order as the enum's numeric values, because
            // the selected index is cast directly.
            return (FloatingPointConversionErrorOption)this.errorOptionComboBox.SelectedIndex;
        }

        public void WriteErrorOption(FloatingPointConversionErrorOption option)
        {
            this.errorOptionComboBox.SelectedIndex = (int)option;
        }

        #endregion

    }
}
