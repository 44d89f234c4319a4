namespace Morph.Controls.Transformations
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using Morph.CSContracts;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;
    using Morph.Properties;

    using Views;

    /// <summary>
    /// Interaction logic for SearchFilterTransformationControl.xaml
    /// </summary>
    internal partial class SearchFilterTransformationControl : ActionEditorBase
    {
        /// <summary>
        /// In order to keep current content of Search string for Exact Match - when moving between modes Simple and RegEx
        /// </summary>
        private string _searchString = string.Empty;
        /// <summary>
        /// In order to keep current content of Search string for RegEx - when moving between modes Simple and RegEx
        /// </summary>
        private string _regExp = string.Empty;

        public SearchFilterTransformationControl()
        {
            this.InitializeComponent();
            this.ctlSearchString.SelectParameterLabel();
        }

        /// <summary>
        /// Gets transformation (in its casted form) edited by this control
        /// </summary>
        public SearchFilterTransformation CastedTransformation
        {
            get
            {
                return (SearchFilterTransformation)this.GetAction();
            }
        }

        /// <summary>
        /// Fills controls with required information about current transformation
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            // The prevalidation header is shown only while the first input has not been calculated
            // yet.
            WpfUtil.SetVisibility(!this.GetAction().IsFirstInputCalculated, this.lblPrevalidation);

            this.cboColumnName.Initialize(this.GetInputValues(this.CastedTransformation.ColumnName), this.CastedTransformation.ColumnName);

            // always filled combo-boxes must be processed by COMPLETELY initialized ...
            // ... otherwise it would be cleared later (after window is loaded and some method "forced" to initialize its content)
            this.cboSearchType.Initialize<SearchType>(this.CastedTransformation.SearchType);

            // A clone is shown so edits in the editor do not change the transformation before
            // Apply; GetPropertyChangesOverride relies on this to compare old and new values.
            this.SearchString = this.CastedTransformation.SearchString.Clone();

            // In regex mode the check box keeps its default, because the stored flag is not used
            // in that mode.
            if (this.CastedTransformation.SearchType != SearchType.RegEx)
            {
                this.IsCaseSensitive = this.CastedTransformation.IsCaseSensitive;
            }

            this.RemoveMatching = this.CastedTransformation.RemoveMatching;
        }

        /// <summary>
        /// Sets initial keyboard focus on the best place
        /// </summary>
        public override void SetInitialFocus()
        {
            this.cboColumnName.Focus();
        }

        /// <summary>
        /// Adds all changes of edited transformation (only those made by user in property window) to the given list
        /// </summary>
        /// <param name="propertyChanges">List of changes - ready to be used in UndoRedo</param>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (this.ColumnName != this.CastedTransformation.ColumnName)
            {
                propertyChanges.Add(Resources.PROP_NAME_COLUMN_NAME, this.CastedTransformation.ColumnName, this.ColumnName);
            }

            if (this.SearchType != this.CastedTransformation.SearchType)
            {
                propertyChanges.Add(Resources.PROP_NAME_SEARCH_TYPE, this.CastedTransformation.SearchType, this.SearchType);
            }

            // Equals is used rather than != because TypifiedText is an object, and a reference
            // comparison would find a change after every clone.
            if (!this.SearchString.Equals(this.CastedTransformation.SearchString))
            {
                propertyChanges.Add(Resources.PROP_NAME_SEARCH_STRING, this.CastedTransformation.SearchString, this.SearchString);
            }

            // Case sensitivity is not offered in regex mode (the check box is hidden), so a stale
            // check box state must not show up as an undo step.
            if (this.SearchType != SearchType.RegEx && this.IsCaseSensitive != this.CastedTransformation.IsCaseSensitive)
            {
                propertyChanges.Add(Resources.PROP_NAME_IS_CASE_SENSITIVE, this.CastedTransformation.IsCaseSensitive, this.IsCaseSensitive);
            }

            if (this.RemoveMatching != this.CastedTransformation.RemoveMatching)
            {
                propertyChanges.Add(Resources.PROP_NAME_REMOVE_MATCHING, this.CastedTransformation.RemoveMatching, this.RemoveMatching);
            }
        }

        /// <summary>
        /// Saves all changes made by user to edited transformation
        /// </summary>
        public override void Apply()
        {
            this.CastedTransformation.ColumnName = this.ColumnName;
            this.CastedTransformation.SearchType = this.SearchType;
            // Only the type decides whether IsCaseSensitive is used, so the type is set before the
            // branch below reads it.
            this.CastedTransformation.SearchString = this.SearchString;
            
            if (this.CastedTransformation.SearchType != SearchType.RegEx)
            {
                this.CastedTransformation.IsCaseSensitive = this.IsCaseSensitive;
            }
            else
            {
                // In regex mode the flag is always stored as false, whatever the hidden check box
                // holds.
                this.CastedTransformation.IsCaseSensitive = false;
            }

            this.CastedTransformation.RemoveMatching = this.RemoveMatching;
        }

        /// <summary>
        /// Checks that combination of all settings at all tabs provides a valid transformation
        /// </summary>
        /// <returns>True if valid</returns>
        public override bool Validate()
        {
            // The column is checked first, and the first failure stops validation, so only one
            // error is reported at a time.
            if (!this.cboColumnName.ValidateSelection(Resources.PROP_NAME_COLUMN_NAME, null))
            {
                return false;
            }

            if (!this.ctlSearchString.Validate(this.SearchStringFieldName, null))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets name of column affected by this transformation
        /// </summary>
        public string ColumnName
        {
            get
            {
                return this.cboColumnName.SelectedValue;
            }
        }


        /// <summary>
        /// Gets search mode
        /// </summary>
        public SearchType SearchType
        {
            get
            {
                return this.cboSearchType.SelectedEnumValue<SearchType>();
            }
        }

        /// <summary>
        /// Gets or sets remove matching rows mode
        /// </summary>
        public bool RemoveMatching
        {
            get
            {
                // Index 1 of rsMode means drop matching rows and index 0 means keep them; the
                // setter below must use the same mapping.
                return this.rsMode.SelectedIndex == 1;
            }
            set
            {
                this.rsMode.SelectedIndex = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets or sets find strings
        /// </summary>
        private TypifiedText SearchString
        {
            get { return this.ctlSearchString.TypifiedText; }
            set { this.ctlSearchString.TypifiedText = value; }
        }

        /// <summary>
        /// Gets or sets case sensitivity mode
        /// </summary>
        public bool IsCaseSensitive
        {
            get
            {
                // Value assumes IsChecked is never null; a three-state check box left undetermined
                // would throw here.
                return this.chkIsCaseSensitive.IsChecked.Value;
            }
            set
            {
                this.chkIsCaseSensitive.IsChecked = value;
            }
        }

        /// <summary>
        /// Returns name to display adjecent to Typified Text SearchString.
        /// </summary>
        private string SearchStringFieldName
        {
            get
            {
                // The label and validation name follow the mode, so messages say "regexp" in regex
                // mode.
                return this.SearchType != SearchType.RegEx ? Resources.PROP_NAME_SEARCH_STRING : Resources.PROP_NAME_REGEXP;
            }
        }

        /// <summary>
        /// Handler for event SelectionChanged of the control cboSearchType
        /// </summary>
        private void cboSearchType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The label, the check box visibility and the validation are refreshed on each mode
            // change so that the errors match the new mode.
            this.tbSearchString.Text = this.SearchStringFieldName;

            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.SearchType != SearchType.RegEx, this.chkIsCaseSensitive);

            // The saved text is swapped in only for plain text values; any other TypifiedText type
            // is left as it is, and a null value is skipped.
            if (this.ctlSearchString.TypifiedText != null && this.ctlSearchString.TypifiedText.Type == TypifiedTextType.TextTypeSelection)
            {
                if (this.SearchType == SearchType.RegEx)
                {
                    // Entering regex mode restores the last pattern typed in regex mode, so
                    // switching modes back and forth does not mix a plain search text with a
                    // regular expression.
                    this.ctlSearchString.TypifiedText.Value = this._regExp;
                }
                else
                {
                    this.ctlSearchString.TypifiedText.Value = this._searchString;
                }

                this.ctlSearchString.Reload();
            }

            // Validation runs again because SearchStringFieldName, and possibly the text, have
            // just changed.
            this.GetContext().ValidateWithinWindow();
        }

        /// <summary>
        /// Handler for event ValueChanged of the control ctlSearchString
        /// </summary>
        private void ctlSearchString_ValueChanged(object sender, EventArgs e)
        {
            // The typed text is saved under the current mode, so each mode keeps its own last
            // value for the swap in cboSearchType_SelectionChanged.
            if (this.SearchType == SearchType.RegEx)
            {
                this._regExp = this.ctlSearchString.TypifiedText.Value;
            }
            else
            {
                this._searchString = this.ctlSearchString.TypifiedText.Value;
            }
        }
    }
}
