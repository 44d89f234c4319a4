/*
 * Edits an action that lists the contents of a folder, using the same cycle as the other action
 * editors. ShowPropertiesOverride loads the action into the controls, GetPropertyChangesOverride
 * records differences, Validate checks the inputs, and Apply writes the values back. Scan depth
 * and the ignore-errors flag matter only when subfolder scanning is on. Only then are they shown,
 * compared, validated and applied; otherwise the action keeps its stored values.
 */
using System;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class FolderListActionControl : ActionEditorBase
    {
        public FolderListActionControl()
        {
            InitializeComponent();
        }

        public FolderListAction CastedTransformation
        {
            get { return (FolderListAction)Action; }
        }

        public override void ShowPropertiesOverride()
        {
            this.FolderPath = CastedTransformation.FolderPath.Clone();
            // Ticks the action's columns in the column list; the Columns property later rebuilds a
            // collection from whatever is ticked.
            this.ctlColumns.SetCheckedItems<FolderColumn, FolderColumnCollection>(CastedTransformation.Columns, null);
            this.ScanSubfolders = CastedTransformation.ScanSubfolders;
            this.ScanDepth = CastedTransformation.ScanDepth.Clone();
            this.IgnoreScanErrors = CastedTransformation.IgnoreScanErrors;

            // Visibility is computed once after loading, so the depth controls start hidden or
            // shown to match the loaded ScanSubfolders.
            this.SetVisibilityOfControls();
        }

        public override void SetInitialFocus()
        {
            this.ctlFolderPath.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!this.FolderPath.Equals(CastedTransformation.FolderPath))
            {
                propertyChanges.Add(nameof(CastedTransformation.FolderPath), CastedTransformation.FolderPath, this.FolderPath);
            }

            // SequenceEqual is order-sensitive, so the same columns in a different order count as
            // a change.
            if (!CastedTransformation.Columns.SequenceEqual(this.Columns))
            {
                propertyChanges.Add(nameof(CastedTransformation.Columns), CastedTransformation.Columns, this.Columns);
            }

            if (this.ScanSubfolders != CastedTransformation.ScanSubfolders)
            {
                propertyChanges.Add(nameof(CastedTransformation.ScanSubfolders), CastedTransformation.ScanSubfolders, this.ScanSubfolders);
            }

            // When scanning is off, only the ScanSubfolders change itself can be recorded; edits
            // to depth or ignore-errors are not reported.
            if (this.ScanSubfolders == true)
            {
                if (!this.ScanDepth.Equals(CastedTransformation.ScanDepth))
                {
                    propertyChanges.Add(nameof(CastedTransformation.ScanDepth), CastedTransformation.ScanDepth, this.ScanDepth);
                }

                if (this.IgnoreScanErrors != CastedTransformation.IgnoreScanErrors)
                {
                    propertyChanges.Add(nameof(CastedTransformation.IgnoreScanErrors), CastedTransformation.IgnoreScanErrors, this.IgnoreScanErrors);
                }
            }
        }

        public override void Apply()
        {
            CastedTransformation.FolderPath = FolderPath;
            CastedTransformation.Columns = Columns;
            CastedTransformation.ScanSubfolders = this.ScanSubfolders;

            // With scanning off, the stored ScanDepth and IgnoreScanErrors are left untouched, so
            // turning scanning on again later restores them in the editor.
            if (this.ScanSubfolders == true)
            {
                CastedTransformation.ScanDepth = this.ScanDepth;
                CastedTransformation.IgnoreScanErrors = this.IgnoreScanErrors;
            }
        }

        public override bool Validate()
        {
            // Checks stop at the first failure, and the depth control is checked only while it is
            // visible, that is, while scanning is on.
            if(!ctlFolderPath.Validate("FolderPath", null))
            {
                return false;
            }

            if (!ctlColumns.Validate("Columns"))
            {
                return false;
            }

            if ((this.ScanSubfolders == true) && !numScanDepth.Validate("ScanDepth", null))
            {
                return false;
            }
            
            return true;
        }

        private void SetVisibilityOfControls()
        {
            WpfUtil.SetVisibility(this.ScanSubfolders, tbScanDepth, numScanDepth, chkIgnoreScanErrors);

            Container.Resize();
        }

        /// <summary>
        /// Bound to both the checked and unchecked events, so the depth controls follow the box in
        /// both directions.
        /// </summary>
        private void chkScanSubfolders_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetVisibilityOfControls();
        }

        #region Property Handling
        private TypifiedPath FolderPath
        {
            get { return ctlFolderPath.TypifiedPath; }
            set { ctlFolderPath.TypifiedPath = value; }
        }

        private FolderColumnCollection Columns
        {
            // Each read builds a new collection from the ticked descriptions instead of returning
            // a stored one.
            get { return ctlColumns.FromDescriptions<FolderColumn, FolderColumnCollection>(); }
        }

        private bool ScanSubfolders
        {
            // IsChecked.Value throws InvalidOperationException if the check box is ever in the
            // null state.
            get { return chkScanSubfolders.IsChecked.Value; }
            set { chkScanSubfolders.IsChecked = value; }
        }

        private TypifiedNumber ScanDepth
        {
            get { return numScanDepth.TypifiedNumber; }
            set { numScanDepth.TypifiedNumber = value; }
        }

        private bool IgnoreScanErrors
        {
            get { return chkIgnoreScanErrors.IsChecked.Value; }
            set { chkIgnoreScanErrors.IsChecked = value; }
        }
        #endregion
    }
}
