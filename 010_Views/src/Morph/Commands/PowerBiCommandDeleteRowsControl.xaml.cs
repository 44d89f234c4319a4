/*
 * Edits a Power BI delete-rows command: a workspace definition, a dataset name, a table name, and
 * what to do when the dataset or table is not found. ShowProperties loads the command into the
 * controls, GetPropertyChanges collects the differences, and Apply writes them back. The workspace
 * part is handed to ctlWorkspaceDefinition for both collecting and applying. The dataset and table
 * controls depend on the workspace through lambdas set in the constructor, and PropertyChanged
 * handlers refresh them when the workspace or the dataset changes.
 */
using System;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for PowerBiCommandDeleteRowsControl.xaml
    /// </summary>
    internal partial class PowerBiCommandDeleteRowsControl
    {
        public PowerBiCommandDeleteRowsControl(PowerBiCommandDeleteRows command)
            : base(command)
        {
            InitializeComponent();

            // These lambdas run only when the child controls call them, so the dataset and table
            // controls see the current workspace and dataset, not their state at construction.
            ctlDatasetName.SetCanSelect(() => ctlWorkspaceDefinition.IsValid());
            ctlDatasetName.SetLabelProvider(() => ctlWorkspaceDefinition.GetWorkspaceName());
            ctlTableName.SetIsAuthorized(() => ctlWorkspaceDefinition.IsValid());
            ctlTableName.SetDatasetName(() => ctlDatasetName.GetSelectedText());
            // A null DatasetName counts as having no dataset.
            ctlTableName.SetHasDataset(() => DatasetName?.HasValue ?? false);
            ctlTableName.SetWorkspaceId(() => ctlWorkspaceDefinition.GetWorkspaceName());

            // Both not-found properties cast SelectedIndex to these enums, so each selector's
            // order must match its enum's numeric values.
            rsDatasetNotFoundOption.SetEnumOptionsExcept<PowerBiDatasetNotFoundOption>(null);
            rsTableNotFoundOption.SetEnumOptionsExcept<PowerBiTableNotFoundOption>(null);
        }

        public PowerBiCommandDeleteRows CastedCommand => (PowerBiCommandDeleteRows)GetCommand();

        public override void ShowProperties()
        {
            // Unlike the two names, the workspace definition is passed without Clone; its edits
            // come back through CollectChanges and ApplyToDefinition, not through this property.
            WorkspaceDefinition = CastedCommand.WorkspaceDefinition;
            DatasetName = CastedCommand.DatasetName.Clone();
            DatasetNotFoundOption = CastedCommand.DatasetNotFoundOption;
            TableName = CastedCommand.TableName.Clone();
            TableNotFoundOption = CastedCommand.TableNotFoundOption;
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // The workspace control adds its own changes first; each check below adds a
            // name/old/new entry only when the value differs.
            ctlWorkspaceDefinition.CollectChanges(propertyChanges);

            if (!DatasetName.Equals(CastedCommand.DatasetName))
            {
                propertyChanges.AddItem(CastedCommand, "DatasetName", CastedCommand.DatasetName, DatasetName);
            }

            if (DatasetNotFoundOption != CastedCommand.DatasetNotFoundOption)
            {
                propertyChanges.AddItem(CastedCommand, "DatasetNotFoundOption", CastedCommand.DatasetNotFoundOption, DatasetNotFoundOption);
            }

            if (!TableName.Equals(CastedCommand.TableName))
            {
                propertyChanges.AddItem(CastedCommand, "TableName", CastedCommand.TableName, TableName);
            }

            if (TableNotFoundOption != CastedCommand.TableNotFoundOption)
            {
                propertyChanges.AddItem(CastedCommand, "TableNotFoundOption", CastedCommand.TableNotFoundOption, TableNotFoundOption);
            }
        }

        public override void Apply()
        {
            // The workspace control applies its own state before the four remaining values are
            // assigned, whether they changed or not.
            ctlWorkspaceDefinition.ApplyToDefinition();

            CastedCommand.DatasetName = DatasetName;
            CastedCommand.DatasetNotFoundOption = DatasetNotFoundOption;
            CastedCommand.TableName = TableName;
            CastedCommand.TableNotFoundOption = TableNotFoundOption;
        }

        public override void SetDataConnector(PowerBiDataConnector dataConnector)
        {
            // The same connector goes to all three child controls, so they all query through it.
            ctlWorkspaceDefinition.DataConnector = dataConnector;
            ctlDatasetName.DataConnector = dataConnector;
            ctlTableName.DataConnector = dataConnector;
        }

        public override void SetMetaDataset(MetaDataset mds)
        {
            // The metadataset is handed to each child control in turn.
            ctlWorkspaceDefinition.SetMetaDataset(mds);
            ctlDatasetName.SetMetaDataset(mds);
            ctlTableName.SetMetaDataset(mds);
        }

        public override void CancelAsync()
        {
            // On cancellation each child reloads its data: the workspaces, the dataset and the
            // table preview.
            ctlWorkspaceDefinition.ReloadWorkspaces();
            ctlDatasetName.ReloadDataset();
            ctlTableName.ReloadPreview();
        }

        private void ctlWorkspaceDefinition_PropertyChanged(Object sender, EventArgs e)
        {
            // A workspace change affects both dependants: the dataset selection button state and
            // the table control's connector state.
            ctlDatasetName.UpdateButtonState();
            ctlTableName.RefreshConnectorState();
        }

        private void ctlDatasetName_PropertyChanged(Object sender, EventArgs e)
        {
            // A dataset change only affects the table control, which reads the dataset name
            // through the lambdas set in the constructor.
            ctlTableName.RefreshConnectorState();
        }

        private PowerBiWorkspaceDefinition WorkspaceDefinition
        {
            get { return ctlWorkspaceDefinition.GetWorkspaceDefinition(); }
            set { ctlWorkspaceDefinition.SetWorkspaceDefinition(value); }
        }

        private TypifiedText DatasetName
        {
            get { return ctlDatasetName.GetTypifiedText(); }
            set { ctlDatasetName.SetTypifiedText(value); }
        }

        private PowerBiDatasetNotFoundOption DatasetNotFoundOption
        {
            get { return (PowerBiDatasetNotFoundOption)rsDatasetNotFoundOption.SelectedIndex; }
            set { rsDatasetNotFoundOption.SelectedIndex = (int)value; }
        }

        private TypifiedText TableName
        {
            get { return ctlTableName.GetTypifiedText(); }
            set { ctlTableName.SetTypifiedText(value); }
        }

        private PowerBiTableNotFoundOption TableNotFoundOption
        {
            get { return (PowerBiTableNotFoundOption)rsTableNotFoundOption.SelectedIndex; }
            set { rsTableNotFoundOption.SelectedIndex = (int)value; }
        }
    }
}
