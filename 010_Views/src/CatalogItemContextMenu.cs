/*
 * A workspace grid that offers a catalog item's commands in its column and cell context menus.
 * SetDataset builds, for each dataset field, the lists of column commands and row commands that
 * use that field. The menu hooks and the selection hooks read those lists by column index, so the
 * catalog item must be set before SetDataset, otherwise both lists stay null. Menu hooks add
 * command items or strip them, and the selection hooks allow only columns or cells that have
 * commands. Clicking an item opens one of two dialogs, chosen by the command's action type.
 */
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
#nullable enable

internal sealed class CatalogItemContextMenu : Views.AnalysisWorkspace
{
    private CatalogItem? catalogItem;
    private KeyValuePair<string, string>[]? keyValues;
    private Action<CatalogItemCommandBase, ComputationItem?>? commandHandler;
    private Func<string?>? titleProvider;
    /// <summary>
    /// Indexed by dataset field position; an entry stays null when no column command uses that
    /// field, and the whole array is null when there is no catalog item or dataset.
    /// </summary>
    private List<CatalogItemCommandBase>[]? colItemCommandsPerColumn;
    /// <summary>
    /// Same layout as the column lists but holds row commands, which feed the cell menus and cell
    /// selection.
    /// </summary>
    private List<CatalogItemCommandBase>[]? rowItemCommandsPerColumn;

    public CatalogItemContextMenu()
    {
        // The grid asks CanSelectCell for each cell, so cell selection follows the row command
        // lists.
        AnalysisGrid.SetCanSelectCellProvider(CanSelectCell);
    }

    private static readonly Brush headerBrushWhenMouseOver;

    public CatalogItem? GetCatalogItem()
    {
        return catalogItem;
    }

    public void SetCatalogItem(CatalogItem? value)
    {
        catalogItem = value;
    }

    public KeyValuePair<string, string>[]? GetKeyValues()
    {
        return keyValues;
    }

    public void SetKeyValues(KeyValuePair<string, string>[]? value)
    {
        keyValues = value;
    }

    public Action<CatalogItemCommandBase, ComputationItem?>? GetCommandHandler()
    {
        return commandHandler;
    }

    public void SetCommandHandler(Action<CatalogItemCommandBase, ComputationItem?>? value)
    {
        commandHandler = value;
    }

    public Func<string?>? GetTitleProvider()
    {
        return titleProvider;
    }

    public void SetTitleProvider(Func<string?>? value)
    {
        titleProvider = value;
    }
    
    private List<CatalogItemCommandBase>? GetColumnCommands(int index)
    {
        // Returns null instead of throwing when the lists were never built or the index falls
        // outside 0 to Length - 1; for example, with 3 fields an index of 3 gives null.
        if (CollectionUtil.IsListNullOrEmpty(colItemCommandsPerColumn) || !NumberUtil.IsBetween(index, 0, colItemCommandsPerColumn!.Length - 1, true, true))
        {
            return null;
        }

        return colItemCommandsPerColumn[index];
    }

    private List<CatalogItemCommandBase>? GetRowCommands(int index)
    {
        if (CollectionUtil.IsListNullOrEmpty(rowItemCommandsPerColumn) || !NumberUtil.IsBetween(index, 0, rowItemCommandsPerColumn!.Length - 1, true, true))
        {
            return null;
        }

        return rowItemCommandsPerColumn[index];
    }

    protected override void UpdateColumnContextMenuItems(ItemCollection target, IDataset dataset, int columnIndex)
    {
        var currentColItemCmds = GetColumnCommands(columnIndex);

        // Without a catalog item or any command for this column, earlier command items are
        // stripped so a menu built for another column does not linger.
        if (GetCatalogItem() != null && 
            !CollectionUtil.IsListNullOrEmpty(currentColItemCmds))
        {
            AddCommandMenuItems(
                target,
                GetCatalogItem()!,
                GetKeyValues(),
                currentColItemCmds!,
                true,
                dataset,
                columnIndex,
                null,
                GetCommandHandler(),
                Window.GetWindow(this),
                GetTitleProvider());
        }
        else
        {
            RemoveCommandMenuItems(target);
        }
    }

    protected override void UpdateContextMenuItems(
        ItemCollection target,
        IDataset dataset,
        int columnIndex,
        int childIndex)
    {
        // Row commands are looked up by the clicked cell's column, while childIndex is passed on
        // as the entry index and the column index is passed as null.
        var currentEntryItemCmds = GetRowCommands(columnIndex);

        if (GetCatalogItem() != null &&
            !CollectionUtil.IsListNullOrEmpty(currentEntryItemCmds))
        {
            AddCommandMenuItems(
                target, 
                GetCatalogItem()!, 
                GetKeyValues(), 
                currentEntryItemCmds!,
                true, 
                dataset, 
                null,
                childIndex, 
                GetCommandHandler(), 
                Window.GetWindow(this),
                GetTitleProvider());
        }
        else
        {
            RemoveCommandMenuItems(target);
        }
    }

    public override async Task SetDataset(Dataset? dataset)
    {
        // Clearing both arrays makes every column and cell unselectable and makes the menu hooks
        // strip command items.
        if (GetCatalogItem() == null || dataset == null)
        {
            colItemCommandsPerColumn = null;
            rowItemCommandsPerColumn = null;
        }
        else
        {
            // Both arrays are sized to the field count, and their entries are created lazily
            // below.
            colItemCommandsPerColumn = new List<CatalogItemCommandBase>[dataset.Fields.Length];
            rowItemCommandsPerColumn = new List<CatalogItemCommandBase>[dataset.Fields.Length];

            // For each column ...
            for (var iCol = 0; iCol <= dataset.Fields.Length - 1; iCol++)
            {
                // For each column command, find whether it uses this column then add to col collection
                foreach (var cmd in GetCatalogItem()!.ColumnCommands)
                {
                    if (cmd.UsesColumn(dataset.Fields[iCol].Name))
                    {
                        // A command that uses several fields is added to the list of each of them;
                        // with fields A and B both used by one command, entries 0 and 1 each hold
                        // it.
                        colItemCommandsPerColumn[iCol] ??= [];
                        colItemCommandsPerColumn[iCol].Add(cmd);
                    }
                }

                // For each row command, find whether it uses this column then add to entry collection
                foreach (var cmd in GetCatalogItem()!.RowCommands)
                {
                    if (cmd.UsesColumn(dataset.Fields[iCol].Name))
                    {
                        rowItemCommandsPerColumn[iCol] ??= [];
                        rowItemCommandsPerColumn[iCol].Add(cmd);
                    }
                }
            }
        }

        // The lists are filled before the base class receives the dataset, so they already match
        // its fields when it runs.
        await base.SetDataset(dataset);
    }

    protected override Boolean CanSelectColumn(Int32 columnIndex)
    {
        // A column can be selected only when at least one column command uses its field.
        return !CollectionUtil.IsListNullOrEmpty(GetColumnCommands(columnIndex));
    }

    private Boolean CanSelectCell(Int32 columnIndex, Int32 childIndex)
    {
        // A cell can be selected only in the grid's current row and only when its column has row
        // commands.
        return AnalysisGrid.GetCurrentRow() == childIndex &&
               !CollectionUtil.IsListNullOrEmpty(GetRowCommands(columnIndex));
    }

    public static void AddCommandMenuItems<TCommand>(
        ItemCollection target,
        CatalogItem catalog,
        KeyValuePair<string, string>[]? kvps,
        List<TCommand>? cmds,
        Boolean addColSeparator,
        IDataset dataset,
        Int32? columnIndex,
        Int32? entryIndex,
        Action<CatalogItemCommandBase, ComputationItem?>? executor,
        Window? owner,
        Func<String?>? getReferringResultExpression) where TCommand : CatalogItemCommandBase
    {
        // Earlier command items are removed first, so reopening a menu does not duplicate entries.
        RemoveCommandMenuItems(target);

        if (addColSeparator)
        {
            // The separator gets the resolved name because RemoveCommandMenuItems recognizes it by
            // that name.
            target.Add(new Separator { Name = ResourceStrings.ResolveString(548495832) });
        }

        if (!CollectionUtil.IsListNullOrEmpty(cmds))
        {
            foreach (var cmd in cmds!)
            {
                // Specify action for this cmd
                RoutedEventHandler routedEventHandler = (s, e) =>
                    ExecuteCommand(catalog, kvps, cmd, dataset, columnIndex, entryIndex, owner, executor, getReferringResultExpression);

                // Add new menu item
                var item = ControlFactory.CreateIconMenuItem(cmd.Name, IconLibrary.GetActionImage(cmd.Action), null, cmd, routedEventHandler);
                item.Foreground = GetMenuItemForeground();

                if (cmd.Action == CatalogItemCommandActionType.NewDatasetCommand)
                {
                    // New-dataset commands are listed but disabled, and SetShowOnDisabled lets
                    // their tooltip still show.
                    item.IsEnabled = false;
                    item.ToolTip = ResourceStrings.ResolveString(548495814);
                    ToolTipService.SetShowOnDisabled(item, true);
                }

                target.Add(item);
            }
        }
    }

    public static void RemoveCommandMenuItems(ItemCollection itemCollection)
    {
        // Walking backwards keeps RemoveAt from shifting the items not yet visited.
        for (var i = itemCollection.Count - 1; i >= 0; i--)
        {
            if (itemCollection[i] is MenuItem menuItem)
            {
                // Only menu items tagged with a catalog command and separators with the marker
                // name are removed; any other item stays.
                if (menuItem.Tag is CatalogItemCommandBase)
                {
                    itemCollection.RemoveAt(i);
                }
            }
            else if (itemCollection[i] is Separator separator)
            {
                if (((FrameworkElement)separator).Name == ResourceStrings.ResolveString(548495832))
                {
                    itemCollection.RemoveAt(i);
                }
            }
        }
    }

    private static Brush GetMenuItemForeground()
    {
        return headerBrushWhenMouseOver;
    }

    private static void ExecuteCommand(
        CatalogItem catalog,
        KeyValuePair<String, String>[]? kvps,
        CatalogItemCommandBase command,
        IDataset dataset,
        Int32? columnIndex,
        Int32? entryIndex,
        Window? owner,
        Action<CatalogItemCommandBase, ComputationItem?>? executor,
        Func<String?>? getResultExpression)
    {
        // The two script action types open through Views.CatalogItemDialog.OpenItemAsync, which
        // gets no executor and no result expression; every other action uses the window dialog,
        // and the result expression is evaluated only at click time.
        if (HelperUtil.IsOneOf(command.Action,
            CatalogItemCommandActionType.DatasetNewMorphScript,
            CatalogItemCommandActionType.DatasetNewScriptReferenceCommand))
        {
            Views.CatalogItemDialog.OpenItemAsync(catalog, kvps, command, dataset, columnIndex, entryIndex, owner);
        }
        else
        {
            CatalogItemDialog.OpenItemWindowAsync(catalog, kvps, command, dataset, columnIndex, entryIndex, executor, owner, getResultExpression?.Invoke());
        }
    }
}
#nullable restore
