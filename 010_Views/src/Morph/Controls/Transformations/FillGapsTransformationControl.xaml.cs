/*
 * Lets the user edit the column list of a fill-gaps action through a column picker.
 * ShowPropertiesOverride loads the picker from the action. GetPropertyChangesOverride records a
 * change only when the action's stored names and the picker's selection differ. Apply writes the
 * selection back to the action, and Validate leaves the checking to the picker.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Views;
using Morph.CSContracts.Util;
using static Views.MessageService;

namespace Morph.Controls.Transformations
{
    internal partial class FillGapsActionControl
    {
        public FillGapsActionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Explicit cast of the base Action, which throws InvalidCastException if this control is
        /// given any other action type.
        /// </summary>
        public FillGapsAction CastedTransformation => (FillGapsAction)Action;

        public override void ShowPropertiesOverride()
        {
            // Before the first input is calculated, the picker gets null in place of field names
            // and runs in limited mode, with the prevalidation label shown; afterwards it is
            // offered the input dataset's field names.
            if (!Action.IsFirstInputCalculated)
            {
                WpfUtil.SetVisibility(true, lblPrevalidation);
                ctlColumns.LimitedMode = true;
                ctlColumns.Initialize(null, CastedTransformation.ColumnNames, true);
            }
            else
            {
                WpfUtil.SetVisibility(false, lblPrevalidation);
                ctlColumns.LimitedMode = false;
                ctlColumns.Initialize(
                    Action.FirstInput.Dataset.FieldNames, CastedTransformation.ColumnNames, true);
            }
        }

        public override void SetInitialFocus()
        {
            ctlColumns.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // The action's names are compared with the picker's selection by
            // CollectionUtil.AreSetsEqual, and a change is recorded only when that helper reports
            // a difference.
            if (!CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.SelectedItems, null))
            {
                propertyChanges.Add(nameof(CastedTransformation.ColumnNames),
                    CastedTransformation.ColumnNames, new StringCollection(ctlColumns.SelectedItems));
            }
        }

        public override void Apply()
        {
            // Assigns a new collection instead of editing the existing one, so the old instance
            // held as a change's previous value stays as it was.
            CastedTransformation.ColumnNames = new StringCollection(ctlColumns.SelectedItems);
        }

        public override bool Validate()
        {
            // ReSharper disable once SimplifyConditionalTernaryExpression
            return ctlColumns.Validate() ? true : false;
        }
    }
}
