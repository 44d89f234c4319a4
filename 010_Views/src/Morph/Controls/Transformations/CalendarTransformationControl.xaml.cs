/*
 * Edits a calendar action: a date range, the set of columns to produce and a date format. The
 * date-range control is given the action's dates and handles its own change listing, Apply and
 * validation. The columns and the format are compared and written back here.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for CalendarTransformationControl.xaml (the editor of the built CalendarAction)
    /// </summary>
    internal partial class CalendarActionControl : ActionEditorBase
    {
        public CalendarActionControl()
        {
            InitializeComponent();
        }


        public CalendarAction CastedTransformation
        {
            get { return (CalendarAction)Action; }
        }


        public override void ShowPropertiesOverride()
        {
            this.ctlDateRange.Initialize(CastedTransformation.FromDate, CastedTransformation.ToDate, GetFirstInput());
            this.ctlColumns.SetCheckedItems<CalendarColumn, CalendarColumnCollection>(CastedTransformation.Columns, null);
            this.cboDateFormat.Initialize(CastedTransformation.DateFormat);
        }


        public override void SetInitialFocus()
        {
            this.ctlDateRange.Focus();
        }


        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            this.ctlDateRange.GetPropertyChanges(propertyChanges);

            // SequenceEqual compares in order, so the same columns in a different order count as a
            // change.
            if (!CastedTransformation.Columns.SequenceEqual(this.Columns))
            {
                propertyChanges.AddItem(nameof(CastedTransformation.Columns), CastedTransformation.Columns, this.Columns);
            }

            if (this.DateFormat != CastedTransformation.DateFormat)
            {
                propertyChanges.AddItem(nameof(CastedTransformation.DateFormat), CastedTransformation.DateFormat, this.DateFormat);
            }
        }


        public override void Apply()
        {
            this.ctlDateRange.Apply();
            CastedTransformation.Columns = this.Columns;
            CastedTransformation.DateFormat = this.DateFormat;
        }


        public override bool Validate()
        {
            // Validation stops at the first failure: first the date range, then the check that at
            // least one column is ticked.
            if (!this.ctlDateRange.Validate())
                return false;

            if (!this.ctlColumns.Validate(Morph.Actions.Captions.CastedTransformationMustSpecifyAtLeastOneColumn))
                return false;

            return true;
        }


        public CalendarDateFormat DateFormat
        {
            // Read-only; the combo is filled from the action in ShowPropertiesOverride.
            get { return this.cboDateFormat.SelectedEnumValue<CalendarDateFormat>(); }
        }


        private CalendarColumnCollection Columns
        {
            // Rebuilt from the checked items on every read, so each comparison and Apply sees the
            // list as it stands.
            get { return this.ctlColumns.FromDescriptions<CalendarColumn, CalendarColumnCollection>(); }
        }
    }
}
