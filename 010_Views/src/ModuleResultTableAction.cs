/*
 * Undoable work-area action that moves a module's result-table flag between two tables. Undo
 * reapplies resultTable and Restore reapplies selectedTable; when the relevant table is null, the
 * flag is cleared instead. Each direction also updates the work area's selected table.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;

internal sealed class ModuleResultTableAction : WorkAreaAction
{
    private readonly Module module;
    private readonly Table selectedTable;
    private readonly Table resultTable;

    public ModuleResultTableAction(Module module, Table selectedTable, Table resultTable)
    {
        this.module = module;
        this.selectedTable = selectedTable;
        this.resultTable = resultTable;
    }

    /// <summary>
    /// Makes resultTable both the flag target and the selection; when it is null, the flag is
    /// removed and selectedTable, if any, becomes the selection.
    /// </summary>
    public override void Undo()
    {
        if (resultTable == null)
        {
            GetWorkArea().RemoveResultTableFlag(module);
            if (selectedTable != null)
                GetWorkArea().SelectedTable = selectedTable;
            return;
        }

        GetWorkArea().SetResultTableFlag(module, resultTable);
        GetWorkArea().SelectedTable = resultTable;
    }

    /// <summary>
    /// Mirror of Undo with the roles swapped: selectedTable is the flag target, and resultTable is
    /// used only as the selection when the flag is cleared.
    /// </summary>
    public override void Restore()
    {
        if (selectedTable != null)
        {
            GetWorkArea().SetResultTableFlag(module, selectedTable);
            GetWorkArea().SelectedTable = selectedTable;
        }
        else
        {
            GetWorkArea().RemoveResultTableFlag(module);
            if (resultTable != null)
                GetWorkArea().SelectedTable = resultTable;
        }
    }

    public override string Description
    {
        get
        {
            if (selectedTable == null)
            {
                // The module's name is spelled out unless the project holds exactly one module, so
                // zero modules also names it.
                if (module.Project.Modules.Count != 1)
                    return "Report on module result '" + module.DisplayName + "'.";
                return "Report on module result.";
            }
            else
            {
                if (module.Project.Modules.Count != 1)
                    return "Report on module result '" + module.DisplayName + "' of table '" + ContractsUtil.TableName(selectedTable.Name) + "'.";
                return "Report on the result of the module for table '" + ContractsUtil.TableName(selectedTable.Name) + "'.";
            }
        }
    }

    public override bool IsGrouped() => true;
}
