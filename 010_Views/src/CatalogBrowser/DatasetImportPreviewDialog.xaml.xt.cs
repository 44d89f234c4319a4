/*
 * Sorts the source into in-memory, local file or server file from the server flag and the file
 * path, and routes every dialog command through two shared handlers. Command_CanExecute decides
 * availability by the command's name, and Command_Executed performs the action on the grid widget.
 * Each handler switches on the RoutedCommand name given by nameof, so a new command needs a case
 * in both handlers, a binding in the constructor's list and the same binding in the detach list in
 * OnClosed. Work in progress blocks every command.
 */
using System.Windows.Input;

namespace CatalogBrowser
{
    internal partial class DatasetEditorDialog
    {
        private bool IsInMemory()
        {
            // The server flag takes priority: a server-sourced dialog is never in-memory or local.
            // Without it, an empty path means in-memory and a non-empty path means a local file.
            return !IsServerSourced() && string.IsNullOrEmpty(GetFilePath());
        }

        private bool IsLocalFile()
        {
            return !IsServerSourced() && !string.IsNullOrEmpty(GetFilePath());
        }


        #region Commands

        private void AddInputGestures()
        {
            // The commands are static, so these gestures are added to the shared command objects
            // rather than to this window only.
            ReloadCommand.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control));
            InsertColumnCommand.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control));
        }

        /// <summary>
        /// Removes this window's handlers from each binding passed in; OnClosed passes the same
        /// bindings that the constructor registered.
        /// </summary>
        private void DetachCommandBindings(CommandBinding[] commandBindings)
        {
            foreach (var commandBinding in commandBindings)
            {
                commandBinding.CanExecute -= Command_CanExecute;
                commandBinding.Executed -= Command_Executed;
            }
        }

        private void Command_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Before initialization, CanExecute keeps its default of false, so no command can run
            // against widgets that are not ready.
            if (!IsInitialized)
                return;

            if (m_WorkInProgress)
            {
                e.CanExecute = false;
                return;
            }

            // Commands are told apart by the name they were created with, which nameof makes equal
            // to the field name.
            switch (((RoutedCommand)e.Command).Name)
            {
                case nameof(UndoCommand):
                    e.CanExecute = WidgetTryout.CanUndo();
                    break;
                case nameof(RedoCommand):
                    e.CanExecute = WidgetTryout.CanRedo();
                    break;
                case nameof(ReloadCommand):
                    e.CanExecute = WidgetTryout.CanReload();
                    break;
                case nameof(InsertColumnCommand):
                case nameof(ClearCommand):
                    e.CanExecute = WidgetTryout.CanInsertColumns();
                    break;
                case nameof(InsertRowCommand):
                    e.CanExecute = WidgetTryout.CanInsertRow();
                    break;
                case nameof(PasteCommand):
                    e.CanExecute = WidgetTryout.CanPaste();
                    break;
                case nameof(DeleteRowCommand):
                    e.CanExecute = WidgetTryout.CanDeleteRows();
                    break;
                case nameof(DeleteColumnCommand):
                    e.CanExecute = WidgetTryout.CanDeleteColumns();
                    break;
                case nameof(FilterRowsCommand):
                    e.CanExecute = WidgetTryout.CanFilterRows();
                    break;
                case nameof(CopyCellsCommand):
                    e.CanExecute = WidgetTryout.CanCopyCells();
                    break;
                case nameof(SortCommand):
                case nameof(SortAscendingCommand):
                    e.CanExecute = WidgetTryout.CanSort();
                    break;
                case nameof(SortDescendingCommand):
                    e.CanExecute = WidgetTryout.CanSortDescending();
                    break;
                case nameof(FillDownCommand):
                    e.CanExecute = WidgetTryout.CanFillDown();
                    break;
                case nameof(FillRightCommand):
                case nameof(RemoveDuplicatesCommand):
                    e.CanExecute = WidgetTryout.CanFillRight();
                    break;
                case nameof(ShowStatisticsCommand):
                    e.CanExecute = WidgetTryout.CanShowStatistics();
                    break;
                case nameof(ToggleCellBarCommand):
                    e.CanExecute = WidgetTryout.CanToggleCellBar();
                    break;
                case nameof(TrimWhitespaceCommand):
                    e.CanExecute = WidgetTryout.CanTrimWhitespace();
                    break;
                case nameof(ShowColumnInfoCommand):
                    e.CanExecute = WidgetTryout.CanShowColumnInfo();
                    break;
                case nameof(ConvertTypeCommand):
                    e.CanExecute = WidgetTryout.CanConvertType();
                    break;
                case nameof(AddColumnCommand):
                    e.CanExecute = WidgetTryout.CanAddColumn();
                    break;
                case nameof(RenameColumnCommand):
                    e.CanExecute = WidgetTryout.CanRenameColumn();
                    break;
                case nameof(SaveCommand):
                    e.CanExecute = WidgetTryout.CanSave();
                    break;
                case nameof(ExportDataCommand):
                    e.CanExecute = WidgetTryout.CanExportData();
                    break;
                case nameof(ShowRowInfoCommand):
                    e.CanExecute = WidgetTryout.CanShowRowInfo();
                    break;
                // Any command without a case of its own is always enabled when no work is running.
                default:
                    e.CanExecute = true;
                    break;
            }
        }

        /// <summary>
        /// async void so that undo, redo and reload can be awaited inside the switch; the requery
        /// below runs only after they complete.
        /// </summary>
        private async void Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            switch (((RoutedCommand)e.Command).Name)
            {
                case nameof(UndoCommand):
                    await WidgetTryout.UndoAsync();
                    break;
                case nameof(RedoCommand):
                    await WidgetTryout.RedoAsync();
                    break;
                case nameof(ReloadCommand):
                    await WidgetTryout.ReloadAsync();
                    break;
                case nameof(InsertColumnCommand):
                    // Inserts a single column for this command; the next case inserts as many
                    // columns as are selected.
                    WidgetTryout.InsertColumns(1);
                    break;
                case nameof(ClearCommand):
                    WidgetTryout.InsertColumns(WidgetTryout.GetSelectedColumns().Count);
                    break;
                case nameof(InsertRowCommand):
                    WidgetTryout.InsertRow();
                    break;
                case nameof(PasteCommand):
                    PasteDataFromFile_Executed();
                    break;
                case nameof(DeleteRowCommand):
                    WidgetTryout.DeleteRows();
                    break;
                case nameof(DeleteColumnCommand):
                    WidgetTryout.DeleteColumns();
                    break;
                case nameof(FilterRowsCommand):
                    WidgetTryout.FilterRows(1000);
                    break;
                case nameof(CopyCellsCommand):
                    WidgetTryout.CopyCells();
                    break;
                case nameof(SortCommand):
                    WidgetTryout.Sort(false);
                    break;
                case nameof(SortAscendingCommand):
                    WidgetTryout.Sort(true);
                    break;
                case nameof(SortDescendingCommand):
                    WidgetTryout.SortDescending();
                    break;
                case nameof(FillDownCommand):
                    WidgetTryout.Fill(false);
                    break;
                case nameof(FillRightCommand):
                    WidgetTryout.Fill(true);
                    break;
                case nameof(RemoveDuplicatesCommand):
                    WidgetTryout.RemoveDuplicates();
                    break;
                case nameof(ShowStatisticsCommand):
                    WidgetTryout.ShowStatistics();
                    break;
                case nameof(ToggleCellBarCommand):
                    WidgetTryout.ToggleCellBar();
                    break;
                case nameof(TrimWhitespaceCommand):
                    WidgetTryout.TrimWhitespace();
                    break;
                case nameof(ShowColumnInfoCommand):
                    WidgetTryout.ShowColumnInfo();
                    break;
                case nameof(ConvertTypeCommand):
                    WidgetTryout.ConvertType();
                    break;
                case nameof(AddColumnCommand):
                    WidgetTryout.AddColumn();
                    break;
                case nameof(RenameColumnCommand):
                    WidgetTryout.RenameColumn();
                    break;
                case nameof(SaveCommand):
                    WidgetTryout.Save();
                    break;
                case nameof(ExportDataCommand):
                    WidgetTryout.ExportData();
                    break;
                case nameof(ShowRowInfoCommand):
                    WidgetTryout.ShowRowInfo();
                    break;
            }

            // Forces a fresh CanExecute pass, so undo, redo and other commands reflect the grid's
            // new state at once.
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion Commands
    }
}
