/*
 * Edits a mass-replace action through a WPF form. ShowPropertiesOverride copies the action's
 * search, replace and column settings into text boxes and two-option selectors.
 * GetPropertyChangesOverride reports each value that differs from the stored action, and Apply
 * writes all of them back. Handlers for text changes disable the partial-match and matching-part
 * options while the search or replace text is numeric. ShowColumns fills the column picker, in
 * limited mode when the first input is not calculated, and shows it only when specific columns are
 * chosen.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System.Linq;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class MassReplaceActionControl : ActionEditorBase
    {
        #region Constructor

        public MassReplaceActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Private properties

        /// <summary>
        /// A hard cast, so it throws InvalidCastException if Action holds any other action type.
        /// </summary>
        public MassReplaceAction CastedTransformation => (MassReplaceAction)Action;

        #endregion

        #region Private methods

        /// <summary>
        /// The picker is refilled only when loadPicker is set or specific columns are chosen; a
        /// switch to all columns only hides it and leaves its selection in place.
        /// </summary>
        private void ShowColumns(bool loadPicker = false)
        {
            if (loadPicker || !ReplaceInAllColumns)
            {
                // Without a calculated first input there is no field list, so the picker gets null
                // and limited mode and shows just the stored ColumnNames.
                if (!Action.IsFirstInputCalculated)
                {
                    ctlColumns.LimitedMode = true;
                    ctlColumns.Initialize(null, CastedTransformation.ColumnNames, true);
                }
                else
                {
                    ctlColumns.LimitedMode = false;
                    ctlColumns.Initialize(Action.FirstInput.Dataset.FieldNames, CastedTransformation.ColumnNames, true);
                }
            }

            // The prevalidation label appears only when specific columns are chosen and the
            // input's fields are unknown.
            WpfUtil.SetVisibility(!ReplaceInAllColumns && !Action.IsFirstInputCalculated, lblPrevalidation);
            WpfUtil.SetVisibility(!ReplaceInAllColumns, ctlColumns);

            // Container may be null, in which case the resize is skipped.
            Container?.Resize();
        }
        #endregion

        #region Overrides
        public override void ShowPropertiesOverride()
        {
            // These must be set before ShowColumns, which reads ReplaceInAllColumns.
            SearchValue = CastedTransformation.SearchValue;
            AllowPartialMatch = CastedTransformation.AllowPartialMatch;
            ReplaceValue = CastedTransformation.ReplaceValue;
            ReplaceMatchingPart = CastedTransformation.ReplaceMatchingPart;
            ReplaceInAllColumns = CastedTransformation.ReplaceInAllColumns;

            // The picker is loaded in all-columns mode too, so the stored column names are kept on
            // apply.
            ShowColumns(true);
        }

        public override void SetInitialFocus()
        {
            txtSearchValue.Focus();
        }

        /// <summary>
        /// Each entry records the property name, the stored value and the value in the form.
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (SearchValue != CastedTransformation.SearchValue)
            {
                propertyChanges.Add(nameof(MassReplaceAction.SearchValue), CastedTransformation.SearchValue, SearchValue);
            }

            if (AllowPartialMatch != CastedTransformation.AllowPartialMatch)
            {
                propertyChanges.Add(nameof(MassReplaceAction.AllowPartialMatch), CastedTransformation.AllowPartialMatch, AllowPartialMatch);
            }

            if (ReplaceValue != CastedTransformation.ReplaceValue)
            {
                propertyChanges.Add(nameof(MassReplaceAction.ReplaceValue), CastedTransformation.ReplaceValue, ReplaceValue);
            }

            if (ReplaceMatchingPart != CastedTransformation.ReplaceMatchingPart)
            {
                propertyChanges.Add(nameof(MassReplaceAction.ReplaceMatchingPart), CastedTransformation.ReplaceMatchingPart, ReplaceMatchingPart);
            }

            if (ReplaceInAllColumns != CastedTransformation.ReplaceInAllColumns)
            {
                propertyChanges.Add(nameof(MassReplaceAction.ReplaceInAllColumns), CastedTransformation.ReplaceInAllColumns, ReplaceInAllColumns);
            }

            // SequenceEqual is order-sensitive, so the same names in a different order count as a
            // change.
            if (!CastedTransformation.ColumnNames.SequenceEqual(ctlColumns.SelectedItems))
            {
                // A new collection is built from the picker's items, so the change entry does not
                // hold the picker's own list.
                propertyChanges.Add(nameof(MassReplaceAction.ColumnNames), CastedTransformation.ColumnNames, new StringCollection(ctlColumns.SelectedItems));
            }
        }

        public override void Apply()
        {
            CastedTransformation.SearchValue = SearchValue;
            CastedTransformation.AllowPartialMatch = AllowPartialMatch;
            CastedTransformation.ReplaceValue = ReplaceValue;
            CastedTransformation.ReplaceMatchingPart = ReplaceMatchingPart;
            CastedTransformation.ReplaceInAllColumns = ReplaceInAllColumns;
            CastedTransformation.ColumnNames = new StringCollection(ctlColumns.SelectedItems);
        }

        /// <summary>
        /// Stops at the first failing check and returns false.
        /// </summary>
        public override bool Validate()
        {
            if (!ValidationHelper.ValidateTextBox(txtSearchValue, nameof(MassReplaceAction.SearchValue), true, null, false))
                return false;

            // The picker is checked only in specific-columns mode, so an empty selection is
            // accepted when all columns are chosen.
            if (!ReplaceInAllColumns)
            {
                if (!ctlColumns.Validate())
                    return false;
            }

            return true;
        }
        #endregion

        #region UI event handlers

        /// <summary>
        /// Numeric search text forces exact, whole-value matching: for "42" both selectors go to
        /// index 0 and are disabled.
        /// </summary>
        private void txtSearchValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (NumberUtil.IsTextNumeric(txtSearchValue.Text))
            {
                AllowPartialMatch = false;
                rsAllowPartialMatch.IsEnabled = false;
                ReplaceMatchingPart = false;
                rsReplaceMatchingPart.IsEnabled = false;
            }
            else
            {
                rsAllowPartialMatch.IsEnabled = true;
                // Matching-part stays disabled while the replace text is numeric, so both text
                // boxes must be non-numeric to enable it.
                rsReplaceMatchingPart.IsEnabled = !NumberUtil.IsTextNumeric(txtReplaceValue.Text);
            }
        }

        private void txtReplaceValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Mirrors the search handler for the option that depends on both texts.
            if (NumberUtil.IsTextNumeric(txtReplaceValue.Text))
            {
                ReplaceMatchingPart = false;
                rsReplaceMatchingPart.IsEnabled = false;
            }
            else
            {
                rsReplaceMatchingPart.IsEnabled = !NumberUtil.IsTextNumeric(txtSearchValue.Text);
            }
        }

        /// <summary>
        /// Called when the choice between all and specific columns changes; the picker is reloaded
        /// only for specific columns.
        /// </summary>
        private void rsColumns_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            ShowColumns();
        }

        #endregion

        #region UI properties

        public string SearchValue
        {
            get => txtSearchValue.Text;
            set => txtSearchValue.Text = value;
        }

        public string ReplaceValue
        {
            get => txtReplaceValue.Text;
            set => txtReplaceValue.Text = value;
        }

        /// <summary>
        /// Index 1 means true and index 0 means false.
        /// </summary>
        private bool AllowPartialMatch
        {
            get => rsAllowPartialMatch.SelectedIndex == 1;
            set => rsAllowPartialMatch.SelectedIndex = value ? 1 : 0;
        }

        private bool ReplaceMatchingPart
        {
            get => rsReplaceMatchingPart.SelectedIndex == 1;
            set => rsReplaceMatchingPart.SelectedIndex = value ? 1 : 0;
        }

        /// <summary>
        /// Inverted against the other selectors: index 0 means all columns.
        /// </summary>
        private bool ReplaceInAllColumns
        {
            get => rsColumns.SelectedIndex == 0;
            set => rsColumns.SelectedIndex = value ? 0 : 1;
        }

        #endregion
    }
}
