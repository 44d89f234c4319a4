/*
 * Edits a metadata action through five check boxes, each mapping one-to-one to a boolean flag on
 * MetadataAction. The flags choose which items are calculated: total rows, total columns, column
 * names, vocabulary symbol count, and whether vocabularies are exact. ShowPropertiesOverride
 * copies the flags into the boxes, GetPropertyChangesOverride records each differing flag, and
 * Apply copies all of them back.
 */
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>Form with controls for calculation of column metadata</summary>
    internal partial class MetadataActionControl : ActionEditorBase
    {
        /// <summary>Constructor</summary>
        public MetadataActionControl()
        {
            // Creates the check boxes that the flag properties read and write.
            InitializeComponent();
        }

        #region Public properties

        /// <summary>Castet transformation</summary>
        public MetadataAction CastedTransformation => (MetadataAction)Action;

        #endregion

        #region Public methods

        /// <summary>Shows properties of transformation in form</summary>
        public override void ShowPropertiesOverride()
        {
            // Each flag is copied straight into its check box. SetAvailabilityOfControls has an
            // empty body, so the call changes nothing.
            TotalRows = CastedTransformation.TotalRows;
            TotalColumns = CastedTransformation.TotalColumns;
            ColumnNames = CastedTransformation.ColumnNames;
            VocabularySymbolCount = CastedTransformation.VocabularySymbolCount;
            IsVocabularyExact = CastedTransformation.IsVocabularyExact;
            SetAvailabilityOfControls();
        }

        /// <summary>Sets initial focus in form</summary>
        public override void SetInitialFocus()
        {
            // Focus goes to the first check box.
            chkTotalRows.Focus();
        }

        /// <summary>Applies states of controls to transformation</summary>
        public override void Apply()
        {
            // All five flags are written unconditionally, whether or not the user changed them.
            CastedTransformation.TotalRows = TotalRows;
            CastedTransformation.TotalColumns = TotalColumns;
            CastedTransformation.ColumnNames = ColumnNames;
            CastedTransformation.VocabularySymbolCount = VocabularySymbolCount;
            CastedTransformation.IsVocabularyExact = IsVocabularyExact;
        }
        
        /// <summary>Gets changes of properties made in form</summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Each flag is compared independently, so only flags that differ produce an entry.
            // nameof keeps each change key identical to its MetadataAction property name.
            if (TotalRows != CastedTransformation.TotalRows)
                propertyChanges.SetChange(nameof(MetadataAction.TotalRows), CastedTransformation.TotalRows, TotalRows);
            if (TotalColumns != CastedTransformation.TotalColumns)
                propertyChanges.SetChange(nameof(MetadataAction.TotalColumns), CastedTransformation.TotalColumns, TotalColumns);
            if (ColumnNames != CastedTransformation.ColumnNames)
                propertyChanges.SetChange(nameof(MetadataAction.ColumnNames), CastedTransformation.ColumnNames, ColumnNames);
            if (VocabularySymbolCount != CastedTransformation.VocabularySymbolCount)
                propertyChanges.SetChange(nameof(MetadataAction.VocabularySymbolCount), CastedTransformation.VocabularySymbolCount,
                    VocabularySymbolCount);
            if (IsVocabularyExact != CastedTransformation.IsVocabularyExact)
                propertyChanges.SetChange(nameof(MetadataAction.IsVocabularyExact), CastedTransformation.IsVocabularyExact, IsVocabularyExact);
        }

        #endregion
        #region Helper methods

        /// <summary>Sets availability of controls</summary>
        void SetAvailabilityOfControls()
        {
        }

        #region Control tags

        /// <summary>Gets or sets calculation of total rows</summary>
        bool TotalRows { get { return (bool)chkTotalRows.IsChecked; } set { chkTotalRows.IsChecked = value; } }

        /// <summary>Gets or sets calculation of total columns</summary>
        bool TotalColumns { get { return (bool)chkTotalColumns.IsChecked; } set { chkTotalColumns.IsChecked = value; } }

        /// <summary>Gets or sets calculation of column names</summary>
        bool ColumnNames { get { return (bool)chkColumnNames.IsChecked; } set { chkColumnNames.IsChecked = value; } }

        /// <summary>Gets or sets calculation of vocabularies</summary>
        bool VocabularySymbolCount { get { return (bool)chkVocabularySymbolCount.IsChecked; } 
            // Like the other flags, the getter casts the nullable IsChecked to bool, so it expects
            // the box never to hold an indeterminate null state, which would make the cast throw.
            set { chkVocabularySymbolCount.IsChecked = value; } }

        /// <summary>Gets or sets calculation of is-vocabulary-exact</summary>
        bool IsVocabularyExact { get { return (bool)chkIsVocabularyExact.IsChecked; } 
            // The setter assigns a plain bool, so the box is always set to checked or unchecked.
            set { chkIsVocabularyExact.IsChecked = value; } }

        #endregion

        #endregion
    }
}
