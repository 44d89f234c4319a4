/*
 * Lets the user edit a fill-right action: a row number and a set of columns to ignore. The
 * ignore-column picker is loaded the same way as in the other column-based controls: limited mode
 * with no field list until the first input is calculated, and the dataset's field names after
 * that. The row number is edited through numRowNumber and is reached only through the private
 * RowNumber property. GetPropertyChangesOverride compares both settings with the action and
 * records one change for each setting that differs. Apply copies both settings onto the action.
 */
using System;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Views;
using Morph.CSContracts.Util;
using static Views.MessageService;

namespace Morph.Controls.Transformations
{
    internal partial class FillRightActionControl
    {
        public FillRightActionControl()
        {
            InitializeComponent();
        }

        public FillRightAction CastedTransformation => (FillRightAction)Action;

        public override void ShowPropertiesOverride()
        {
            if (!Action.IsFirstInputCalculated)
            {
                WpfUtil.SetVisibility(true, lblPrevalidation);
                ctlIgnoreColumns.LimitedMode = true;
                ctlIgnoreColumns.Initialize(null, CastedTransformation.IgnoreColumnNames, true);
            }
            else
            {
                WpfUtil.SetVisibility(false, lblPrevalidation);
                ctlIgnoreColumns.LimitedMode = false;
                ctlIgnoreColumns.Initialize(
                    Action.FirstInput.Dataset.FieldNames, CastedTransformation.IgnoreColumnNames, true);
            }
            // Loads a clone into the editor, so the editor works on its own instance and not on
            // the action's object until Apply assigns it.
            RowNumber = CastedTransformation.RowNumber.Clone();
        }

        public override void SetInitialFocus()
        {
            numRowNumber.FocusEditor();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Uses TypifiedNumber.Equals, so whether an edit counts as a change depends on how
            // that type compares values.
            if (!RowNumber.Equals(CastedTransformation.RowNumber))
            {
                propertyChanges.Add(nameof(CastedTransformation.RowNumber),
                    CastedTransformation.RowNumber, RowNumber);
            }
            if (!CollectionUtil.AreSetsEqual(CastedTransformation.IgnoreColumnNames, ctlIgnoreColumns.SelectedItems, null))
            {
                propertyChanges.Add(nameof(CastedTransformation.IgnoreColumnNames),
                    CastedTransformation.IgnoreColumnNames, new StringCollection(ctlIgnoreColumns.SelectedItems));
            }
        }

        public override void Apply()
        {
            // Hands the editor's current TypifiedNumber instance to the action.
            CastedTransformation.RowNumber = RowNumber;
            CastedTransformation.IgnoreColumnNames = new StringCollection(ctlIgnoreColumns.SelectedItems);
        }

        /// <summary>
        /// Only the row number editor is checked here, labelled "Row number" for its messages; the
        /// ignore-column selection is accepted as it stands.
        /// </summary>
        public override bool Validate()
        {
            // ReSharper disable once SimplifyConditionalTernaryExpression
            return numRowNumber.Validate("Row number", null) ? true : false;
        }

        /// <summary>
        /// Keeps no field of its own: reads and writes pass straight through to the numRowNumber
        /// editor.
        /// </summary>
        private TypifiedNumber RowNumber
        {
            get => numRowNumber.TypifiedNumber;
            set => numRowNumber.TypifiedNumber = value;
        }
    }
}
