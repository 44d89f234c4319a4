using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;

namespace Morph.Actions;

internal partial class SkipOnConditionInAnotherTableActionControl
{
    /// <summary>
    /// Editor for a step that is skipped depending on a condition evaluated against a different
    /// table; the radio groups are filled from the enums so each option's index matches its enum
    /// value.
    /// </summary>
    public SkipOnConditionInAnotherTableActionControl()
    {
        InitializeComponent();
        rsMode.SetEnumOptionsExcept<SkipOnConditionMode>(null);
        rsDatasetOption.SetEnumOptionsExcept<SkipOnConditionDatasetOption>(null);
    }

    public SkipOnConditionInAnotherTableAction CastedAction => (SkipOnConditionInAnotherTableAction)Action;

    public override void ShowPropertiesOverride()
    {
        // When only the stored name is set and the table object is missing, the table is looked up
        // by name so a reference that no longer resolves still shows in the list.
        if (!string.IsNullOrEmpty(CastedAction.OtherTableName) && CastedAction.OtherTable == null)
        {
            cboOtherTable.LoadTables(GetModule().Tables, CastedAction.OtherTableName, CastedAction.Table, true, null);
        }
        else
        {
            cboOtherTable.LoadTables(GetModule().Tables, CastedAction.OtherTable, CastedAction.Table, null);
        }

        Mode = CastedAction.Mode;
        // The condition is cloned so edits in the editor do not touch the action until Apply.
        ExecutionCondition = CastedAction.ExecutionCondition.Clone();
        // The dataset option only has meaning in row-count mode, so other modes keep their stored
        // value untouched.
        if (CastedAction.Mode == SkipOnConditionMode.DatasetRowCount)
        {
            DatasetOption = CastedAction.DatasetOption;
        }

        SetColumnNames();
    }

    public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
    {
        // The name is only recorded when a table is chosen; clearing the selection records the
        // table change alone.
        if (OtherTable != CastedAction.OtherTable)
        {
            propertyChanges.AddItem(nameof(CastedAction.OtherTable), CastedAction.OtherTable, OtherTable);
            if (OtherTable != null)
            {
                propertyChanges.AddItem(nameof(CastedAction.OtherTableName), CastedAction.OtherTableName,
                                        OtherTable.Name);
            }
        }

        if (Mode != CastedAction.Mode)
        {
            propertyChanges.AddItem(nameof(CastedAction.Mode), CastedAction.Mode, Mode);
        }

        ctlCondition.CollectChanges(propertyChanges);
        if (Mode == SkipOnConditionMode.DatasetRowCount && DatasetOption != CastedAction.DatasetOption)
        {
            propertyChanges.AddItem(nameof(CastedAction.DatasetOption), CastedAction.DatasetOption, DatasetOption);
        }
    }

    public override void Apply()
    {
        CastedAction.Mode = Mode;
        CastedAction.OtherTable = OtherTable;
        // The editor must push its pending text into the condition before the condition is read
        // back and assigned.
        ctlCondition.ApplyToCondition();
        CastedAction.ExecutionCondition = ExecutionCondition;
        if (CastedAction.Mode == SkipOnConditionMode.DatasetRowCount)
        {
            CastedAction.DatasetOption = DatasetOption;
        }
    }

    private void SetColumnNames()
    {
        // Field names come from the other table's output, so completion is only offered when that
        // output is valid; otherwise the expression box shows why.
        if (OtherTable is { IsOutputValid: true })
        {
            ctlCondition.SetCompletionItems(OtherTable.Output.Dataset.FieldNames);
        }
        else
        {
            ctlCondition.SetCompletionItems(null);
            ctlCondition.SetExpressionText(OtherTable != null
                                               ? Localize("The other table has invalid metadata and will not be executed!")
                                               : Localize("The other table could not be found! Please select one of the available tables in the dropdown at the top!"));
        }
    }

    private void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(Mode == SkipOnConditionMode.DatasetRowCount, tbDatasetOption, rsDatasetOption);
        Container?.Resize();
    }

    public override ActionContainer Container
    {
        get => base.Container;
        set
        {
            base.Container = value;
            // The condition editor needs the container as soon as it is set, so it is forwarded
            // here rather than at load.
            ctlCondition.SetActionContainer(Container);
        }
    }

    private Table OtherTable => cboOtherTable.GetSelectedTable();

    private SkipOnConditionMode Mode
    {
        // Relies on the radio order matching the enum's numeric values, as set up in the
        // constructor.
        get => (SkipOnConditionMode)rsMode.SelectedIndex;
        set => rsMode.SelectedIndex = (int)value;
    }

    private ExecutionCondition ExecutionCondition
    {
        get => ctlCondition.GetCondition();
        set => ctlCondition.SetCondition(value);
    }

    private SkipOnConditionDatasetOption DatasetOption
    {
        get => (SkipOnConditionDatasetOption)rsDatasetOption.SelectedIndex;
        set => rsDatasetOption.SelectedIndex = (int)value;
    }

    private void cboOtherTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!IsInitializing)
        {
            SetColumnNames();
        }
    }

    private void rsMode_SelectionChanged(object sender, StringEventArgs e)
    {
        if (!IsInitializing)
        {
            SetAvailabilityOfControls();
        }
    }
}
