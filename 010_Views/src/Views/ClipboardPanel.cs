/*
 * Edits a list of text lines, capped at MaxItems. Each line is shown as a row in a stack panel,
 * with a text box and a remove button, and an add button is placed in the grid beside the panel.
 * Row i in the panel matches entry i in clipboardLines, and each edit finds a row's index among
 * the panel's DockPanel children. Edits made through the panel detach
 * ItemsCollection_CollectionChanged first, change both the list and the rows directly, then
 * reattach it. PasteFromClipboard parses clipboard text as a table and either replaces the list or
 * appends to it.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cls = Morph.CSContracts.StringCollection;

namespace Views
{
	internal sealed class ClipboardPanel : UserControl
	{
		private const int MaxItems = 100;

		/// <summary>
		/// This is shared with callers through GetListOfUrlsFromPanel and SetListOfUrls, so the
		/// panel and its owner edit the same collection.
		/// </summary>
		private Cls clipboardLines = new Cls();
		/// <summary>
		/// Raised when text is typed in a row, separately from itemsUpdated, which fires when rows
		/// are added, removed or pasted.
		/// </summary>
		private EventHandler itemTextChanged;
		private EventHandler itemsUpdated;
		private SelectionChangedHandler columnHeaderFound;
		private readonly Grid grid;
		private readonly StackPanel firstFewLinesPanel = new StackPanel();
		private readonly ActionButton addButton;

		public ClipboardPanel()
		{
			grid = new Grid();
			WpfUtil.AddGridRow(grid);
			WpfUtil.AddGridRow(grid);
			Content = grid;

			WpfUtil.AddToGrid(firstFewLinesPanel, grid, 0, 0, 1, 1);

			addButton = ControlFactory.CreateActionButton(
				StringTable.GetString(-891062096),
				AppContext.GetImage(StringTable.GetString(-891080294)),
				null, null, 16, 16, null, HorizontalAlignment.Center, VerticalAlignment.Center, null,
				new RoutedEventHandler(AddButtonClicked));

			WpfUtil.AddToGrid(addButton, grid, 0, 1, 1, 1);
			UpdateListBox();
		}

		public event EventHandler ItemsUpdated
		{
			add { itemsUpdated += value; }
			remove { itemsUpdated -= value; }
		}

		public event SelectionChangedHandler ColumnHeaderFound
		{
			add { columnHeaderFound += value; }
			remove { columnHeaderFound -= value; }
		}

		public void AddItemTextChangedHandler(EventHandler handler)
		{
			itemTextChanged += handler;
		}

		public void RemoveItemTextChangedHandler(EventHandler handler)
		{
			itemTextChanged -= handler;
		}

		/// <summary>
		/// Discards every row and builds one per list entry, so the old text boxes are replaced and
		/// any caret in them is lost.
		/// </summary>
		public void UpdateListBox()
		{
			firstFewLinesPanel.Children.Clear();
			foreach (string line in clipboardLines)
				AddLineRow(line);
		}

		private void AddLineRow(string text)
		{
			var row = new DockPanel { LastChildFill = true };
			TextBox textBox = ControlFactory.CreateTextBox(text, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Center,
				new TextChangedEventHandler(LineTextBox_TextChanged));
			Morph.Controls.ImageButton removeButton = ControlFactory.CreateImageButton(
				AppContext.GetImage(StringTable.GetString(-891080422)),
				StringTable.GetString(-891080422),
				null, null, 16, 16, new Thickness(5, 5, 0, 5), HorizontalAlignment.Left, VerticalAlignment.Center, null,
				new RoutedEventHandler((sender, e) =>
				{
					// With the rebuild handler detached, only this one row is removed and the
					// others are kept. The clicked row's position among the DockPanel rows is its
					// index in the list.
					clipboardLines.CollectionChanged -= ItemsCollection_CollectionChanged;
					var parentRow = (DockPanel)((Morph.Controls.ImageButton)sender).Parent;
					int index = firstFewLinesPanel.Children.OfType<DockPanel>().ToList().IndexOf(parentRow);
					GetListOfUrlsFromPanel().RemoveAt(index);
					firstFewLinesPanel.Children.Remove(parentRow);
					clipboardLines.CollectionChanged += ItemsCollection_CollectionChanged;
					OnItemsUpdated(EventArgs.Empty);
				}));
			DockPanel.SetDock(textBox, Dock.Left);
			DockPanel.SetDock(removeButton, Dock.Right);
			row.Children.Add(removeButton);
			row.Children.Add(textBox);
			firstFewLinesPanel.Children.Add(row);
		}

		/// <summary>
		/// An empty or null list fails the check, and focus moves to the add button.
		/// </summary>
		public bool CommitChangesIfAppropriate(string caption)
		{
			if (CollectionUtil.IsListNullOrEmpty(clipboardLines))
			{
				addButton.Focus();
				DialogService.ErrorBox(StringTable.GetString(-891062114), null);
				return false;
			}
			return true;
		}

		private void AddButtonClicked(object sender, RoutedEventArgs e)
		{
			clipboardLines.CollectionChanged -= ItemsCollection_CollectionChanged;
			// The entry and the row are both appended at the end, which keeps row and entry
			// indexes equal.
			clipboardLines.Add(string.Empty);
			AddLineRow(string.Empty);
			clipboardLines.CollectionChanged += ItemsCollection_CollectionChanged;
			OnItemsUpdated(EventArgs.Empty);
		}

		private void LineTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Without detaching, the indexer assignment would trigger a rebuild that replaces the
			// text box being typed in.
			clipboardLines.CollectionChanged -= ItemsCollection_CollectionChanged;
			var textBox = (TextBox)sender;
			var row = (DockPanel)textBox.Parent;
			int index = firstFewLinesPanel.Children.OfType<DockPanel>().ToList().IndexOf(row);
			clipboardLines[index] = textBox.Text;
			clipboardLines.CollectionChanged += ItemsCollection_CollectionChanged;
			OnItemTextChanged(EventArgs.Empty);
		}


		//						G E T    F R O M    T A B L E


		public async void PasteFromClipboard()
		{
			// An exception escaping an async void method cannot be caught by its caller, so every
			// failure is handled here. The handler also resets the wait cursor and busy indicator.
			try
			{
				// The dialog supplies the decimal separator and tells whether the data has a
				// header row and several columns. A false result ends the paste with no change.
				if (!ManyFieldsDialogue.OkToPasteIntoAnyTableFields(out DecimalSeparator decimalSeparator, out bool hasUnspecifiedAutoColumnHeaders, out bool multipleColumns))
					return;
				string text = Clipboard.GetText();
				if (string.IsNullOrEmpty(text))
					return;

				Mouse.OverrideCursor = Cursors.Wait;
				BusyIndicator.Show(StringTable.GetString(-891062801), 500);
				// Parsing runs on a worker thread with commas as the separator, which keeps the UI
				// responsive.
				Dataset dataset = await Task.Run(() =>
					ClipboardTextImportDriver.ParseDataset(text, true,
						new TextSeparator(TextSeparatorType.Comma), decimalSeparator));

				BusyIndicator.Hide();

				// A single row with a header present holds only the header, so there is nothing to
				// paste.
				if (dataset.IsEmpty || (dataset.Length == 1 && !hasUnspecifiedAutoColumnHeaders))
				{
					Mouse.OverrideCursor = null;
					MessageBoxUtil.InformationMessageBox(StringTable.GetString(-891061950));
					return;
				}
				var items = new List<string>();
				// Skips row 0 when it is a header and reads at most MaxItems values from the first
				// column; the header does not count against MaxItems.
				for (int i = hasUnspecifiedAutoColumnHeaders ? 0 : 1; i <= Math.Min(dataset.Length - 1, MaxItems - (hasUnspecifiedAutoColumnHeaders ? 1 : 0)); i++)
				{
					Cell cell = dataset.RefCell(0, i);
					string loc = cell.ToString();
					items.Add(loc);
				}
				Mouse.OverrideCursor = null;
				if (multipleColumns)
				{
					if (!hasUnspecifiedAutoColumnHeaders)
					{
						Cell cell = dataset.RefCell(0, 0);
						OnColumnHeaderFound(new ConnectorErrorEventArgs(cell.ToString()));
					}
					// Process entire table clipboard, which is now already converted into a list.
					clipboardLines.CollectionChanged -= ItemsCollection_CollectionChanged;
					// With several columns, the pasted values replace the whole list instead of
					// being appended.
					clipboardLines.Clear();
					clipboardLines.AddRange(items.Take(MaxItems));
					UpdateListBox();
					clipboardLines.CollectionChanged += ItemsCollection_CollectionChanged;
					OnItemsUpdated(EventArgs.Empty);
					// This counts data rows, leaving out any header. More than MaxItems means
					// values were dropped, so the user is told.
					if (dataset.Length - (hasUnspecifiedAutoColumnHeaders ? 0 : 1) > MaxItems)
						MessageBoxUtil.InformationMessageBox(string.Format(StringTable.GetString(-891061954), MaxItems));
					return;
				}

				// Process the the first column: only! And that is a list.
				int numAdded = items.Count;
				// Only the room left is filled: with 90 lines and 20 pasted values, numAdded
				// becomes 10.
				if (clipboardLines.Count + items.Count > MaxItems)
					numAdded = MaxItems - clipboardLines.Count;
				if (numAdded <= 0)
				{
					MessageBoxUtil.ErrorMessageBox(string.Format(StringTable.GetString(-891061832), MaxItems));
					return;
				}
				clipboardLines.CollectionChanged -= ItemsCollection_CollectionChanged;
				for (int i = 0; i <= numAdded - 1; i++)
				{
					clipboardLines.Add(items[i]);
				}
				UpdateListBox();
				clipboardLines.CollectionChanged += ItemsCollection_CollectionChanged;
				OnItemsUpdated(EventArgs.Empty);
				// Reports when fewer values were added than the clipboard had data rows.
				if (numAdded != dataset.Length - (hasUnspecifiedAutoColumnHeaders ? 0 : 1))
				{
					string missing = numAdded == 1 ? StringTable.GetString(-891062230) : StringTable.GetString(-891062185);
					MessageBoxUtil.InformationMessageBox(string.Format(StringTable.GetString(-891062212), ContractsUtil.QuantityString(numAdded, StringTable.GetString(-891084455)), missing, MaxItems));
				}
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				BusyIndicator.Hide();
				ActionLogger.LogExceptionAsError(ex, StringTable.GetString(-891091695));
				DialogService.ErrorBox(string.Format(StringTable.GetString(-891062790), ex.Message), null);
			}
		}

		/// <summary>
		/// Returns the live collection, so changes made through it affect the panel.
		/// </summary>
		public Cls GetListOfUrlsFromPanel() { return clipboardLines; }

		/// <summary>
		/// The rows are rebuilt for the new list. After that, any change made to the list outside
		/// the panel rebuilds them as well.
		/// </summary>
		public void SetListOfUrls(Cls list)
		{
			clipboardLines = list;
			UpdateListBox();
			clipboardLines.CollectionChanged += ItemsCollection_CollectionChanged;
		}

		private void ItemsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { UpdateListBox(); }

		private void UpdateAddButtonEnabledState()
		{
			addButton.IsEnabled = clipboardLines.Count < MaxItems;
		}

		protected void OnItemTextChanged(EventArgs e)
		{
			itemTextChanged?.Invoke(this, e);
		}

		protected void OnItemsUpdated(EventArgs e)
		{
			itemsUpdated?.Invoke(this, e);
		}

		protected void OnColumnHeaderFound(ConnectorErrorEventArgs e)
		{
			columnHeaderFound?.Invoke(this, e);
		}
	}
}
