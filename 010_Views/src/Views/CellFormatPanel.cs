/*
 * Hosts a column-format editor in a panel. LoadColumn points the panel at a table column and
 * passes the column's current format to FormatEditor. SaveFormat writes the edited format and the
 * mode selector's choice to the application's format settings, then raises the changed
 * notification. SaveFormat uses the column name that LoadColumn stored, so LoadColumn has to run
 * first.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.FSContracts.Util;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
	internal sealed partial class CellFormatPanel : UserControl, EditorBase3
	{
		/// <summary>
		/// Maps the two-entry mode selector to a flag: index 1 gives true, and any other index
		/// gives false, including -1 when nothing is selected.
		/// </summary>
		private bool GetSelectionType()
		{
			return this.ModeSelector.SelectedIndex == 1;
		}

		private void SetSelectionType(bool value)
		{
			this.ModeSelector.SelectedIndex = (value ? 1 : 0);
		}

		public CellFormatPanel()
		{
			this.InitializeComponent();
			this.FormatEditor.InitializeEditor();
		}

		public void RefreshEditor()
		{
			this.FormatEditor.RefreshView();
		}

		public void LoadColumn(Table table, MetaDataset metaDataset, string columnName)
		{
			// The previous editor is disposed before any state changes. This runs even when the
			// new column name is empty and the method returns early, in which case nothing is
			// loaded into the editor.
			this.DisposeEditor();
			this.metaDataset = metaDataset;
			this.table = table;
			this.columnName = columnName;
			if (string.IsNullOrEmpty(this.columnName))
			{
				return;
			}
			Column column = this.table.Columns.FindByKey(this.columnName);
			// A column not found in the table gives default(ColumnFormat), so the editor is loaded
			// with that default value instead of a stored format.
			ColumnFormat columnFormat = (column != null) ? column.Format : default(ColumnFormat);
			CellSet cellSet = new CellSet();
			this.FormatEditor.LoadFormat(cellSet, this.metaDataset, this.columnName, columnFormat);
		}

		public void DisposeEditor()
		{
			this.FormatEditor.Dispose();
		}

		public void SaveFormat()
		{
			AppServices.GetFormatSettings().SaveColumnFormat(this.columnName, this.FormatEditor.GetFormat(), this.GetSelectionType());
			this.OnChanged();
		}

		public bool CanApply()
		{
			return true;
		}

		public void AddChangedHandler(EventHandler handler)
		{
			// Reads the current delegate list, combines the new handler into it, and swaps the
			// result in only if no other thread changed the field in the meantime. On a race, the
			// loop retries with the value it found.
			EventHandler eventHandler = this.changedHandler;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler combined = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, combined, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public void RemoveChangedHandler(EventHandler handler)
		{
			EventHandler eventHandler = this.changedHandler;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler combined = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, combined, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		protected void OnChanged()
		{
			// The field is copied first, so a handler removed on another thread between the null
			// check and the call can't lead to invoking null.
			EventHandler eventHandler = this.changedHandler;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, EventArgs.Empty);
		}

		private MetaDataset metaDataset;

		private Table table;

		private EventHandler changedHandler;

		/// <summary>
		/// Empty until LoadColumn stores a name; SaveFormat saves under whatever value is held
		/// here.
		/// </summary>
		private string columnName = string.Empty;
	}
}
