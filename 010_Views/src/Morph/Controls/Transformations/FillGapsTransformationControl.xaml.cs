using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Views;
using Morph.CSContracts.Util;
using static Views.MessageService;

namespace Morph.Controls.Transformations
{
    internal partial class FillGapsTransformationControl
    {
        public FillGapsTransformationControl()
        {
            InitializeComponent();
        }

        public FillGapsTransformation CastedTransformation => (FillGapsTransformation)GetAction();

        public override void ShowPropertiesOverride()
        {
            // Before the first input has been calculated there are no field names to offer, so the
            // picker runs in local mode and only the saved column names are loaded.
            if (!GetAction().IsFirstInputCalculated)
            {
                WpfUtil.SetVisibility(true, lblPrevalidation);
                ctlColumns.SetLocalMode(true);
                ctlColumns.Load(null, CastedTransformation.ColumnNames, true);
            }
            else
            {
                WpfUtil.SetVisibility(false, lblPrevalidation);
                ctlColumns.SetLocalMode(false);
                ctlColumns.Load(
                    GetAction().FirstInput.Dataset.FieldNames, CastedTransformation.ColumnNames, true);
            }
        }

        public override void SetInitialFocus()
        {
            ctlColumns.FocusInput();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Compared as sets, so reordering the same columns records no change.
            if (!CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.GetItems(), null))
            {
                propertyChanges.Add(nameof(CastedTransformation.ColumnNames),
                    CastedTransformation.ColumnNames, new StringCollection(ctlColumns.GetItems()));
            }
        }

        public override void Apply()
        {
            // A new collection is assigned so the transformation does not share the list the
            // picker returned.
            CastedTransformation.ColumnNames = new StringCollection(ctlColumns.GetItems());
        }

        public override bool Validate()
        {
            // ReSharper disable once SimplifyConditionalTernaryExpression
            return ctlColumns.Validate() ? true : false;
        }
    }
}
