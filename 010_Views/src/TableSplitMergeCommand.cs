/*
 * Records a table split so it can be replayed or reversed. The constructor snapshots the output
 * table and its name, the input table, the input's deriving action, and the output's action and
 * analysis-object counts. Undo and Restore first navigate to the output table and then pass those
 * snapshots to the work area: Undo splits and Restore merges.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;



//----------------------------------------------//
//
//     Undoable action for splitting a table
//
//----------------------------------------------//
internal sealed class TableSplitMergeCommand : WorkAreaAction
{
    private readonly Table OutputTable;
    private readonly Table InputTable;
    private readonly DeriveTableAction DeriveTableAction;
    private readonly int StepCount;
    private readonly int AnalysisStepCount;
    private readonly String TableName = String.Empty;


    public TableSplitMergeCommand(Table outputTable, Table inputTable)
    {
        // Store the output (the split table), the input (the table being split), and state required to undo.
        OutputTable = outputTable;
        TableName = outputTable.Name;
        InputTable = inputTable;
        // The cast throws if the input's SourceAction is not a DeriveTableAction.
        DeriveTableAction = (DeriveTableAction)inputTable.SourceAction;
        // The counts are taken now, so later calls use construction-time sizes even after split or
        // merge changes the lists.
        StepCount = outputTable.Actions.Count;
        AnalysisStepCount = outputTable.AnalysisView.AnalysisObjects.Count;
    }


    //----------------------------------------------------------
    //
    //     Redo the SplitActions
    //
    //----------------------------------------------------------
    public override void Undo()
    {
        GetWorkArea().NavigateToTable(OutputTable, null);
        // StepCount - 1 is the index of the output's last action at construction; with 5 actions
        // it is 4.
        GetWorkArea().SplitActions(OutputTable, InputTable, DeriveTableAction, StepCount - 1, TableName, AnalysisStepCount);
    }


    //----------------------------------------------------------
    //
    //     Undo the SplitActions by merging the actions
    //
    //----------------------------------------------------------
    public override void Restore()
    {
        GetWorkArea().NavigateToTable(OutputTable, null);
        GetWorkArea().MergeActions(OutputTable, InputTable);
        // Reactivates that same action after merging, which needs StepCount of at least one.
        GetWorkArea().SelectedTableControl.SetActiveAction(OutputTable.Actions[StepCount - 1], false);
    }


    public override bool IsGrouped() => true;

    public override string Description => $"Split {InputTable.Name} to add {OutputTable.Name}";
}
