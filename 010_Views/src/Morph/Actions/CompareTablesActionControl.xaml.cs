using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Specialist Control of action compareTables.
    /// </summary>
    internal partial class CompareTablesActionControl
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public CompareTablesActionControl()
        {
            InitializeComponent();
        }

        public CompareTablesAction CastedAction
        {
            get { return (CompareTablesAction) Action; }
        }

        #region Overrides of ActionEditorBase

        /// <summary>
        /// Overriden method to show properties. The method will be called
        /// after the set of the action with the actionControl
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            lblPrevalidation.Text = string.Format(Localize(@"PrevalidationFormatTableName"), GetModule().TypeName);
            // The prevalidation note is shown only when the module has exactly one table.
            WpfUtil.SetVisibility(GetModule().Tables.Count == 1, lblPrevalidation);

            // An action that has a TableName but no OtherTable object is loaded by its name; in
            // every other case the stored OtherTable is selected.
            if (!string.IsNullOrEmpty(CastedAction.TableName) && CastedAction.OtherTable == null)  // Old version (without OtherTable)
            {
                cboOtherTable.LoadTables(GetModule().Tables, CastedAction.TableName, Action.Table, true, null);
            }
            else
            {
                cboOtherTable.LoadTables(GetModule().Tables, CastedAction.OtherTable, Action.Table, null);
            }
        }

        /// <summary>
        /// Set the initial focus.
        /// </summary>
        public override void SetInitialFocus()
        {
            cboOtherTable.FocusDropDown();
        }

        /// <summary>
        /// Collect changes.
        /// </summary>
        /// <param name="propertyChanges">Changes collected here.</param>
        public override void GetPropertyChangesOverride( NamedItemCollection propertyChanges )
        {
            // Tables are compared by reference, so a different object with the same name still
            // counts as a change.
            if (!ReferenceEquals(OtherTable, CastedAction.OtherTable))
            {
                propertyChanges.AddItem( @"OtherTable", CastedAction.OtherTable, OtherTable );
                // TableName is recorded only when a table is selected; clearing the selection
                // records OtherTable alone and leaves TableName as it was.
                if (OtherTable != null)
                {
                    propertyChanges.AddItem(@"TableName", CastedAction.TableName, OtherTable.Name);
                }
            }
        }

        /// <summary>
        /// Apply modifications to action. 
        /// </summary>
        public override void Apply()
        {
            // Only OtherTable is assigned here, even though GetPropertyChangesOverride can also
            // record TableName.
            CastedAction.OtherTable = OtherTable;
        }
        #endregion

        private Table OtherTable
        {
            get { return cboOtherTable.GetSelectedTable(); }
        }
    }
}
