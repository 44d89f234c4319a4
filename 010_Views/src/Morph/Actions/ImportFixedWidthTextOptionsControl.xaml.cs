/*
 * Options page for an ImportFixedWidthTextAction: decimal and thousand separators, lines to skip,
 * maximum lines and how numeric values are treated. ShowProperties loads the action's values into
 * the combo boxes and numeric editors. Apply writes the editor values back to the action, and
 * GetPropertyChanges records each value that differs, with the action's value as old and the
 * editor's as new. The public properties read from and write to the editors, so ShowProperties
 * must run before Apply or GetPropertyChanges read meaningful values.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Interfaces;
using Morph.CSContracts.Actions;
using Morph.Controls;

namespace Morph.Actions
{
    internal partial class ImportFixedWidthTextOptionsControl : ActionItemBase
    {
        #region constructors
        public ImportFixedWidthTextOptionsControl()
        {
            InitializeComponent();
        }
        #endregion

        #region properties
        public ImportFixedWidthTextAction CastedAction
        {
            get
            {
                // A direct cast: if Action is null this yields null, which GetPropertyChanges
                // checks for, but any other action type throws InvalidCastException.
                return (ImportFixedWidthTextAction)Action;
            }
        }
        #endregion

        #region methods
        public override void ShowProperties()
        {
            this.DecimalSeparator = CastedAction.DecimalSeparator;
            this.ThousandSeparator = CastedAction.ThousandSeparator;
            // Clones are bound so the editors change copies. The action keeps its original values
            // until Apply, and GetPropertyChanges can compare the two. Clone returns a
            // TypifiedNumber, so no cast is needed.
            this.SkipLines = CastedAction.SkipLines.Clone();
            this.MaxLines = CastedAction.MaxLines.Clone();
            this.NumericValuesTreatmentOption = CastedAction.NumericValuesTreatmentOption;
        }

        public override void Apply()
        {
            CastedAction.DecimalSeparator= DecimalSeparator;
            CastedAction.ThousandSeparator= ThousandSeparator;
            // Whatever numSkip and numMaxLines currently hold is assigned here, so the action
            // takes the edited values in place of its own.
            CastedAction.SkipLines = SkipLines;
            CastedAction.MaxLines = MaxLines ;
            CastedAction.NumericValuesTreatmentOption = NumericValuesTreatmentOption;   
        }

        public override void SetInitialFocus()
        {
            // The decimal-separator combo box gets focus as the first editor on the page.
            this.cboDecimalSeparator.Focus();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // With no action there is nothing to compare against, so no change is recorded.
            if (CastedAction == null) { return; }

            if (this.DecimalSeparator != CastedAction.DecimalSeparator)
            {
                propertyChanges.AddItem("DecimalSeparator", CastedAction.DecimalSeparator, this.DecimalSeparator);
            }
            if (this.ThousandSeparator != CastedAction.ThousandSeparator)
            {
                propertyChanges.AddItem("ThousandSeparator", CastedAction.ThousandSeparator, this.ThousandSeparator);
            }
            // The numbers are compared with Equals rather than !=, so the result follows
            // TypifiedNumber's own equality and not reference identity.
            if (!this.SkipLines.Equals(CastedAction.SkipLines))
            {
                propertyChanges.AddItem("SkipLines", CastedAction.SkipLines, this.SkipLines);
            }
            if (!this.MaxLines.Equals(CastedAction.MaxLines))
            {
                propertyChanges.AddItem("MaxLines", CastedAction.MaxLines, this.MaxLines);
            }
            if (this.NumericValuesTreatmentOption != CastedAction.NumericValuesTreatmentOption)
            {
                propertyChanges.AddItem("NumericValuesTreatmentOption", CastedAction.NumericValuesTreatmentOption, this.NumericValuesTreatmentOption);
            }
        }

        public override Size DialogSize
        {
            get
            {
                // A fixed size in WPF device-independent units, independent of the content.
                return new Size(500, 280);
            }
        }

        #endregion

        #region properties
        public DecimalSeparator DecimalSeparator
        {
            get
            {
                return this.cboDecimalSeparator.SelectedEnumValue<DecimalSeparator>();
            }
            set
            {
                this.cboDecimalSeparator.Initialize<DecimalSeparator>(value);
            }
        }

        public ThousandSeparator ThousandSeparator
        {
            get
            {
                return this.cboThousandSeparator.SelectedEnumValue<ThousandSeparator>();
            }
            set
            {
                this.cboThousandSeparator.Initialize<ThousandSeparator>(value);
            }
        }

        public TypifiedNumber SkipLines
        {
            get
            {
                return this.numSkip.TypifiedNumber;
            }
            set
            {
                // The null-conditional operator passes null as the input when no action is set,
                // instead of throwing.
                this.numSkip.BindTo(value, this.Action?.FirstInput);
            }
        }

        public TypifiedNumber MaxLines
        {
            get
            {
                return this.numMaxLines.TypifiedNumber;
            }
            set
            {
                this.numMaxLines.BindTo(value, this.Action?.FirstInput);
            }
        }

        public NumericValuesTreatmentOption NumericValuesTreatmentOption
        {
            get
            {
                return this.cboNumericValuesTreatmentOption.SelectedEnumValue<NumericValuesTreatmentOption>();
            }
            set
            {
                // The option that reads every value as a string (ReadEveryDataAsString: the built
                // AlwaysString, "Always string") is passed as a second argument to Initialize along
                // with the current value.
                this.cboNumericValuesTreatmentOption.Initialize<NumericValuesTreatmentOption>(value, new NumericValuesTreatmentOption[] { NumericValuesTreatmentOption.AlwaysString });
            }
        }
        #endregion
    }
}
