/*
 * Edits the single column-name property of a SplitJsonArrayAction: the combo box is filled from
 * the known columns, a change is reported as old and new value, and Apply writes the selection
 * back to the action.
 */
using Morph.Actions;
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Exceptions;
using Views;

namespace Morph.Actions
{
    internal partial class SplitJsonArrayActionControl : ActionEditorBase
    {
        public SplitJsonArrayActionControl()
        {
            InitializeComponent();
        }

        public SplitJsonArrayAction CastedAction
        {
            get { return (SplitJsonArrayAction)Action; }
        }

        public override void ShowPropertiesOverride()
        {
            if (!Action.IsFirstInputCalculated)
            {
                // The message is appended to any prevalidation text, and the label is shown only
                // when that text is non-empty.
                lblPrevalidation.Text += Localize(LocalizationConstants.ExecutionIsRequiredMessage);
            }
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblPrevalidation.Text), lblPrevalidation);

            cboColumnName.LoadItemsFromStrings(GetKnownColumns(CastedAction.ColumnName), CastedAction.ColumnName, false);

            Container.Resize();
        }

        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            // A change is recorded only when the selection differs from the action's current
            // column name.
            if (ColumnName != CastedAction.ColumnName)
            {
                propertyChanges.AddItem(LocalizationConstants.ColumnNamePropertyName, CastedAction.ColumnName, ColumnName);
            }
        }

        public override void Apply()
        {
            CastedAction.ColumnName = ColumnName;
        }

        #region Properties
        /// <summary>
        /// Reads the combo box live, so GetPropertyChangesOverride and Apply both see the current
        /// selection.
        /// </summary>
        private string ColumnName
        {
            get { return cboColumnName.SelectedValue; }
        }

        #endregion
    }
}
