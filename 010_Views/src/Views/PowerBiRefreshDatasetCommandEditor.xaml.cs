/*
 * Edits a Power BI dataset refresh command made of a workspace, a dataset name and a refresh
 * notify option. WorkspacePicker holds the workspace and both records and applies its own changes.
 * The dataset field consults the picker through delegates set in the constructor: it allows
 * selection only while the workspace is valid and takes its label from the workspace name.
 * SetDataConnector and SetMetaDataset pass the same value to both controls, and a workspace change
 * refreshes the dataset field's button state.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace Views;

/// <summary>
/// Interaction logic for PowerBiRefreshDatasetCommandEditor.xaml
/// </summary>
internal sealed partial class PowerBiRefreshDatasetCommandEditor
{
    public PowerBiRefreshDatasetCommandEditor(PowerBiCommandRefreshDataset command)
        : base(command)
    {
        InitializeComponent();
        // Both delegates are evaluated later, each time the field asks, so they reflect the
        // picker's state at that moment rather than at construction.
        DatasetNameField.SetCanSelect(CanSelectDataset);
        DatasetNameField.SetLabelProvider(GetDatasetLabel);
    }

    public PowerBiCommandRefreshDataset RefreshCommand()
    {
        return (PowerBiCommandRefreshDataset) GetCommand();
    }

    public override void ShowProperties()
    {
        SetWorkspaceDefinition(RefreshCommand().WorkspaceDefinition);
        SetDatasetName(RefreshCommand().DatasetName.Clone());
        SetRefreshNotifyOption(RefreshCommand().RefreshNotifyOption);
    }

    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        // Workspace changes are recorded by the picker itself, not compared here.
        WorkspacePicker.CollectChanges(propertyChanges);

        if (!GetDatasetName().Equals(RefreshCommand().DatasetName))
        {
            // The change's property label is read from the string table by its numeric id.
            propertyChanges.AddItem(RefreshCommand(), StringTable.GetString(548609788),
                RefreshCommand().DatasetName, GetDatasetName());
        }

        if (GetRefreshNotifyOption() != RefreshCommand().RefreshNotifyOption)
        {
            propertyChanges.AddItem(RefreshCommand(), StringTable.GetString(548554269),
                RefreshCommand().RefreshNotifyOption, GetRefreshNotifyOption());
        }
    }

    public override void Apply()
    {
        // The picker applies the workspace to the definition it received in ShowProperties; this
        // method does not assign WorkspaceDefinition itself.
        WorkspacePicker.ApplyToDefinition();
        RefreshCommand().DatasetName = GetDatasetName();
        RefreshCommand().RefreshNotifyOption = GetRefreshNotifyOption();
    }

    public override void SetDataConnector(PowerBiDataConnector dataConnector)
    {
        WorkspacePicker.DataConnector = dataConnector;
        DatasetNameField.DataConnector = dataConnector;
    }

    public override void SetMetaDataset(MetaDataset metaDataset)
    {
        WorkspacePicker.SetMetaDataset(metaDataset);
        DatasetNameField.SetMetaDataset(metaDataset);
    }

    /// <summary>
    /// Cancelling makes both controls reload their lists from the connector.
    /// </summary>
    public override void CancelAsync()
    {
        WorkspacePicker.ReloadWorkspaces();
        DatasetNameField.ReloadDataset();
    }

    /// <summary>
    /// Keeps the dataset button's enabled state in step with CanSelectDataset after the workspace
    /// changes.
    /// </summary>
    private void OnWorkspaceChanged(object sender, EventArgs e)
    {
        DatasetNameField.UpdateButtonState();
    }

    private PowerBiWorkspaceDefinition GetWorkspaceDefinition()
    {
        return WorkspacePicker.GetWorkspaceDefinition();
    }

    private void SetWorkspaceDefinition(PowerBiWorkspaceDefinition workspaceDefinition)
    {
        WorkspacePicker.SetWorkspaceDefinition(workspaceDefinition);
    }

    private TypifiedText GetDatasetName()
    {
        return DatasetNameField.GetTypifiedText();
    }

    private void SetDatasetName(TypifiedText datasetName)
    {
        DatasetNameField.SetTypifiedText(datasetName);
    }

    private PowerBiDatasetRefreshNotifyOption GetRefreshNotifyOption()
    {
        return RefreshNotifyComboBox.SelectedEnumValue<PowerBiDatasetRefreshNotifyOption>();
    }

    private void SetRefreshNotifyOption(PowerBiDatasetRefreshNotifyOption refreshNotifyOption)
    {
        // The combo box is filled from the enum with the command's current value selected.
        RefreshNotifyComboBox.Initialize<PowerBiDatasetRefreshNotifyOption>(refreshNotifyOption, null);
    }

    private bool CanSelectDataset()
    {
        return WorkspacePicker.IsValid();
    }

    private string GetDatasetLabel()
    {
        return WorkspacePicker.GetWorkspaceName();
    }
}
