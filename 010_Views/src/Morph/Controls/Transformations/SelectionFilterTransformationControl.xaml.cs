/*
 * Edits a selection-filter transformation: it picks a column, chooses whether the listed values
 * are kept or removed, and edits those values through ctlValues. ShowPropertiesOverride loads the
 * stored settings, and changing the column reloads the values control with that column's format,
 * falling back to String when the table has no such column. GetPropertyChangesOverride, Apply,
 * Revert and Dispose also forward to ctlValues, which owns the value edits.
 */
using System.Windows.Controls;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.Controls.Transformations
{
    internal partial class SelectionFilterTransformationControl
    {
        public SelectionFilterTransformationControl()
        {
            InitializeComponent();
        }

        public SelectionFilterTransformation CastedTransformation
        {
            get { return (SelectionFilterTransformation)GetAction(); }
        }

        public override void ShowPropertiesOverride()
        {
            WpfUtil.SetVisibility(!CastedTransformation.IsFirstInputCalculated, lblPrevalidation);

            // The handler is detached during Initialize so that loading the stored column does not
            // reload the values control a second time; the code below does that itself.
            cboColumnName.SelectionChanged -= cboColumnName_SelectionChanged;
            cboColumnName.Initialize(GetInputValues(CastedTransformation.ColumnName), CastedTransformation.ColumnName);
            cboColumnName.SelectionChanged += cboColumnName_SelectionChanged;

            RemoveSelectedValues = CastedTransformation.RemoveSelectedValues;

            // When the column is not found in the table, the values are treated as String format.
            var column = CastedTransformation.Table.Columns.FindByKey(ColumnName);
            var format = column != null ? column.Format : ColumnFormat.String;

            ctlValues.SetValue(CastedTransformation.Values, CastedTransformation.FirstInput, CastedTransformation.ColumnName, format);

            // The values editor stays hidden until a column is chosen; the selection handler then
            // shows it.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(CastedTransformation.ColumnName), ctlValues);

            GetContext().ResizeToContent();
        }

        public override void SetInitialFocus()
        {
            // With no column yet, focus goes to the column picker so it is chosen first.
            if (string.IsNullOrEmpty(ColumnName))
            {
                cboColumnName.Focus();
                return;
            }
            // don't set focus if its a new transformation because the column will be set later
            ctlValues.SetInitialFocus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (ColumnName != CastedTransformation.ColumnName)
            {
                propertyChanges.Edit("Column Name", CastedTransformation.ColumnName, ColumnName);
            }

            if (RemoveSelectedValues != CastedTransformation.RemoveSelectedValues)
            {
                propertyChanges.Edit("RemoveSelectedValues", CastedTransformation.RemoveSelectedValues, RemoveSelectedValues);
            }

            ctlValues.GetPropertyChanges(propertyChanges);
        }

        public override void Apply()
        {
            ctlValues.RecordChanges();

            CastedTransformation.Values = ctlValues.GetValues();
            CastedTransformation.ColumnName = ColumnName;
            CastedTransformation.RemoveSelectedValues = RemoveSelectedValues;
        }

        public override bool Validate()
        {
            if (!cboColumnName.ValidateSelection("column to filter", null))
            {
                return false;
            }

            return true;
        }

        public override void Revert()
        {
            ctlValues.Revert();
        }

        public override void Dispose()
        {
            ctlValues.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// An empty selection is ignored and leaves the values control unchanged. Otherwise the
        /// control is reloaded for the newly chosen column, still starting from the action's stored
        /// Values.
        /// </summary>
        private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(ColumnName))
            {
                return;
            }

            WpfUtil.SetVisibility(true, ctlValues);
            var column = CastedTransformation.Table.Columns.FindByKey(ColumnName);
            var format = column != null ? column.Format : ColumnFormat.String;

            ctlValues.SetValue(CastedTransformation.Values, CastedTransformation.FirstInput, ColumnName, format);

            GetContext().ResizeToContent();
        }

        public string ColumnName
        {
            get { return cboColumnName.SelectedValue; }
        }

        /// <summary>
        /// Index 1 means remove and index 0 means leave; for example, setting true selects index 1,
        /// and any index other than 1 reads as false.
        /// </summary>
        private bool RemoveSelectedValues
        {
            get { return rsLeaveRemove.SelectedIndex == 1; }
            set { rsLeaveRemove.SelectedIndex = value ? 1 : 0; }
        }
    }
}
