/*
 * Lists a module group's tables, sorted by name, in a two-column grid inside a scroll viewer.
 * Column 0 holds a results icon for result tables, and column 1 holds a button per table plus,
 * when the table has a note, the note in an extra row below. Clicking a button selects that
 * table's control in the work area set through SetWorkArea, and in diagram mode the diagram's
 * table too. An empty or null table list shows a single message row instead. After
 * SubscribeLoaded, the first table button gets focus when the panel loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Workflow.WorkArea;
using Morph.Workflow.Workspace;

#nullable enable
namespace App.Dialogs
{
    internal sealed class ModuleTablesPanel : UserControl
    {
                /// <summary>
                /// A Grid with an Auto column and a star column; ShowGroup rebuilds its rows.
                /// </summary>
                private readonly Grid stack;

                private WorkAreaControl workArea;


        public ModuleTablesPanel()
                {
                    DockPanel dock = ControlFactory.CreateDockPanel(true, null, null);
                    this.Content = (object) dock;

                    this.stack = new Grid()
                    {
                        Margin = new Thickness(10, 10, 10, 0)
                    };

                    WpfUtil.AddGridColumns(this.stack, new GridLength[2]
                    {
                GridLength.Auto,
                new GridLength(1.0, GridUnitType.Star)
                    });

                    ContentHost scrollViewer = ControlFactory.AddScrollViewerWithChild(this.stack, true, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
                    dock.Children.Add((UIElement) scrollViewer);
                }

                public WorkAreaControl GetWorkArea()
                {
                    return this.workArea;
                }

                public void SetWorkArea(WorkAreaControl value)
                {
                    this.workArea = value;
                }

        public void ShowGroup(Group group)
        {
            // Children and rows are both cleared, since the row count is used to place each new
            // element in the last row.
            this.stack.Children.Clear();
            this.stack.RowDefinitions.Clear();
            if (!CollectionUtil.IsListNullOrEmpty((System.Collections.IList) group.Tables))
            {
                foreach (Table table in group.Tables.OrderBy<Table, string>(
                            b => b.Name))
                {
                    // Every element is placed in row RowDefinitions.Count - 1, the row just added;
                    // with two noted tables the rows run table, note, table, note.
                    WpfUtil.AddGridRow(this.stack);
                    // The icon goes in column 0 only for tables the module reports as result
                    // tables; other rows leave column 0 empty.
                    if (table != null && group.Module.IsResultTable(table))
                        WpfUtil.AddToGrid((UIElement) ControlFactory.CreateImageForFolder(ResourceKeys.ImageFromResource("Resources/results.png"), 16.0, 16.0, new Thickness?(new Thickness(0.0, 2.0, 5.0, 0.0)), HorizontalAlignment.Center, VerticalAlignment.Center, "Results"), this.stack, 0, this.stack.RowDefinitions.Count - 1);

                    ImageTextControl button = ControlFactory.CreateButtonWithImageAndText(table.Name, ActionStatusResolver.FromAction(table.SourceAction), new double?(), new double?(39), 24.0, 24.0, new Thickness?(new Thickness(0.0, 3.0, 0.0, 0.0)), new Thickness?(new Thickness(5.0)), HorizontalAlignment.Left, VerticalAlignment.Center, (string) null, Orientation.Horizontal, (object) table, (RoutedEventHandler) ((sender, e) =>
                    {
                        // The table comes back from Tag rather than the closure, and a click
                        // without a Table tag is ignored.
                        if (!(sender is Button))
                            return;
                        Table tag = ((FrameworkElement) sender).Tag as Table;
                        if (tag == null)
                            return;
                        WorkspaceTableControl tableControlByTable = this.GetWorkArea().FindTableControlByTable(tag);
                        // Clicking the already selected table asks the side bar to select the
                        // current table again instead of reassigning the same control.
                        if (this.GetWorkArea().SelectedTableControl != tableControlByTable)
                            this.GetWorkArea().SelectedTableControl = tableControlByTable;
                        else
                            this.GetWorkArea().SideBar.SelectCurrentTable(true, true, false);
                        if (!this.GetWorkArea().DiagramMode)
                            return;
                        this.GetWorkArea().ModuleDiagram.SelectedTable = tag;
                    }));
                    button.ToolTip = (object) table.Name;
                    WpfUtil.AddToGrid((UIElement) button, this.stack, 1, this.stack.RowDefinitions.Count - 1);
                    if (!string.IsNullOrEmpty(table.Note))
                    {
                        // The note gets its own Auto-height row so it sits under the button in
                        // column 1.
                        RowDefinition element = new RowDefinition();
                        element.Height = GridLength.Auto;
                        this.stack.RowDefinitions.Add(element);

                        NoteTextBlock noteTextBlock = new NoteTextBlock();
                        noteTextBlock.Note = table.Note;
                        noteTextBlock.Margin = new Thickness(39.0, 3.0, 0.0, 0.0);
                        
                        WpfUtil.AddToGrid((UIElement) noteTextBlock, this.stack, 1, this.stack.RowDefinitions.Count - 1);
                    }
                }
            }
            else
            {
                WpfUtil.AddGridRow(this.stack);
                // Only this branch runs for a null or empty table list, leaving a single row that
                // holds the message.
                WpfUtil.AddToGrid((UIElement) ControlFactory.AddTextBlock(Localizer.Localize("There are no main datasets in the module.", (string[]) null), new Thickness?(new Thickness(10.0, 10.0, 10.0, 5.0)), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, new double?()), this.stack, 0, this.stack.RowDefinitions.Count - 1, 2, 1);
            }
        }

        public void SubscribeLoaded()
                {
                    this.Loaded += new RoutedEventHandler(this.WorkAreaControl_Loaded);
                }

                private List<Button> GetModuleTableButtons()
                {
                    // Filters grid children to Buttons tagged with a Table, in child order, which
                    // follows the name sort; icons and notes are excluded.
                    return this.stack.Children.OfType<Button>().Where<Button>((Func<Button, bool>) (b => b.Tag is Table)).ToList<Button>();
                }

                private void WorkAreaControl_Loaded(object sender, RoutedEventArgs e)
                {
                    List<Button> list = this.GetModuleTableButtons();
                    // Focus is set only when at least one such button exists.
                    if (CollectionChecks.HasItems<Button>(list))
                        list.First<Button>().Focus();
                }
    }
}
