/*
 * Editor page for a Salesforce update command. Three combo boxes for update mode, error handling
 * and mapping mode are filled from enums, and their SelectedIndex is cast straight to and from
 * enum values. This means item order must match the enum's numeric values. LoadFromCommand fills
 * the controls, CollectChanges records each difference, and ApplyChanges writes the values back.
 * Column mappings are compared, recorded and written only in Explicit mapping mode, and the
 * mapping editor is visible only in that mode.
 */
namespace Editors
{
using Morph.CSContracts.Util;
using System;
using System.Linq;

internal sealed partial class SalesforceUpdatePage : CommandEditorBase3 {
    
    public SalesforceUpdatePage(Morph.CSContracts.Commands.SalesforceCommandBase e) : 
            base(e) {
      InitializeComponent();
      // The getters and setters below cast SelectedIndex to these enums, so index n is read as the
      // enum value n.
      UpdateModeBox.LoadModes<Morph.CSContracts.SalesforceUpdateMode>();
      ErrorHandlingBox.LoadModes<Morph.CSContracts.SalesforceUpdateErrorHandlingOption>();
    }
    
    public Morph.CSContracts.Commands.SalesforceCommandUpdate GetCommand() {
      return ((Morph.CSContracts.Commands.SalesforceCommandUpdate)(GetBaseCommand()));
    }
    
    public override void LoadFromCommand() {
      // Choices come from the first input's headings, flattened with the saved record id column
      // name passed in.
      RecordIdsList.ListColumns(ActionHelpers.FlattenHeadings(Action.FirstInput, GetCommand().RecordIdsColumnName), GetCommand().RecordIdsColumnName, false);
      SetUpdateMode(GetCommand().Mode);
      SetErrorHandlingOption(GetCommand().ErrorHandlingOption);
      SetColumnMappingMode(GetCommand().ColumnMappingMode);
      // Mappings are loaded into the editor whatever the mode; UpdateMappingVisibility then
      // decides whether it is shown.
      MappingEditor.SetColumnMappingInputs(GetCommand().ColumnMappings, GetMappingTargets());
      UpdateMappingVisibility();
    }
    
    public override void CollectChanges(ChangeRecorder recorder) {
      if ((GetRecordIdsColumnName() != GetCommand().RecordIdsColumnName)) {
        recorder.RecordSaveChange(GetCommand(), StringTable.Get(1647233384), GetCommand().RecordIdsColumnName, GetRecordIdsColumnName());
      }
      if ((GetUpdateMode() != GetCommand().Mode)) {
        recorder.RecordSaveChange(GetCommand(), StringTable.Get(1647303080), GetCommand().Mode, GetUpdateMode());
      }
      if ((GetErrorHandlingOption() != GetCommand().ErrorHandlingOption)) {
        recorder.RecordSaveChange(GetCommand(), StringTable.Get(1647310908), GetCommand().ErrorHandlingOption, GetErrorHandlingOption());
      }
      if ((GetColumnMappingMode() != GetCommand().ColumnMappingMode)) {
        recorder.RecordSaveChange(GetCommand(), StringTable.Get(1647302680), GetCommand().ColumnMappingMode, GetColumnMappingMode());
      }
      // In any mode other than Explicit the mappings are not compared. Where compared, the
      // NamePairComparer decides equality pair by pair.
      if (((GetColumnMappingMode() == Morph.CSContracts.ExportDbColumnMappingMode.Explicit) 
                  && !MappingEditor.GetCurrentMappings().SequenceEqual(GetCommand().ColumnMappings, new Morph.CSContracts.Actions.NamePairComparer()))) {
        recorder.RecordSaveChange(GetCommand(), StringTable.Get(1647302688), GetCommand().ColumnMappings, MappingEditor.GetCurrentMappings());
      }
    }
    
    public override void ApplyChanges() {
      GetCommand().RecordIdsColumnName = GetRecordIdsColumnName();
      GetCommand().ColumnMappingMode = GetColumnMappingMode();
      // Outside Explicit mode the command's existing ColumnMappings are left as they were.
      if ((GetColumnMappingMode() == Morph.CSContracts.ExportDbColumnMappingMode.Explicit)) {
        GetCommand().ColumnMappings = MappingEditor.GetCurrentMappings();
      }
      GetCommand().Mode = GetUpdateMode();
      GetCommand().ErrorHandlingOption = GetErrorHandlingOption();
    }
    
    public override bool Validate() {
      // On failure, each check runs ShowMainTab so the offending control is on the visible tab.
      if (!RecordIdsList.IsValidSelection(StringTable.Get(1647233398), new System.Action(ShowMainTab))) {
        return false;
      }
      if (((GetColumnMappingMode() == Morph.CSContracts.ExportDbColumnMappingMode.Explicit) 
                  && !MappingEditor.IsValid(new System.Action(ShowMainTab)))) {
        return false;
      }
      return true;

    }
    
    public override void SetTypifiedText(Morph.CSContracts.TypifiedText e) {
      // Typified text given to the page is forwarded to the mapping editor as a drag-over.
      MappingEditor.ProcessDragOver(e);
    }
    
    public override void SetObjectExplorer(Morph.DataDrivers.Salesforce.SalesforceObjectExplorer e) {
      MappingEditor.ProcessMoreColumnsReceived(e);
    }
    
    private void ShowMainTab() {
      SettingsTabs.SelectedItem = MainTab;
    }

    private void UpdateMappingVisibility()
    {
      WpfUtil.SetVisibility(GetColumnMappingMode() == Morph.CSContracts.ExportDbColumnMappingMode.Explicit, this.MappingEditor);
      // Input columns are refreshed after every visibility change of the mapping editor.
      Gui().UpdateInputColumns();
    }

    private void OnMappingModeChanged(object s, Morph.CSContracts.StringEventArgs e) {
      UpdateMappingVisibility();
    }
    
    private string GetRecordIdsColumnName() {
      return RecordIdsList.SelectedValue;
    }
    
    private Morph.CSContracts.ExportDbColumnMappingMode GetColumnMappingMode() {
      // The enum value equals the index; for example, index 1 gives the value 1 of
      // ExportDbColumnMappingMode.
      return ((Morph.CSContracts.ExportDbColumnMappingMode)(MappingModeBox.SelectedIndex));
    }
    
    private void SetColumnMappingMode(Morph.CSContracts.ExportDbColumnMappingMode value) {
      this.MappingModeBox.SelectedIndex = ((int)(value));
    }
    
    private Morph.CSContracts.SalesforceUpdateMode GetUpdateMode() {
      return ((Morph.CSContracts.SalesforceUpdateMode)(UpdateModeBox.SelectedIndex));
    }
    
    private void SetUpdateMode(Morph.CSContracts.SalesforceUpdateMode value) {
      this.UpdateModeBox.SelectedIndex = ((int)(value));
    }
    
    private Morph.CSContracts.SalesforceUpdateErrorHandlingOption GetErrorHandlingOption() {
      return ((Morph.CSContracts.SalesforceUpdateErrorHandlingOption)(ErrorHandlingBox.SelectedIndex));
    }
    
    private void SetErrorHandlingOption(Morph.CSContracts.SalesforceUpdateErrorHandlingOption value) {
      this.ErrorHandlingBox.SelectedIndex = ((int)(value));
    }
  }
}
