/*
 * A WPF user control that edits a list of strings, showing one row per string with a text box and
 * a remove button, plus an add button underneath. The entries collection is the source of truth:
 * any change made to it from outside fires OnEntriesCollectionChanged, which rebuilds every row.
 * When a row is added, removed or edited from the control itself, that handler is detached around
 * the write, so the list and its rows are changed together without a full rebuild. Pasting parses
 * tab-separated clipboard text on a worker thread, then either replaces the entries or appends to
 * them, up to MaxEntries. Content, focus-loss, modification and clipboard notifications go out
 * through events, and ClipboardUpdated relays an optional ClipboardMonitor that is attached on
 * Loaded and detached on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.FSContracts;
using Morph.Controls;
using Morph.Wpf.Common.Services;
using StringCollection = Morph.CSContracts.StringCollection;

namespace App.Views
{
	internal sealed class EntryListControl : UserControl
	{
		
		/// <summary>
		/// Field initializers run before this body, so entriesPanel and entries already exist when
		/// they are placed in the grid and rendered. The closing RebuildEntryRows renders the empty
		/// default collection and sets the add button's enabled state.
		/// </summary>
		public EntryListControl()
		{
			this.Loaded += new RoutedEventHandler(OnLoaded);
			this.Unloaded += new RoutedEventHandler(OnUnloaded);
			rootGrid = new Grid();
			WpfUtil.AddGridRows(rootGrid, GridLength.Auto, GridLength.Auto, GridLength.Auto);
			this.Content = rootGrid;

			WpfUtil.AddToGrid(entriesPanel, rootGrid, 0, 1);

			var text = ResourceStrings.bcp(1620422951);
			ImageSource icon = ImageResources.inb(ResourceStrings.bcp(1620327172));
			double? width = 25;
			Thickness? padding = new Thickness(0, 3, 0, 3);

			this.addButton = ControlFactory.dbs(text, icon, null, width, 16, 16, padding, null, HorizontalAlignment.Center, VerticalAlignment.Center, null, Orientation.Horizontal, null, new RoutedEventHandler(OnAddEntryClick));

			WpfUtil.AddToGrid(addButton, rootGrid, 0, 2);

			RebuildEntryRows();
		}

		public ClipboardMonitor GetClipboardMonitor()
		{
			return this.clipboardMonitor;
		}

		/// <summary>
		/// The monitor is only subscribed to in OnLoaded, so one set after the control has loaded
		/// is not listened to until the next Loaded event.
		/// </summary>
		public void SetClipboardMonitor(ClipboardMonitor value)
		{
			this.clipboardMonitor = value;
		}

		public Func<Task<string>> GetFetchTextFunc()
		{
			return this.fetchTextFunc;
		}

		
		/// <summary>
		/// When set, OnAddEntryClick awaits this for the new row's text and adds nothing if it
		/// yields null or empty. When null, a blank row is added.
		/// </summary>
		public void SetFetchTextFunc(Func<Task<string>> value)
		{
			this.fetchTextFunc = value;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (this.GetClipboardMonitor() != null)
			{
				this.GetClipboardMonitor().ClipboardChanged += new EventHandler(OnMonitorClipboardChanged);
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (this.GetClipboardMonitor() != null)
			{
				this.GetClipboardMonitor().ClipboardChanged -= new EventHandler(OnMonitorClipboardChanged);
			}
		}
		
		/// <summary>
		/// Relays the monitor's EventArgs unchanged, but listeners receive this control as the
		/// sender.
		/// </summary>
		private void OnMonitorClipboardChanged(object sender, EventArgs e)
		{
			OnClipboardUpdated(e);
		}
		
		/// <summary>
		/// Rows are recreated in collection order, so panel row i always stands for entries[i],
		/// which the index-based remove and edit handlers depend on. Each AddEntryRow focuses its
		/// new text box, so the last row ends up focused.
		/// </summary>
		public void RebuildEntryRows()
		{
			this.entriesPanel.Children.Clear();
			foreach (string data in entries)
			{
				AddEntryRow(data);
			}

			UpdateAddButtonState();
		}
		
		/// <summary>
		/// The button is added before the text box because LastChildFill gives the remaining width
		/// to the last child. With that order, the button docks right and the text box stretches
		/// across the rest.
		/// </summary>
		private void AddEntryRow(string data)
		{
			DockPanel dockPanel = new DockPanel();
			dockPanel.LastChildFill = true;

			TextBox textBox = ControlFactory.dbv(data, null, 24, new Thickness(0, 3, 0, 3), HorizontalAlignment.Stretch, VerticalAlignment.Center, new TextChangedEventHandler(OnEntryTextChanged), false);
			// Each row's loss of focus is reported as a single control-level EntryFocusLost event
			// with empty args.
			textBox.LostFocus += new RoutedEventHandler((s, e) => { OnEntryFocusLost(EventArgs.Empty); });

			ImageSource icon = ImageResources.inb(ResourceStrings.bcp(1620375751));
			ImageButton button = ControlFactory.dbt(icon, ResourceStrings.bcp(1620375751), 24, 24, 16, 16, null, null, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, new RoutedEventHandler(OnRemoveEntryClick));
			button.ImageMargin = 2;

			DockPanel.SetDock(textBox, Dock.Left);
			DockPanel.SetDock(button, Dock.Right);
			dockPanel.Children.Add(button);
			dockPanel.Children.Add(textBox);
			this.entriesPanel.Children.Add(dockPanel);
			textBox.Focus();
		}

		/// <summary>
		/// Checks run in order and stop at the first failure: an empty list when one is required,
		/// then any blank row when blanks are disallowed, then Confirmations.fhu unless
		/// SkipCustomValidation is set. On failure, focus (if given) runs first, then the offending
		/// control is focused, a message is shown and false is returned. argName is only passed on
		/// to Confirmations.fhu.
		/// </summary>
		public bool ValidateEntries(string argName, string argText, Action focus)
		{
			if (this.IsEntryRequired && CollectionUtil.IsListNullOrEmpty(this.entries))
			{
				if (focus != null)
				{
					focus();
				}

				this.addButton.Focus();
				MessageDialogs.fae(ResourceStrings.bcp(1620423369) + argText + ResourceStrings.bcp(1620349452), this);
				return false;
			}
			if (!this.AllowBlankEntries)
			{
				// Blankness is read from the rows' text boxes, not from the collection, so
				// whitespace-only text such as "  " fails here.
				foreach (DockPanel dp in this.entriesPanel.Children.OfType<DockPanel>())
				{
					TextBox textBox = dp.Children.OfType<TextBox>().FirstOrDefault();

					if (textBox != null && string.IsNullOrWhiteSpace(textBox.Text))
					{
						if (focus != null)
						{
							focus();
						}

						textBox.Focus();
						MessageDialogs.fae(StringUtil.UppercaseFirst(argText) + ResourceStrings.bcp(1620344055), this);
						return false;
					}
				}
			}

			// FindEntryTextBox lets the confirmation step map a failing string back to the row
			// that shows it.
			if (!this.SkipCustomValidation && !Confirmations.fhu(this.entries, (s) => { return FindEntryTextBox(s); }, argName, argText, focus))
			{
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Uses exact string equality and returns the first match, so with duplicate strings the
		/// earlier row is returned. Returns null when no row matches.
		/// </summary>
		private TextBox FindEntryTextBox(string data)
		{
			foreach (DockPanel dp in this.entriesPanel.Children.OfType<DockPanel>())
			{
				TextBox textBox = dp.Children.OfType<TextBox>().FirstOrDefault();

				if (textBox != null && textBox.Text == data)
				{
					return textBox;
				}
			}

			return null;
		}

		/// <summary>
		/// The clicked button's row position among the DockPanels is used as the index into
		/// entries. Detaching the handler stops RemoveAt from rebuilding every row, and the single
		/// row is removed directly instead.
		/// </summary>
		private void OnRemoveEntryClick(object sender, RoutedEventArgs e)
		{
			this.entries.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnEntriesCollectionChanged);

			DockPanel dp = (DockPanel)((ImageButton)sender).Parent;

			int index = this.entriesPanel.Children.OfType<DockPanel>().ToList().IndexOf(dp);
			this.GetEntries().RemoveAt(index);
			this.entriesPanel.Children.Remove(dp);

			this.entries.CollectionChanged += new NotifyCollectionChangedEventHandler(OnEntriesCollectionChanged);

			UpdateAddButtonState();
			OnEntriesModified(EventArgs.Empty);
		}
		
		/// <summary>
		/// The handler stays detached across the await, so a change to entries made by other code
		/// during the fetch does not rebuild rows. It is reattached both on the empty-result early
		/// return and on the normal path.
		/// </summary>
		private async void OnAddEntryClick(object sender, RoutedEventArgs e)
		{
			this.entries.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnEntriesCollectionChanged);

			string data = string.Empty;
			if (this.GetFetchTextFunc() != null)
			{
				data = await this.GetFetchTextFunc().Invoke();

				if (string.IsNullOrEmpty(data))
				{
					this.entries.CollectionChanged += new NotifyCollectionChangedEventHandler(OnEntriesCollectionChanged);
					return;
				}
			}

			this.GetEntries().Add(data);
			AddEntryRow(data);
			
			this.entries.CollectionChanged += new NotifyCollectionChangedEventHandler(OnEntriesCollectionChanged);

			UpdateAddButtonState();
			OnEntriesModified(EventArgs.Empty);
		}

		/// <summary>
		/// Writes the edited text back at the row's index without triggering a rebuild, which would
		/// recreate the text box mid-typing. Raises ContentChanged rather than EntriesModified.
		/// </summary>
		private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
		{
			this.entries.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnEntriesCollectionChanged);

			TextBox tb = (TextBox)sender;
			DockPanel dp = (DockPanel)tb.Parent;

			int index = this.entriesPanel.Children.OfType<DockPanel>().ToList().IndexOf(dp);
			this.entries[index] = tb.Text;

			this.entries.CollectionChanged += new NotifyCollectionChangedEventHandler(OnEntriesCollectionChanged);

			OnContentChanged(EventArgs.Empty);
		}

		public StringCollection GetEntries()
		{
			return this.entries;
		}

		/// <summary>
		/// Detaching from the old collection before swapping means its later changes no longer
		/// rebuild this control. Rows are rebuilt from the new collection before it is subscribed,
		/// and ContentChanged is raised last.
		/// </summary>
		public void SetEntries(StringCollection value)
		{
			if (this.entries != null)
			{
				this.entries.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnEntriesCollectionChanged);
			}

			this.entries = value;
			RebuildEntryRows();

			if (this.entries != null)
			{
				this.entries.CollectionChanged += new NotifyCollectionChangedEventHandler(OnEntriesCollectionChanged);
			}

			OnContentChanged(EventArgs.Empty);
		}

		public bool IsEntryRequired
		{
			get
			{
				return this.isEntryRequired;
			}

			set
			{
				this.isEntryRequired = value;
			}
		}

		public bool SkipCustomValidation
		{
			get
			{
				return this.skipCustomValidation;
			}

			set
			{
				this.skipCustomValidation = value;
			}
		}

		public bool AllowBlankEntries
		{
			get
			{
				return this.allowBlankEntries;
			}

			set
			{
				this.allowBlankEntries = value;
			}
		}

		/// <summary>
		/// Null means no cap. PasteFromClipboardAsync treats null as int.MaxValue. Setting this
		/// does not refresh the add button by itself; that happens on the next add, remove, rebuild
		/// or paste.
		/// </summary>
		public int? MaxEntries
		{
			get
			{
				return this.maxEntries;
			}

			set
			{
				this.maxEntries = value;
			}
		}

		public string AddButtonText
		{
			get
			{
				return this.addButton.Text;
			}

			set
			{
				this.addButton.Text = value;
			}
		}

		/// <summary>
		/// Affects only the rows that exist now. Rows made by a later RebuildEntryRows are editable
		/// again, and UpdateAddButtonState can re-enable the add button when MaxEntries is set.
		/// </summary>
		public void SetEntriesReadOnly()
		{
			this.addButton.IsEnabled = false;

			foreach (DockPanel dp in this.entriesPanel.Children.OfType<DockPanel>())
			{
				TextBox textBox = dp.Children.OfType<TextBox>().FirstOrDefault();
				if (textBox != null)
				{
					textBox.IsReadOnly = true;
				}

				Button button = dp.Children.OfType<Button>().FirstOrDefault();
				if (button != null)
				{
					button.IsEnabled = false;
				}
			}
		}

		private void OnEntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RebuildEntryRows();
		}
		
		/// <summary>
		/// Example with MaxEntries 3: two entries leave the button enabled, three disable it. With
		/// no cap the button's current state is left as it is.
		/// </summary>
		private void UpdateAddButtonState()
		{
			if (this.maxEntries != null)
			{
				this.addButton.IsEnabled = this.entries.Count < this.maxEntries;
			}
		}
		
		/// <summary>
		/// The clear goes through the collection, so when the handler is attached the rows are
		/// rebuilt, and the add button is updated, before EntriesModified is raised.
		/// </summary>
		public void ClearEntries()
		{
			this.GetEntries().Clear();
			OnEntriesModified(EventArgs.Empty);
		}

		public bool HasMultipleEntries()
		{
			return this.entries != null && this.entries.Count > 1;
		}

		/// <summary>
		/// Hands the live collection to ListEditorDialog.htn and returns whatever bool that call
		/// returns.
		/// </summary>
		public bool ShowEntriesEditor()
		{
			return ListEditorDialog<string>.htn(this.GetEntries(), string.Empty, ResourceStrings.bcp(1620413319), ResourceStrings.bcp(1620413365), null, null, Window.GetWindow(this));
		}

		public bool HasEntries()
		{
			return !CollectionUtil.IsListNullOrEmpty(this.entries);
		}
		
		/// <summary>
		/// Entries are joined with a separator from resources. Nothing is sent to the clipboard
		/// when the list is null or empty.
		/// </summary>
		public void ExportEntriesAsText()
		{
			if (!CollectionUtil.IsListNullOrEmpty(this.entries))
			{
				ClipboardHelper.lri(String.Join(ResourceStrings.bcp(1620360743), this.entries));
			}
		}

		/// <summary>
		/// Returns a column name only in the vertical-destination case when row 0 is skipped, and
		/// an empty string otherwise, including on cancel or error. Cancelling the separator dialog
		/// leaves the entries untouched. The parse runs on the thread pool, and the busy indicator
		/// is closed in a finally block even if parsing throws.
		/// </summary>
		public async Task<string> PasteFromClipboardAsync(DecimalSeparator argDecimal)
		{
			string columnName = string.Empty;
			bool firstRowContainsColumnNames = false;

			try
			{
				if (!SeparatorDialog.TryShowDialog(ref argDecimal, out ThousandSeparator thousandSeparator, ref firstRowContainsColumnNames, out bool destinationVertical, this.GetClipboardMonitor(), Window.GetWindow(this)))
				{
					return columnName;
				}

				int max = this.MaxEntries.HasValue ? this.MaxEntries.Value : int.MaxValue;

				string textToParse = Clipboard.GetText();

				if (!string.IsNullOrEmpty(textToParse))
				{
					Mouse.OverrideCursor = Cursors.Wait;
					BusyIndicator.jnc(ResourceStrings.bcp(1620422886), null, null, 500);

					Dataset dataset;
					try
					{
						dataset = await Task.Run(() => ClipboardTextImportDriver.ParseDataset(textToParse, true, new TextSeparator(TextSeparatorType.StringTab), argDecimal, thousandSeparator));
					}
					finally
					{
						BusyIndicator.jnd();
					}

					// With the flag false, a single row is all column name, so no values are left
					// to import.
					if (dataset.IsEmpty || (dataset.Length == 1 && !firstRowContainsColumnNames))
					{
						Mouse.OverrideCursor = null;
						MessageDialogs.fad(ResourceStrings.bcp(1620422805), this);
					}
					else
					{
						List<string> listText = new List<string>();
						// Rows run until Length or until max values are read, reading column 0. When
						// firstRowContainsColumnNames is false, index 0 is skipped and used below
						// as the column name. Example: Length 4, flag false, max 10 gives c =
						// 1..3, so three values.
						for (int c = firstRowContainsColumnNames ? 0 : 1; c < dataset.Length && listText.Count < max; c++)
						{
							Cell cell = dataset.RefCell(0, c);
							if (!cell.IsEmpty)
							{
								listText.Add(cell.ToString());
							}
							else
							{
								listText.Add(string.Empty);
							}
						}

						Mouse.OverrideCursor = null;
						// Vertical mode replaces the list. The loop has already capped listText at
						// max, so Take(max) adds no further limit. Example: Length 12, flag false,
						// max 10 reads c = 1..10, and since 12 > 10 the limit message is shown.
						if (destinationVertical)
						{
							if (!firstRowContainsColumnNames)
							{
								Cell cell = dataset.RefCell(0, 0);
								columnName = !cell.IsEmpty ? cell.ToString() : string.Empty;
							}

							StringCollection sc = new StringCollection();
							sc.AddRange(listText.Take(max));
							this.SetEntries(sc);

							this.UpdateAddButtonState();
							OnEntriesModified(EventArgs.Empty);

							if (dataset.Length > max)
							{
								MessageDialogs.fad(string.Format(ResourceStrings.bcp(1620422825), max), this);
							}
						}
						else
						{
							// Otherwise, values are appended to a copy of the current entries,
							// limited to the room left. Example: 7 existing, 5 parsed, max 10
							// gives count 3 and ten entries, and 3 differs from 5 so the
							// partial-import message is shown. With 10 already present, count is 0
							// and only an error is shown.
							StringCollection sc = this.GetEntries().Clone();
							int count = listText.Count;
							if ((sc.Count + listText.Count) > max)
							{
								count = max - sc.Count;
							}

							if (count <= 0)
							{
								MessageDialogs.fae(string.Format(ResourceStrings.bcp(1620422703), max), this);
							}
							else
							{
								for (int i = 0; i <= count - 1; i++)
								{
									sc.Add(listText[i]);
								}

								// Passing the copy through SetEntries moves the collection
								// subscription to it and rebuilds all rows in one step.
								this.SetEntries(sc);

								this.UpdateAddButtonState();
								OnEntriesModified(EventArgs.Empty);

								if (count != dataset.Length - (firstRowContainsColumnNames ? 0 : 1))
								{
									string moreMessage = count == 1 ? ResourceStrings.bcp(1620423101) : ResourceStrings.bcp(1620423046);
									MessageDialogs.fad(string.Format(ResourceStrings.bcp(1620423083), ContractsUtil.QuantityString(count, ResourceStrings.bcp(1620351258)), moreMessage, max), this);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				MessageDialogs.fae(ResourceStrings.bcp(1620321651) + ex.Message, this);
				columnName = string.Empty;
			}

			return columnName;
		}

		public bool ClipboardContainsText()
		{
			return WpfUtil.ClipboardContainsText();
		}
		
		/// <summary>
		/// Reflects and sets only the add button, not the row text boxes.
		/// </summary>
		public bool IsEntryBoxEnabled()
		{
			return this.addButton.IsEnabled;
		}

		public void SetEntryBoxEnabled(bool value)
		{
			this.addButton.IsEnabled = value;
		}

		/// <summary>
		/// Lock-free add: if another thread swapped the delegate between the read and the
		/// CompareExchange, the loop retries with the newer value. The event accessors below use
		/// the same pattern.
		/// </summary>
		public void AddContentChangedListener(EventHandler value)
		{
			EventHandler eventHandler = this.contentChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.contentChanged, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Removing a handler that was never added leaves the list unchanged, and removing the last
		/// one leaves the field null.
		/// </summary>
		public void RemoveContentChangedListener(EventHandler value)
		{
			EventHandler eventHandler = this.contentChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.contentChanged, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
		
		public event EventHandler EntryFocusLost
		{
			add
			{
				EventHandler eventHandler = this.entryFocusLost;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.entryFocusLost, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.entryFocusLost;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.entryFocusLost, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		public event EventHandler EntriesModified
		{
			add
			{
				EventHandler eventHandler = this.entriesModified;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.entriesModified, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.entriesModified;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.entriesModified, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		public event EventHandler ClipboardUpdated
		{
			add
			{
				EventHandler eventHandler = this.clipboardUpdated;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.clipboardUpdated, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.clipboardUpdated;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.clipboardUpdated, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		/// <summary>
		/// Copying the field to a local means a concurrent removal between the null check and the
		/// call cannot leave the call on null. The other raisers work the same way.
		/// </summary>
		protected void OnContentChanged(EventArgs e)
		{
			EventHandler eventHandler = this.contentChanged;
			if (eventHandler != null) eventHandler(this, e);
		}
		protected void OnEntryFocusLost(EventArgs e)
		{
			EventHandler eventHandler = this.entryFocusLost;
			if (eventHandler != null) eventHandler(this, e);
		}
		protected void OnEntriesModified(EventArgs e)
		{
			EventHandler eventHandler = this.entriesModified;
			if (eventHandler != null) eventHandler(this, e);
		}
		protected void OnClipboardUpdated(EventArgs e)
		{
			EventHandler eventHandler = this.clipboardUpdated;
			if (eventHandler != null) eventHandler(this, e);
		}

		private Grid rootGrid;

		/// <summary>
		/// Starts as an empty collection that is not yet subscribed; SetEntries subscribes it, and
		/// so does the reattach step in the add, remove and edit handlers.
		/// </summary>
		private StringCollection entries = new StringCollection();

		/// <summary>
		/// Holds one DockPanel per entry, in the same order as entries.
		/// </summary>
		private StackPanel entriesPanel = new StackPanel();

		private ImageTextButton addButton;

		private ClipboardMonitor clipboardMonitor;

		private Func<Task<string>> fetchTextFunc;

		private EventHandler contentChanged;

		private EventHandler entryFocusLost;

		private EventHandler entriesModified;

		private EventHandler clipboardUpdated;

		/// <summary>
		/// With the defaults, an empty list fails validation, while blank rows and the custom
		/// confirmation step are let through.
		/// </summary>
		private bool isEntryRequired = true;

		private bool skipCustomValidation = true;

		private bool allowBlankEntries = true;

		private int? maxEntries = null;
	}

}
