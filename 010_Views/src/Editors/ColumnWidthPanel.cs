/*
 * A panel that shows one column of an action's first output (its original name, width, note and
 * workspace entry) and writes width edits back to that column and to the workspace. ShowColumn
 * must run first to pick the column, since RefreshWidth and the width handler do nothing while it
 * is null. The event accessors keep the subscriber list for the column-changed event.
 */
namespace Editors {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.FSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Util;
    using Morph.Controls.Workspace;

    internal sealed partial class ColumnWidthPanel : UserControl, IFieldPanel {
        private MetaColumn column;
        private EventHandler columnChanged;
        public ColumnWidthPanel() {
            this.InitializeComponent();
        }
        public MetaColumn GetColumn() {
            return this.column;
        }
        private void SetColumn(MetaColumn e) {
            this.column = e;
        }
        /// <summary>
        /// A null action is ignored. If no column matches s, the stored column becomes null and the
        /// controls keep their previous contents.
        /// </summary>
        public void ShowColumn(ActionBase e, string s) {
            if (e != null) {
                this.SetColumn(ContractsUtil.GetMetaColumn(e.FirstOutput, s));
                if (this.GetColumn() != null) {
                    this.OriginalNameBox.Text = this.GetColumn().OriginalName;
                    this.RefreshWidth();
                    this.WorkspaceColumns.SetTableControl(AppIcons.GetWorkspace().FindTableControlByTable(e.Table));
                    this.WorkspaceColumns.SetColumns(new List<WorkspaceTableColumn>() { new WorkspaceTableColumn(s, e.Table, this.GetColumn()) });
                    // The note label and box show only when the note is non-empty.
                    WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.GetColumn().Note), new UIElement[] { this.NoteLabel, this.NoteBox });
                    this.NoteBox.Text = this.GetColumn().Note;
                }
            }
        }
        public void RefreshWidth() {
            if (this.GetColumn() != null) {
                // The handler is detached while Value is set, so any TextChanged raised by this
                // assignment does not store the width again or call HandleTableColumnResized.
                this.WidthInput.TextChanged -= new TextChangedEventHandler(this.WidthInput_TextChanged);
                this.WidthInput.Value = new decimal?(this.GetColumn().Width);
                this.WidthInput.TextChanged += new TextChangedEventHandler(this.WidthInput_TextChanged);
            }
        }
        private void WidthInput_TextChanged(object e, TextChangedEventArgs s) {
            // Runs only when a column is shown and the input parses as an integer.
            if ((this.GetColumn() != null) && this.WidthInput.GetIntValue().HasValue) {
                int x = this.WidthInput.GetIntValue().Value;
                // x is passed by reference with bounds 25 (0x19) and 1000 (0x3e8), so the call can
                // adjust it before it is stored.
                NumberUtil.MakeBetween(ref x, 0x19, 0x3e8);
                this.GetColumn().Width = x;
                AppIcons.GetWorkspace().HandleTableColumnResized(this.GetColumn());
            }
        }
        private void ResetWidthButton_Click(object e, RoutedEventArgs s) {
            int v = 80;
            // Sets the input to 80; the column width changes only if this assignment raises
            // TextChanged.
            this.WidthInput.Value = new decimal?((decimal)v);
        }
        public void NoOp() {
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void AddColumnChanged(EventHandler e) {
            EventHandler s = this.columnChanged;
            // Compare-and-swap loop: if another thread changed the field between the read and the
            // exchange, the returned value differs from v and the combine is retried on it.
            while (true) {
                EventHandler v = s;
                s = Interlocked.CompareExchange<EventHandler>(ref this.columnChanged, (EventHandler) Delegate.Combine(v, e), v);
                if (ReferenceEquals(s, v)) {
                    return;
                }
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveColumnChanged(EventHandler e) {
            EventHandler s = this.columnChanged;
            while (true) {
                EventHandler v = s;
                // Same retry loop as AddColumnChanged, using Delegate.Remove.
                s = Interlocked.CompareExchange<EventHandler>(ref this.columnChanged, (EventHandler) Delegate.Remove(v, e), v);
                if (ReferenceEquals(s, v)) {
                    return;
                }
            }
        }
        protected void RaiseColumnChanged() {
            // No subscribers leaves the field null, and then nothing is invoked.
            this.columnChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
