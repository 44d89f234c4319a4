using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Extensions;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.Resources;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for RemoveColumnsTransformationControl.xaml
    /// </summary>
    internal partial class RemoveColumnsTransformationControl
    {
        public RemoveColumnsTransformationControl()
        {
            InitializeComponent();
        }

        public RemoveColumnsTransformation CastedTransformation
        {
            get { return (RemoveColumnsTransformation)GetAction(); }
        }

        public override void ShowPropertiesOverride()
        {
            // Without a calculated first input there is no field list. The picker then works in
            // local mode on the stored names only, with the prevalidation header shown. Otherwise
            // it lists the dataset's field names and the title switches to columns to retain.
            if (!CastedTransformation.IsFirstInputCalculated)
            {
                WpfUtil.SetVisibility(true, lblPrevalidation);
                ctlColumns.SetLocalMode(true);
                ctlColumns.Load(null, CastedTransformation.ColumnNames, true);
                tbTitle.Text = Strings.ColumnsToRemove;
            }
            else
            {
                WpfUtil.SetVisibility(false, lblPrevalidation);
                ctlColumns.SetLocalMode(false);
                ctlColumns.Load(CastedTransformation.FirstInput.Dataset.FieldNames, CastedTransformation.ColumnNames, true);
                tbTitle.Text = Strings.ColumnsToRetain;
            }
        }

        public override void SetInitialFocus()
        {
            ctlColumns.FocusInput();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Compared as sets, so reordering the same names records no change.
            if (!CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.GetItems()))
                propertyChanges.AddProperty("ColumnNames", CastedTransformation.ColumnNames, new StringCollection(ctlColumns.GetItems()));
        }

        public override void Apply()
        {
            // Stores a new collection built from the picker's current items.
            CastedTransformation.ColumnNames = new StringCollection(ctlColumns.GetItems());
        }

        public override bool Validate()
        {
            return ctlColumns.Validate();
        }
    }
}
