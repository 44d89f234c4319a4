/*
 * Edits an either-table action's other table and priority flag. ShowPropertiesOverride loads the
 * stored values into the table chooser and the mode list, and GetPropertyChangesOverride reports
 * what differs. Validate checks the selection, and Apply writes both settings back through the
 * OtherTable and PrimaryPriority properties.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System.Windows;

namespace Morph.Controls.Transformations
{
    internal partial class EitherTableActionControl
    {
        public EitherTableActionControl()
        {
            InitializeComponent();
        }

        public EitherTableAction CastedTransformation
        {
            get { return (EitherTableAction)Action; }
        }

        public override void ShowPropertiesOverride()
        {
            WpfUtil.SetVisibility(GetModule().Tables.Count == 1, new UIElement[] { lblPrevalidation });
            // When a table name is stored but no table object is resolved, the chooser loads by
            // that name. Otherwise it loads with the table object, which may be null.
            if (!string.IsNullOrEmpty(CastedTransformation.TableName) && CastedTransformation.OtherTable is null)
            {
                cboOtherTable.LoadTables(GetModule().Tables, CastedTransformation.TableName, CastedTransformation.Table, true, null);
            }
            else
            {
                cboOtherTable.LoadTables(GetModule().Tables, CastedTransformation.OtherTable, CastedTransformation.Table, null);
            }
            PrimaryPriority = CastedTransformation.PrimaryPriority;
        }

        public override void SetInitialFocus()
        {
            cboOtherTable.FocusDropDown();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // A new other table also records a name change, from the stored TableName to the
            // selected table's Name. This second entry is added only when a table is selected.
            if (!ReferenceEquals(OtherTable, CastedTransformation.OtherTable))
            {
                propertyChanges.Add(ResourceStrings.Lookup(1419641333), CastedTransformation.OtherTable, OtherTable);
                if (!(OtherTable is null))
                {
                    propertyChanges.Add(ResourceStrings.Lookup(1419650679), CastedTransformation.TableName, ((ModelObject)OtherTable).Name);
                }
            }
            if (PrimaryPriority != CastedTransformation.PrimaryPriority)
            {
                propertyChanges.Add(ResourceStrings.Lookup(1419641220), CastedTransformation.PrimaryPriority, PrimaryPriority);
            }
        }

        public override void Apply()
        {
            CastedTransformation.OtherTable = OtherTable;
            CastedTransformation.PrimaryPriority = PrimaryPriority;
        }

        public override bool Validate()
        {
            // The dependency check runs only after a selection has been ensured and a table is
            // resolved.
            if (!cboOtherTable.EnsureSelected(ResourceStrings.Lookup(1419641246), null))
            {
                return false;
            }
            if (!(OtherTable is null) && !ValidationHelper.ValidateTableDependency(Action, OtherTable, cboOtherTable, ResourceStrings.Lookup(1419641260)))
            {
                return false;
            }
            return true;
        }

        private Table OtherTable
        {
            get { return cboOtherTable.GetSelectedTable(); }
        }

        private bool PrimaryPriority
        {
            // Radio index 0 maps to true; any other index maps to false.
            get { return rsMode.SelectedIndex == 0; }
            set { rsMode.SelectedIndex = value ? 0 : 1; }
        }
    }
}
