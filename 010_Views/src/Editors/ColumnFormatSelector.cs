/*
 * Provides a drop-down that shows and sets the display format of a group of workspace table
 * columns at once. A caller hands it a table with SetWorkspaceTable and a column list with
 * SetColumns; the selection then mirrors the columns' shared format. When the user picks an entry,
 * ApplySelectedFormat logs the change, writes the format to every column, refreshes the table and
 * raises a static event. All instances share that event, so other selectors re-read their columns'
 * formats. Subscription is added in the constructor and on Loaded, and removed on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using Morph.Controls.Workspace;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System.Linq;

namespace Editors
{
    internal sealed class ColumnFormatSelector : FormatSelectorBase
    {
        /// <summary>
        /// Shared as ItemsSource by every instance. Positions are cast to and from ColumnFormat, so
        /// the order here must match the enum's numeric values.
        /// </summary>
        public static string[] formatNames;
        private WorkspaceTableControl workspaceTable_;
        private List<WorkspaceTableColumn> workspaceTableColumns_;
        private bool isBordered_;
        /// <summary>
        /// Set while the code itself changes SelectedIndex, so the resulting SelectionChanged is
        /// not treated as a user choice.
        /// </summary>
        private bool isUpdatingSelection_;
        /// <summary>
        /// One static delegate shared by all instances, so a format change made in one selector
        /// reaches every subscribed selector.
        /// </summary>
        private static EventHandler formatChanged_;


        public ColumnFormatSelector()
        {
            ItemsSource = formatNames;

            // Subscribes at construction; OnLoaded removes and re-adds the handler so a control
            // that is unloaded and loaded again ends up with exactly one subscription.
            AddFormatChanged(new EventHandler(OnAnyFormatChanged));

            Unloaded += OnUnloaded;

            Loaded += OnLoaded;
        }

        static ColumnFormatSelector()
        {
            formatNames =
                new string[]
                {
                    Res.WorkspaceTableColumnFormatDefault,
                    Res.WorkspaceTableColumnFormatLeft,
                    Res.WorkspaceTableColumnFormatCentered,
                    Res.WorkspaceTableColumnFormatRight,
                    Res.WorkspaceTableColumnFormatDecimal,
                    Res.WorkspaceTableColumnFormatCurrency,
                    Res.WorkspaceTableColumnFormatPercent,
                    Res.WorkspaceTableColumnFormatDate,
                    Res.WorkspaceTableColumnFormatTime,
                    Res.WorkspaceTableColumnFormatDateTime,
                    Res.WorkspaceTableColumnFormatText,
                    Res.WorkspaceTableColumnFormatHyperLink,
                    Res.WorkspaceTableColumnFormatImage,
                    Res.WorkspaceTableColumnFormatHtml,
                };
        }

        public WorkspaceTableControl GetWorkspaceTable()
        {
            return workspaceTable_;
        }

        public void SetWorkspaceTable(WorkspaceTableControl e)
        {
            workspaceTable_ = e;
        }

        public override void OnApplyTemplate()
        {
            ApplyCaptionBorder();

            base.OnApplyTemplate();
        }

        void ApplyCaptionBorder()
        {
            // GetTemplateChild returns null before the template is applied, which the null check
            // below allows for.
            ToggleButton columnCaptionButton = (ToggleButton)GetTemplateChild(Res.WorkspaceTableControlColumnCaptionButtoName);

            if (columnCaptionButton != null)
            {                
                columnCaptionButton.BorderThickness = new Thickness(isBordered_ ? 1 : 0);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Without this guard, UpdateSelection setting SelectedIndex would call
            // ApplySelectedFormat and write formats back to the columns and log changes.
            if (!isUpdatingSelection_)
            {
                ApplySelectedFormat();
            }

            base.OnSelectionChanged(e);
        }

        void UpdateSelection()
        {
            if (!HasColumns())
            {
                return;
            }

            isUpdatingSelection_ = true;

            // For example, columns formatted Left and Left select Left's index, while Left and
            // Right give -1 (no selection), because no single entry describes a mixed set.
            if (workspaceTableColumns_.All(e => e.Format == workspaceTableColumns_[0].Format))
            {
                SelectedIndex = (int)workspaceTableColumns_[0].Format;
            }
            else
            {
                SelectedIndex = -1;
            }

            isUpdatingSelection_ = false;
        }

        void ApplySelectedFormat()
        {
            // Both a column list and a table are needed, because the table is refreshed after the
            // formats are written.
            if (!HasColumns() || GetWorkspaceTable() == null)
            {
                return;
            }

            ColumnFormat format = (ColumnFormat)SelectedIndex;

            // The change log is sent only if at least one column actually differs. When it is
            // sent, it holds an entry for every column, including columns that already had the
            // format.
            if (workspaceTableColumns_.Any(e => e.Format != format))
            {
                ChangeLog vcc = new ChangeLog();

                foreach (WorkspaceTableColumn column in workspaceTableColumns_)
                {
                    vcc.Add(new ChangeEntry(column, Res.WorkspaceTableColumnFormatMsg, column.Format, format));
                }

                ChangeNotifier.Notify(new ActionChangedArgs(vcc, null));
            }

            workspaceTableColumns_.ForEach(e => { e.Format = format; });

            // Only the changed columns' MetaColumn values are passed, so the table redraws just
            // those columns.
            GetWorkspaceTable().WorkArea.RefreshColumns(workspaceTableColumns_.Select(e => e.MetaColumn));

            // Passes this as sender so OnAnyFormatChanged skips the selector that made the change
            // and updates only the others.
            RaiseFormatChanged(this, EventArgs.Empty);
        }

        bool HasColumns()
        {
            // A null or empty list counts as no columns, which makes UpdateSelection and
            // ApplySelectedFormat return without doing anything.
            return !CollectionUtil.IsListNullOrEmpty(workspaceTableColumns_);
        }

        public bool IsBordered
        {
            get { return isBordered_; }
            set 
            {
                isBordered_ = value;

                // Applies the template if needed, then sets the caption button's border to the new
                // value.
                ApplyTemplate();

                ApplyCaptionBorder();
            }
        }

        public List<WorkspaceTableColumn> GetColumns()
        {
            return workspaceTableColumns_;
        }

        public void SetColumns(List<WorkspaceTableColumn> e)
        {
            workspaceTableColumns_ = e;            

            // Syncs the selection to the new columns at once, without waiting for Loaded.
            UpdateSelection();
        }

        void OnAnyFormatChanged(object sender, EventArgs e)
        {
            if (sender != this)
            {
                UpdateSelection();
            }
        }

        public static void AddFormatChanged(EventHandler e)
        {
            EventHandler current = formatChanged_;

            EventHandler previous, combined;

            // Lock-free add: the delegate is combined with the value just read. CompareExchange
            // stores the result only if the field is still unchanged; otherwise the loop retries
            // with the newer value.
            do
            {
                previous = current;

                combined = (EventHandler)Delegate.Combine(previous, e);

                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref formatChanged_, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        public static void RemoveFormatChanged(EventHandler e)
        {
            EventHandler current = formatChanged_;

            EventHandler previous, remaining;

            do
            {
                previous = current;

                // Delegate.Remove matches on target and method, so a newly created EventHandler
                // for the same instance method removes the earlier subscription.
                remaining = (EventHandler)Delegate.Remove(previous, e);

                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref formatChanged_, remaining, previous);
            }
            while ((object)current != (object)previous);
        }


        protected static void RaiseFormatChanged(object sender, EventArgs e)
        {
            formatChanged_?.Invoke(sender, e);
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing first keeps a single subscription when the constructor already added it.
            RemoveFormatChanged(new EventHandler(OnAnyFormatChanged));

            AddFormatChanged(new EventHandler(OnAnyFormatChanged));

            UpdateSelection();
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing lets the static delegate release this instance after it leaves the
            // visual tree.
            RemoveFormatChanged(new EventHandler(OnAnyFormatChanged));
        }
    }
}
