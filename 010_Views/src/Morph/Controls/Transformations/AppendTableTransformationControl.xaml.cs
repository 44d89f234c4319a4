/*
 * Edits an append transformation: the table whose rows are appended and whether they go at the top
 * or the bottom. ShowPropertiesOverride fills the table combo and the position selector from the
 * action. GetPropertyChangesOverride and Apply read those controls back, and Validate checks the
 * selection.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for AppendTableTransformationControl.xaml
    /// </summary>
    internal partial class AppendTableTransformationControl : ActionEditorBase
    {
        public AppendTableTransformationControl()
        {
            InitializeComponent();
        }


        public AppendTableTransformation CastedTransformation
        {
            get { return (AppendTableTransformation)GetAction(); }
        }


        public override void ShowPropertiesOverride()
        {
            // The prevalidation label is shown only when the project holds exactly one table.
            WpfUtil.SetVisibility(
                GetProject().Tables.Count == 1,
                this.lblPrevalidation);

            // A stored name with no resolved table starts the combo on a new table of that name;
            // otherwise the combo lists the project's tables with the current one selected.
            if (!string.IsNullOrEmpty(CastedTransformation.AppendTableName) && CastedTransformation.AppendTable == null)
            {
            	this.cboAppendTable.BeginNewTable(GetProject().Tables, CastedTransformation.AppendTableName, ((ActionBase)CastedTransformation).Table, true, null);
			}
            else
            {
            	this.cboAppendTable.LoadTables(GetProject().Tables, CastedTransformation.AppendTable, ((ActionBase)CastedTransformation).Table, null);
			}

            Position = CastedTransformation.Position;
        }


        public override void SetInitialFocus()
        {
            this.cboAppendTable.SetInitialFocus();
        }


        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (AppendTable != CastedTransformation.AppendTable)
            {
                propertyChanges.Add("appendTable", CastedTransformation.AppendTable, AppendTable);

                // The name is listed only when a table is selected, taken from the new table's
                // Name.
                if (AppendTable != null)
                {
                    propertyChanges.Add("appendTableName", CastedTransformation.AppendTableName, AppendTable.Name);
                }
            }

            if (Position != CastedTransformation.Position)
            {
                propertyChanges.Add("appendPosition", CastedTransformation.Position, Position);
            }
        }


        public override void Apply()
        {
            CastedTransformation.AppendTable = AppendTable;
            CastedTransformation.Position = Position;
        }


        public override bool Validate()
        {
            if (!this.cboAppendTable.Validate(Captions.CaptionAppendTransformationMustSpecifyATable, null))
                return false;

            // Record structures are compared only once the combo holds a table and its own check
            // has passed.
            if (AppendTable != null && !ValidationHelper.ValidateRecordStructures(CastedTransformation, AppendTable, cboAppendTable, Captions.CaptionTables))
                return false;

            return true;
        }


        private Table AppendTable
        {
            get { return this.cboAppendTable.GetSelectedTable(); }
        }


        private AppendPosition Position
        {
            // Index 0 maps to Top, and any other index maps to Bottom, including -1 when nothing
            // is selected.
            get { return this.rsPosition.SelectedIndex == 0 ? AppendPosition.Top : AppendPosition.Bottom; }
            set { this.rsPosition.SelectedIndex = value == AppendPosition.Top ? 0 : 1; }
        }
    }
}
