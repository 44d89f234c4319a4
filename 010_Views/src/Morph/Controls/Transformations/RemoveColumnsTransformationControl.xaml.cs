using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for RemoveColumnsActionControl.xaml
    /// </summary>
    internal partial class RemoveColumnsActionControl
    {
        public RemoveColumnsActionControl()
        {
            InitializeComponent();
        }

        public RemoveColumnsAction CastedTransformation
        {
            get { return (RemoveColumnsAction)Action; }
        }

        public override void ShowPropertiesOverride()
        {
            // Without a calculated first input there is no field list. The picker then works in
            // local mode on the stored names only, with the prevalidation header shown. Otherwise
            // it lists the dataset's field names and the title stays on columns to remove.
            if (!CastedTransformation.IsFirstInputCalculated)
            {
                WpfUtil.SetVisibility(true, lblPrevalidation);
                ctlColumns.LimitedMode = true;
                ctlColumns.Initialize(null, CastedTransformation.ColumnNames, true);
                tbTitle.Text = Strings.ColumnsToRemove;
            }
            else
            {
                WpfUtil.SetVisibility(false, lblPrevalidation);
                ctlColumns.LimitedMode = false;
                ctlColumns.Initialize(CastedTransformation.FirstInput.Dataset.FieldNames, CastedTransformation.ColumnNames, true);
                tbTitle.Text = Strings.ColumnsToRemove;
            }
        }

        public override void SetInitialFocus()
        {
            ctlColumns.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Compared as sets, so reordering the same names records no change.
            if (!CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.SelectedItems))
                propertyChanges.AddProperty("ColumnNames", CastedTransformation.ColumnNames, new StringCollection(ctlColumns.SelectedItems));
        }

        public override void Apply()
        {
            // Stores a new collection built from the picker's current items.
            CastedTransformation.ColumnNames = new StringCollection(ctlColumns.SelectedItems);
        }

        public override bool Validate()
        {
            return ctlColumns.Validate();
        }
    }
}
