/*
 * Edits a SanitizeAction. ShowPropertiesOverride loads the check boxes, the two mode combos, the
 * all-columns selector and the column picker from the action. GetPropertyChangesOverride records
 * each differing value as an old/new pair, and Apply writes them back. Each value is read straight
 * from its widget through a property. The column list counts only when not all columns are
 * sanitized: then it is shown, validated, compared and stored. Otherwise it is hidden, and the
 * stored list is left untouched. An uncalculated first input puts the picker in limited mode and
 * shows the prevalidation label.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for SanitizeActionControl.xaml
    /// </summary>
    internal partial class SanitizeActionControl : ActionEditorBase
    {
        #region Constructors

        /// ------------------------------------------------------------------------------------
        public SanitizeActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Public properties, events and methods

        /// ------------------------------------------------------------------------------------
        public SanitizeAction CastedTransformation
        {
            // A direct cast, so binding this editor to any other action type throws
            // InvalidCastException on first access.
            get { return (SanitizeAction) Action; }
        }

        /// ------------------------------------------------------------------------------------
        public override void ShowPropertiesOverride()
        {
            // The label is visible only while the first input is not calculated, matching the
            // limited-mode branch below.
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, lblPrevalidation);

            RemoveSystemCharacters = CastedTransformation.RemoveSystemCharacters;
            cboTabsMode.Initialize(CastedTransformation.TabsMode);
            cboLineBreaksMode.Initialize(CastedTransformation.LineBreaksMode);
            RemoveAsciiFeFf = CastedTransformation.RemoveAsciiFeFf;
            TrimLeadingSpaces = CastedTransformation.TrimLeadingSpaces;
            TrimTrailingSpaces = CastedTransformation.TrimTrailingSpaces;
            RemoveRepeatingSpaces = CastedTransformation.RemoveRepeatingSpaces;
            // True selects index 0 of rsSanitizeAllColumns and false selects index 1.
            SanitizeAllColumns = CastedTransformation.SanitizeAllColumns;

            if (!Action.IsFirstInputCalculated)
            {
                ctlColumns.LimitedMode = true;
                // Without a calculated input the picker gets no field list and starts from the
                // stored Columns only.
                ctlColumns.Initialize(null, CastedTransformation.Columns, true);
            }
            else
            {
                ctlColumns.LimitedMode = false;
                // With a calculated input the picker offers the first input dataset's field names,
                // with the stored columns preselected.
                ctlColumns.Initialize(CastedTransformation.FirstInput.Dataset.FieldNames,
                    CastedTransformation.Columns, true);
            }

            // Runs last so the column picker's visibility matches the SanitizeAllColumns value
            // just loaded.
            SetVisibilityOfControls();
        }

        /// ------------------------------------------------------------------------------------
        public override void SetInitialFocus()
        {
            // Focus goes to the first check box.
            chkRemoveSystemCharacters.Focus();
        }

        /// ------------------------------------------------------------------------------------
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (RemoveSystemCharacters != CastedTransformation.RemoveSystemCharacters)
            {
                propertyChanges.Add(nameof(SanitizeAction.RemoveSystemCharacters), CastedTransformation.RemoveSystemCharacters,
                    RemoveSystemCharacters);
            }

            if (TabsMode != CastedTransformation.TabsMode)
                propertyChanges.Add(nameof(SanitizeAction.TabsMode), CastedTransformation.TabsMode, TabsMode);

            if (LineBreaksMode != CastedTransformation.LineBreaksMode)
                propertyChanges.Add(nameof(SanitizeAction.LineBreaksMode), CastedTransformation.LineBreaksMode, LineBreaksMode);

            if (RemoveAsciiFeFf != CastedTransformation.RemoveAsciiFeFf)
            {
                propertyChanges.Add(nameof(SanitizeAction.RemoveAsciiFeFf), CastedTransformation.RemoveAsciiFeFf,
                    RemoveAsciiFeFf);
            }

            if (TrimLeadingSpaces != CastedTransformation.TrimLeadingSpaces)
            {
                propertyChanges.Add(nameof(SanitizeAction.TrimLeadingSpaces), CastedTransformation.TrimLeadingSpaces,
                    TrimLeadingSpaces);
            }

            if (TrimTrailingSpaces != CastedTransformation.TrimTrailingSpaces)
            {
                propertyChanges.Add(nameof(SanitizeAction.TrimTrailingSpaces), CastedTransformation.TrimTrailingSpaces,
                    TrimTrailingSpaces);
            }

            if (RemoveRepeatingSpaces != CastedTransformation.RemoveRepeatingSpaces)
            {
                propertyChanges.Add(nameof(SanitizeAction.RemoveRepeatingSpaces), CastedTransformation.RemoveRepeatingSpaces,
                    RemoveRepeatingSpaces);
            }

            if (SanitizeAllColumns != CastedTransformation.SanitizeAllColumns)
            {
                propertyChanges.Add(nameof(SanitizeAction.SanitizeAllColumns), CastedTransformation.SanitizeAllColumns,
                    SanitizeAllColumns);
            }

            // Skipped while all columns are sanitized, so edits made to the hidden picker are
            // never reported. The comparison uses the picker's SelectedItems, the same source as
            // the Columns property.
            if (!SanitizeAllColumns &&
                !CollectionUtil.AreSetsEqual(CastedTransformation.Columns, ctlColumns.SelectedItems))
            {
                propertyChanges.Add("Columns", CastedTransformation.Columns, Columns);
            }
        }

        /// ------------------------------------------------------------------------------------
        public override void Apply()
        {
            CastedTransformation.RemoveSystemCharacters = RemoveSystemCharacters;
            CastedTransformation.TabsMode = TabsMode;
            CastedTransformation.LineBreaksMode = LineBreaksMode;
            CastedTransformation.RemoveAsciiFeFf = RemoveAsciiFeFf;
            CastedTransformation.TrimLeadingSpaces = TrimLeadingSpaces;
            CastedTransformation.TrimTrailingSpaces = TrimTrailingSpaces;
            CastedTransformation.RemoveRepeatingSpaces = RemoveRepeatingSpaces;
            CastedTransformation.SanitizeAllColumns = SanitizeAllColumns;
            
            // While all columns are sanitized the stored column list is kept, so switching back to
            // chosen columns restores the earlier selection.
            if (!SanitizeAllColumns)
                CastedTransformation.Columns = Columns;
        }

        /// ------------------------------------------------------------------------------------
        public override bool Validate()
        {
            // The picker is validated only when specific columns are chosen; with all columns the
            // form always passes.
            if (!SanitizeAllColumns && !ctlColumns.Validate())
                return false;

            return true;
        }
        #endregion

        #region Private methods

        /// ------------------------------------------------------------------------------------
        private void SetVisibilityOfControls()
        {
            // The columns heading and picker are hidden together when all columns are sanitized.
            // The property-changed notification follows every visibility update.
            WpfUtil.SetVisibility(!SanitizeAllColumns, tbColumns, ctlColumns);
            RaisePropertyChanged(EventArgs.Empty);
        }

        #endregion

        #region Properties

        /// ------------------------------------------------------------------------------------
        private bool RemoveSystemCharacters
        {
            // IsChecked is a nullable bool, and .Value throws InvalidOperationException if the
            // check box is ever in the indeterminate null state. The same holds for the other
            // check box properties.
            get { return chkRemoveSystemCharacters.IsChecked.Value; }
            set { chkRemoveSystemCharacters.IsChecked = value; }
        }

        /// ------------------------------------------------------------------------------------
        public SanitizeMode TabsMode
        {
            get { return cboTabsMode.SelectedEnumValue<SanitizeMode>(); }
            set { cboTabsMode.SelectedValue = value; }
        }

        /// ------------------------------------------------------------------------------------
        public SanitizeMode LineBreaksMode
        {
            get { return cboLineBreaksMode.SelectedEnumValue<SanitizeMode>(); }
            set { cboLineBreaksMode.SelectedValue = value; }
        }

        /// ------------------------------------------------------------------------------------
        private bool RemoveAsciiFeFf
        {
            get { return chkRemoveAsciiFeFf.IsChecked.Value; }
            set { chkRemoveAsciiFeFf.IsChecked = value; }
        }

        /// ------------------------------------------------------------------------------------
        private bool TrimLeadingSpaces
        {
            get { return chkTrimLeadingSpaces.IsChecked.Value; }
            set { chkTrimLeadingSpaces.IsChecked = value; }
        }

        /// ------------------------------------------------------------------------------------
        private bool TrimTrailingSpaces
        {
            get { return chkTrimTrailingSpaces.IsChecked.Value; }
            set { chkTrimTrailingSpaces.IsChecked = value; }
        }

        /// ------------------------------------------------------------------------------------
        private bool RemoveRepeatingSpaces
        {
            get { return chkRemoveRepeatingSpaces.IsChecked.Value; }
            set { chkRemoveRepeatingSpaces.IsChecked = value; }
        }

        /// ------------------------------------------------------------------------------------
        private bool SanitizeAllColumns
        {
            // Index 0 means sanitize all columns, which is the opposite of rsGroups in the running
            // total editor, where index 1 turns the option on.
            get { return rsSanitizeAllColumns.SelectedIndex == 0; }
            set { rsSanitizeAllColumns.SelectedIndex = (value ? 0 : 1); }
        }

        /// ------------------------------------------------------------------------------------
        private StringCollection Columns
        {
            // Unlike GroupColumns in the running total editor, this always returns the picker's
            // selection, so callers guard it with !SanitizeAllColumns.
            get { return new StringCollection(ctlColumns.SelectedItems); }
        }
        #endregion

        #region Event handlers

        /// ------------------------------------------------------------------------------------
        private void rsSanitizeAllColumns_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            // Any change of the all-columns choice re-runs the visibility update and its
            // property-changed notification.
            SetVisibilityOfControls();
        }

        #endregion
    }
}
