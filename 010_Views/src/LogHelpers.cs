/*
 * Logging helpers for the workspace UI. They turn projects, tables, actions, groups, selections
 * and errors into readable messages for the App and Ui loggers, read back the active log file and
 * build exception report text. No state is shared: each method formats from its arguments alone
 * and writes at most a short run of log entries. Most list-taking methods log the item's name when
 * there is exactly one item and the count otherwise, reading table and module from the first
 * element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Workspace;
using Views;

/// <summary>
/// Stateless static class, so every method can be called from any view code without setup or
/// ordering.
/// </summary>
static class LogHelpers
{
    #region Methods

    /// <summary>
    /// Returns the full text of the log file the logger is currently writing, or a fixed notice
    /// when there is none.
    /// </summary>
    public static string ReadCurrentLogFile()
    {
        var nameOfLogFileBeingWrittenTo = LogConfiguration.GetCurrentLogFileName();
        // A missing or unnamed log file yields readable text instead of an exception, so callers
        // can show the result directly.
        if (string.IsNullOrEmpty(nameOfLogFileBeingWrittenTo) || !File.Exists(nameOfLogFileBeingWrittenTo))
        {
            return "No log file exists!";
        }

        // FileShare.ReadWrite lets this open succeed while the logger still holds the same file
        // open for writing.
        using var fs = File.Open(nameOfLogFileBeingWrittenTo, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var sr = new StreamReader(fs);
        return sr.ReadToEnd();
    }

    /// <summary>
    /// Logs a debug title and then warns about any tables in the project's modules that have no
    /// active action.
    /// </summary>
    public static void LogProjectTables(Project project, string description, bool batchMode)
    {
        var title = "Project Debug: ";
        if (batchMode)
        {
            // Batch runs get a marker, so "Project Debug: (BATCH) " precedes the description.
            title += "(BATCH) ";
        }

        Loggers.App.Debug(title + description);

        var completedTables = new List<Table>();
        foreach (var m in project.Modules)
        {
            // A negative ActiveActionIndex, such as -1, is what counts as a completed table here.
            completedTables.AddRange(m.Tables.Where(t => t.ActiveActionIndex < 0));
        }

        // The warning is written only when at least one completed table was found; otherwise only
        // the debug title appears.
        if (completedTables.Count > 0)
        {
            // Each table is written as Module.Table, so two hits give "Detected completed tables
            // in project: M.T1, M.T2".
            Loggers.App.Warning(string.Format("Detected completed tables in project: {0}",
                completedTables.Select(t => $"{t.Module.Name}.{t.Name}").JoinStringList(", ")));
        }
    }


    /// <summary>
    /// Chooses the unsaved-project wording when FileName is empty; both wordings include the shadow
    /// copy path derived from the description.
    /// </summary>
    public static void LogShadowCopyPath(Project project, string description)
    {
        var fileMessage = string.IsNullOrEmpty(project.FileName) ?
            string.Format("Opening Unsaved Project from shadow copy: {0}", project.GetShadowCopyPath(description)) :
            string.Format("Opening project file: {0} from shadow copy: {1}", project.FilePath, project.GetShadowCopyPath(description));
        Loggers.App.Debug(fileMessage);

    }

    /// <summary>
    /// Describes whatever object was selected in the UI by switching on its runtime type, and logs
    /// only when a title was produced.
    /// </summary>
    public static void LogSelectionSource(object control)
    {
        string title = null;
        switch (control)
        {
            case ActionBase action:
                title = $"Action '{action.DisplayNameAndLocation}' Selected on Module '{action.Module.DisplayName}'";
                break;
            case WorkspaceTableControl tableControl:
                title = $"Table '{tableControl.Table.Name}' Selected on Module '{tableControl.Table.Module.DisplayName}'";
                break;
            case GroupTabItem tab:
                title = $"Contextual Tab '{tab.Title}' Selected on Module '{tab.GetGroup().Module.DisplayName}'";
                break;
            // Only a grid-host tuple whose third item is -1 matches; any other tuple falls through
            // to default and logs nothing.
            case Tuple<GridHostControl, int, int> tuple when tuple.Item3 == -1:
            {
                // Walks up from the grid host to its enclosing table control to get the table and
                // module names.
                var wtc = WpfUtil.FindParentByType<WorkspaceTableControl>(tuple.Item1);
                title = $"Pinned Action Badge '{tuple.Item2}' Selected on table '{wtc.Table.Name}' on Module '{wtc.Table.Module.DisplayName}'";
                if (tuple.Item1.GetSelectedRows().Any())
                {
                    // Selected row indices are listed comma-separated, for example "on dependent
                    // display indicies: '0, 2'".
                    title += $" on dependent display indicies: '{tuple.Item1.GetSelectedRows().Select(i => i.ToString()).JoinStringList(", ")}'";
                }

                break;
            }
            // A non-null object of an unrecognized type leaves title null, so nothing is logged;
            // only null gets a marker message.
            default:
                if (control == null)
                {
                    title = "NULL control Selected!!!";
                }

                break;
        }

        if (!string.IsNullOrEmpty(title))
        {
            Loggers.Ui.Debug(title);
        }
    }

    /// <summary>
    /// Expects the collection's source to be a Module and at least one item, because the first item
    /// is read twice.
    /// </summary>
    public static void LogModuleSelection(NamedItemCollection items)
    {
        var module = (Module)items.GetSource();
        var title = $"Go To Result issued from Module '{module.DisplayName}'";
        title += $"{Environment.NewLine} - Item Selected: '{items[0].GetDisplayName()}'";
        title += $"{Environment.NewLine} - Item Selected Module: '{items[0].GetModuleDisplayName()}'";
        Loggers.Ui.Debug(title);
    }

    /// <summary>
    /// One column gives the single-selection message, several give the list message, and an empty
    /// list logs nothing.
    /// </summary>
    public static void LogNames(string targetName, List<string> columns)
    {
        if (columns.Count == 1)
        {
            Loggers.Ui.Debug("Display column '{0}' selected in DisplayColumnSelection instance: '{1}'", columns[0], targetName);
        }
        else if (columns.Count > 1)
        {
            Loggers.Ui.Debug("DisplayColumnSelection instance: '{0}' updated its display columns. New columns: {1}", targetName, columns.JoinStringList(", "));
        }
    }

    public static void LogGroup(Group group)
    {
        // With tables present the message grows, for example "G Group Created on Module: M with
        // tables: T1, T2".
        var title = $"{@group.Name} Group Created on Module: {@group.Module.Name}";
        if (group.Tables.Any())
        {
            title += $" with tables: {group.Tables.Select(t => t.Name).JoinStringList(", ")}";
        }

        Loggers.Ui.Debug(title);
    }

    /// <summary>
    /// The target table and the group are optional and each adds a phrase only when non-null,
    /// giving "Table 'B' added Above table 'A' to group 'G' on module 'M'".
    /// </summary>
    public static void LogTableMove(Table targetTable, Table tableAdded, Group group)
    {
        var title = $"Table '{tableAdded.Name}' added";
        if (targetTable != null)
        {
            title += $" Above table '{targetTable.Name}'";
        }

        if (group != null)
        {
            title += $" to group '{group.Name}'";
        }

        title += $" on module '{tableAdded.Module.DisplayName}'";
        Loggers.Ui.Debug(title);
    }

    /// <summary>
    /// Same pattern as the table move, but the target table is required because its module is
    /// always named.
    /// </summary>
    public static void LogActionMove(Table targetTable, ActionBase targetAction, Group group)
    {
        var title = $"Source Action added to table '{targetTable.Name}'";
        if (targetAction != null)
        {
            title += $" Above Action '{targetAction.DisplayName}' on table '{targetAction.Table.Name}' ";
        }

        if (group != null)
        {
            title += $" to group '{group.Name}'";
        }

        title += $" on module '{targetTable.Module.DisplayName}'";
        Loggers.Ui.Debug(title);
    }


    /// <summary>
    /// Exactly one action logs its name and index and returns early, so the count message is
    /// written only for other list sizes.
    /// </summary>
    public static void LogActionsForTable(List<ActionBase> selectedActions, Table targetTable, int selectedIndex)
    {
        if (selectedActions.Count == 1)
        {
            Loggers.Ui.Debug("Source Action '{0}' emitted from table '{1}' on index '{2}' on module '{3}'",
                    selectedActions[0].DisplayName, targetTable.Name, selectedIndex, targetTable.Module.DisplayName);
                return;
        }

        Loggers.Ui.Debug(
            "Source Actions '{0}' emitted from table '{1}' starting at index '{2}' on module '{3}'",
            selectedActions.Count, targetTable.Name, selectedIndex, targetTable.Module.DisplayName);
    }


    /// <summary>
    /// Works from the table's own action list, naming its SourceAction when it holds exactly one
    /// action and giving the count otherwise.
    /// </summary>
    public static void LogTableActionCount(Table targetTable)
    {
        if (targetTable.Actions.Count == 1)
        {
            Loggers.Ui.Debug("Source Action '{0}' appended to table '{1}' on module '{2}'",
                targetTable.SourceAction.DisplayName, targetTable.Name, targetTable.Module.DisplayName);
        }
        else
        {
            Loggers.Ui.Debug(
                "Source Actions '{0}' appended to table '{1}' on module '{2}'",
                targetTable.Actions.Count, targetTable.Name, targetTable.Module.DisplayName);
        }
    }

    /// <summary>
    /// The list is expected to be non-empty, since both branches report the target table and the
    /// first branch reads the first action.
    /// </summary>
    public static void LogActionsOnTable(List<ActionBase> newActions, Table targetTable)
    {
        if (newActions.Count == 1)
        {
            Loggers.Ui.Debug("Source Action '{0}' appended to table '{1}' on module '{2}'",
                newActions[0].DisplayName, targetTable.Name, targetTable.Module.DisplayName);
        }
        else
        {
            Loggers.Ui.Debug(
                "Source Action '{0}' appended to table '{1}' on module '{2}'",
                newActions.Count, targetTable.Name, targetTable.Module.DisplayName);
        }
    }

    /// <summary>
    /// Table and module come from the first action in both branches, so the list must hold at least
    /// one action.
    /// </summary>
    public static void LogActionSelection(List<ActionBase> newActions)
    {
        if (newActions.Count == 1)
        {
            Loggers.Ui.Debug("Source Action {0} created (waiting for link type selection) on table '{1}' on Module '{2}'",
                newActions[0].DisplayName, newActions[0].Table.Name, newActions[0].Module.DisplayName);
        }
        else
        {
            Loggers.Ui.Debug(
                "Source Actions {0} created on table '{1}' on Module '{2}'",
                newActions.Count, newActions[0].Table.Name, newActions[0].Module.DisplayName, newActions[0].DisplayName);
        }
    }

    /// <summary>
    /// The module name is taken from the target table, not the source table.
    /// </summary>
    public static void LogActionsTableMove(List<ActionBase> movedActions, Table sourceTable, Table targetTable)
    {
        if (movedActions.Count == 1)
        {
            Loggers.Ui.Debug("Source Action '{0}' moved from table '{1}' to table '{2}' on module '{3}'",
                movedActions[0].DisplayName, sourceTable.Name, targetTable.Name, targetTable.Module.DisplayName);
        }
        else
        {
            Loggers.Ui.Debug(
                "Source Actions '{0}' moved from table '{1}' to table '{2}' on module '{3}'",
                movedActions.Count, sourceTable.Name, targetTable.Name, targetTable.Module.DisplayName);
        }
    }

    /// <summary>
    /// With several actions only the count is shown, and the table and module of the first action
    /// stand for the whole list.
    /// </summary>
    public static void LogActionDisplayNames(List<ActionBase> actions)
    {
        if (actions.Count == 1)
        {
            Loggers.Ui.Debug("Source Action '{0}' updated on table '{1}' on module '{2}'",
                actions[0].DisplayNameAndLocation, actions[0].Table.Name, actions[0].Module.DisplayName);
        }
        else
        {
            Loggers.Ui.Debug(
                "Source Actions '{0}' updated on table '{1}' on module '{2}'",
                actions.Count, actions[0].Table.Name, actions[0].Module.DisplayName);
        }
    }

    /// <summary>
    /// Same single-or-count rule as the display-name update; the first action supplies table and
    /// module.
    /// </summary>
    public static void LogActionLocations(List<ActionBase> actions)
    {
        if (actions.Count == 1)
        {
            Loggers.Ui.Debug("Source Action '{0}' modified on table '{1}' on module '{2}'",
                actions[0].DisplayNameAndLocation, actions[0].Table.Name, actions[0].Module.DisplayName);
        }
        else
        {
            Loggers.Ui.Debug(
                "Source Actions '{0}' modified on table '{1}' on module '{2}'",
                actions.Count, actions[0].Table.Name, actions[0].Module.DisplayName);
        }
    }

    /// <summary>
    /// No table is named here; only the index and the first action's module are reported.
    /// </summary>
    public static void LogActionIndex(List<ActionBase> actions, int selectedIndex)
    {
        if (actions.Count == 1)
        {
            Loggers.Ui.Debug("Source Action '{0}' at index '{1}' on module '{2}'",
                actions[0].DisplayNameAndLocation, selectedIndex, actions[0].Module.DisplayName);
        }
        else
        {
            Loggers.Ui.Debug(
                "Source Actions '{0}' starting at index '{1}' on module '{2}'",
                actions.Count, selectedIndex, actions[0].Module.DisplayName);
        }
    }

    /// <summary>
    /// The index is the position of the first re-initialized action when several are logged.
    /// </summary>
    public static void LogActionIndexInTable(List<ActionBase> newActions, Table targetTable, int selectedIndex)
    {
        if (newActions.Count == 1)
        {
            Loggers.Ui.Debug("Source Action '{0}' re-initialized on table '{1}' at index '{2}' on module '{3}'",
                newActions[0].DisplayNameAndLocation, targetTable.Name, selectedIndex, targetTable.Module.DisplayName);
        }
        else
        {
            Loggers.Ui.Debug(
                "Source Actions '{0}' re-initialized on table '{1}' starting at index '{2}' on module '{3}'",
                newActions.Count, targetTable.Name, selectedIndex, targetTable.Module.DisplayName);
        }
    }

    /// <summary>
    /// Mirrors the re-initialize message with "positioned" wording; the list needs at least one
    /// entry for the single branch.
    /// </summary>
    public static void LogActionPosition(List<ActionBase> actions, Table targetTable, int selectedIndex)
    {
        if (actions.Count == 1)
        {
            Loggers.Ui.Debug("Source Action '{0}' positioned on table '{1}' at index '{2}' on module '{3}'",
                actions[0].DisplayNameAndLocation, targetTable.Name, selectedIndex, targetTable.Module.DisplayName);
        }
        else
        {
            Loggers.Ui.Debug(
                "Source Actions '{0}' positioned on table '{1}' starting at index '{2}' on module '{3}'",
                actions.Count, targetTable.Name, selectedIndex, targetTable.Module.DisplayName);
        }
    }

    /// <summary>
    /// A null array logs a warning and stops; otherwise a header with the count precedes one error
    /// entry per element.
    /// </summary>
    public static void LogErrors(Error[] errors)
    {
        if (errors == null)
        {
            Loggers.Ui.Warning("Error List == null.");
            return;
        }

        Loggers.Ui.Error("Errors ({0}) -->", errors.Length);


        foreach (var e in errors)
        {
            if (e.Exception != null)
            {
                // When an error carries an exception it is passed along so the logger can record
                // it with the error text.
                Loggers.Ui.Error(e.Exception, e.ToString());
            }
            else
            {
                Loggers.Ui.Error(e.ToString());
            }
        }
    }

    /// <summary>
    /// Builds one string from the exception, its whole inner-exception chain and an optional
    /// leading message.
    /// </summary>
    public static string BuildExceptionReport(Exception ex, string optionalTitle, string messageToPrepend)
    {
        // An empty title gives "Exception -->"; "Load" gives "Exception (Load) -->".
        var exceptionTitle = string.IsNullOrEmpty(optionalTitle) ? "Exception -->" : $"Exception ({optionalTitle}) -->";

        var s = exceptionTitle + ex.GetType().Name + ":" + ex.Message + Environment.NewLine + ex.StackTrace;
        var inner = ex.InnerException;
        while (inner != null)
        {
            // Each inner exception is appended after a colon with its type, message and stack
            // trace, innermost last.
            s += ":" + inner.GetType().Name + ":" + inner.Message + Environment.NewLine + inner.StackTrace;
            inner = inner.InnerException;
        }

        if (!string.IsNullOrEmpty(messageToPrepend))
        {
            // The prepended message goes before the title, so "Ctx: " yields "Ctx: Exception
            // -->IOException:...".
            s = messageToPrepend + s;
        }

        return s;
    }


    #endregion
}
