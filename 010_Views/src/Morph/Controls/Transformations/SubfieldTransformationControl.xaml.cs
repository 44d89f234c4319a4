/*
 * Edits a subfield transformation: the column is picked from a combo filled from the input values
 * with the stored column preselected, and the separator comes from a control limited to
 * multi-character separator types. A note is added to the prevalidation label when the first input
 * is not calculated, and the label stays hidden while it has no text. Changes are compared against
 * the transformation, validated column first, then separator, and written back by Apply.
 */
using System;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for SubfieldTransformationControl.xaml
    /// </summary>
    internal partial class SubfieldTransformationControl
    {
        public SubfieldTransformationControl()
        {
            InitializeComponent();
        }

        public SubfieldTransformation CastedTransformation
        {
            get { return (SubfieldTransformation)GetAction(); }
        }

        public override void ShowPropertiesOverride()
        {
            if (!GetAction().IsFirstInputCalculated)
                lblPrevalidation.Text += ResourceStrings.Lookup(1419696268);

            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblPrevalidation.Text), lblPrevalidation);

            cboColumnName.Initialize(GetInputValues(CastedTransformation.ColumnName), CastedTransformation.ColumnName);

            // The allowed types are set before the separator is assigned, so the control is
            // restricted before it shows the stored value.
            ctlSeparator.SetSeparatorTypes(TextSeparatorType.MultiChar);

            // The control receives a clone, so edits do not reach the stored separator until
            // Apply.
            Separator = CastedTransformation.Separator.Clone();
        }

        public override void SetInitialFocus()
        {
            cboColumnName.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (ColumnName != CastedTransformation.ColumnName)
                propertyChanges.RegisterChange(ResourceStrings.Lookup(1419672912), CastedTransformation.ColumnName, ColumnName);
            // Equals is used, so a separator with the same settings as the stored one registers no
            // change.
            if (!Separator.Equals(CastedTransformation.Separator))
                propertyChanges.RegisterChange(ResourceStrings.Lookup(1419642413), CastedTransformation.Separator, Separator);
        }

        public override void Apply()
        {
            CastedTransformation.ColumnName = ColumnName;
            CastedTransformation.Separator = Separator;
        }

        public override bool Validate()
        {
            // An unselected column fails validation before the separator is checked.
            if (!cboColumnName.ValidateSelection(ResourceStrings.Lookup(1419664905), null))
                return false;

            if (!ctlSeparator.Validate())
                return false;

            return true;
        }

        public string ColumnName
        {
            get { return cboColumnName.SelectedValue; }
        }

        private TextSeparator Separator
        {
            get { return ctlSeparator.GetSeparator(); }
            set { ctlSeparator.SetSeparator(value); }
        }
    }
}
