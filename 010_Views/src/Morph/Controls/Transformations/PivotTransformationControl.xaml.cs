/*
 * Edits a Pivot action: the column that supplies labels, the column that supplies data, and how
 * values are aggregated. ShowPropertiesOverride fills the two column combo boxes from the known
 * columns and the aggregation combo box from the saved enum value. GetPropertyChangesOverride
 * records each value that differs, Validate requires both columns, and Apply copies all three to
 * the action. The values are read straight from the controls through the public properties at the
 * end.
 */
namespace Morph.Controls.Transformations
{
    using System.Windows;

    using Morph.Engine;

    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Util;

    using Views;

    /// <summary>
    /// Interaction logic for PivotTransformationControl.xaml
    /// </summary>
    internal partial class PivotActionControl : ActionEditorBase
    {
        public PivotActionControl()
        {
            InitializeComponent();
        }

        public PivotAction CastedTransformation
        {
            get { return (PivotAction)this.Action; }
        }

        public override void ShowPropertiesOverride()
        {
            // The prevalidation label is shown only while the action's first input has not been
            // calculated.
            WpfUtil.SetVisibility(!this.Action.IsFirstInputCalculated, lblPrevalidation);

            // GetKnownColumns receives the saved name, so the list keeps that column even if it is
            // no longer in the input.
            this.cboLabelsColumnName.Initialize(this.GetKnownColumns(this.CastedTransformation.LabelsColumnName), this.CastedTransformation.LabelsColumnName);
            this.cboDataColumnName.Initialize(this.GetKnownColumns(this.CastedTransformation.DataColumnName), this.CastedTransformation.DataColumnName);
            this.cboAggregation.Initialize(this.CastedTransformation.Aggregation);
        }

        public override void SetInitialFocus()
        {
            this.cboLabelsColumnName.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Each property is compared on its own, and only changed ones are recorded with their
            // old and new values.
            if (this.LabelsColumnName != this.CastedTransformation.LabelsColumnName)
            {
                propertyChanges.Add("LabelsColumnName", this.CastedTransformation.LabelsColumnName, this.LabelsColumnName);
            }
            if (this.DataColumnName != this.CastedTransformation.DataColumnName)
            {
                propertyChanges.Add("DataColumnName", this.CastedTransformation.DataColumnName, this.DataColumnName);
            }
            if (this.Aggregation != this.CastedTransformation.Aggregation)
            {
                propertyChanges.Add("Aggregation", this.CastedTransformation.Aggregation, this.Aggregation);
            }
        }

        /// <summary>
        /// Copies all three values without checking them. The column checks live in Validate.
        /// </summary>
        public override void Apply()
        {
            this.CastedTransformation.LabelsColumnName = this.LabelsColumnName;
            this.CastedTransformation.DataColumnName = this.DataColumnName;
            this.CastedTransformation.Aggregation = this.Aggregation;
        }

        /// <summary>
        /// Only the two column selections are checked. The aggregation is not validated here.
        /// </summary>
        public override bool Validate()
        {
            if (!this.cboLabelsColumnName.ValidateSelection("Please select a column.", null))
            {
                return false;
            }
            if (!this.cboDataColumnName.ValidateSelection("Please select a column.", null))
            {
                return false;
            }
            return true;
        }

        public string LabelsColumnName
        {
            get
            {
                return this.cboLabelsColumnName.SelectedValue;
            }
        }

        public string DataColumnName
        {
            get
            {
                return this.cboDataColumnName.SelectedValue;
            }
        }

        public PivotAggregation Aggregation
        {
            get
            {
                // Converts the combo box selection back into the PivotAggregation enum, the
                // counterpart of Initialize with the saved value.
                return this.cboAggregation.SelectedEnumValue<PivotAggregation>();
            }
        }
    }
}
