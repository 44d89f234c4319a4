using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for CalendarTransformationControl.xaml
    /// </summary>
    internal partial class CalendarTransformationControl : ActionEditorBase
    {
        public CalendarTransformationControl()
        {
            InitializeComponent();
        }


        public CalendarTransformation CastedTransformation
        {
            get { return (CalendarTransformation)GetAction(); }
        }


        public override void ShowPropertiesOverride()
        {
            this.ctlDateRange.SetDates(CastedTransformation.FromDate, CastedTransformation.ToDate);
            // The checked items in the column list come from the stored column collection.
            this.ctlColumns.SetCheckedItems<CalendarColumn, CalendarColumnCollection>(CastedTransformation.Columns);
            this.cboDateFormat.Initialize(CastedTransformation.DateFormat);
        }


        public override void SetInitialFocus()
        {
            this.ctlDateRange.Focus();
        }


        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            this.ctlDateRange.ReportChanges(propertyChanges);

            // The comparison is ordered, so the same columns in a different order still count as a
            // change.
            if (!CastedTransformation.Columns.SequenceEqual(this.Columns))
            {
                propertyChanges.Add("columns", CastedTransformation.Columns, this.Columns);
            }

            if (this.DateFormat != CastedTransformation.DateFormat)
            {
                propertyChanges.Add("dateFormat", CastedTransformation.DateFormat, this.DateFormat);
            }
        }


        public override void Apply()
        {
            // The date range control writes its own dates back, as it also reports its own
            // changes.
            this.ctlDateRange.ApplyToDates();
            CastedTransformation.Columns = this.Columns;
            CastedTransformation.DateFormat = this.DateFormat;
        }


        public override bool Validate()
        {
            if (!this.ctlDateRange.Validate())
                return false;

            // At least one calendar column must be checked.
            if (!this.ctlColumns.Validate(Captions.CastedTransformationMustSpecifyAtLeastOneColumn))
                return false;

            return true;
        }


        public CalendarDateFormat DateFormat
        {
            get { return this.cboDateFormat.SelectedEnumValue<CalendarDateFormat>(); }
        }


        private CalendarColumnCollection Columns
        {
            // Rebuilt from the checked descriptions on every read, so each access returns a new
            // collection.
            get { return this.ctlColumns.FromDescriptions<CalendarColumn, CalendarColumnCollection>(); }
        }
    }
}
