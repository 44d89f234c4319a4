/*
 * Keeps a master list of named entries and copies a filtered, optionally sorted subset of it into
 * the list control. Both SetStringItems overloads rebuild the master list, clear any filter and
 * refresh the remove button. Removing entries updates both lists and raises ItemsChanged. The
 * name, tag and index queries read the master list, so they also return entries that the current
 * filter hides.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

internal sealed partial class ItemSelectorPanel : UserControl
{
	/// <summary>
	/// Holds every entry, while the list control shows only those that pass the filter.
	/// </summary>
	private readonly List<NamedEntry> items = new List<NamedEntry>();
	private string defaultText = string.Empty;
	private EventHandler? itemsChanged;

	public ItemSelectorPanel()
	{
		this.InitializeComponent();
	}

	public void SetStringItems(IEnumerable<string> names, bool sortItems)
	{
		this.items.Clear();
		foreach (string current in names)
		{
			// Stores the raw name together with its ApplyDefaultText result, with no tag.
			this.items.Add(new NamedEntry(current, this.ApplyDefaultText(current), null));
		}
		// An empty filter puts every entry back into the list control.
		this.FilterItems(string.Empty, sortItems);
		this.UpdateRemoveButton();
	}

	public void SetStringItems(IEnumerable<Tuple<string, object?>> entries, bool sortItems)
	{
		this.items.Clear();
		foreach (Tuple<string, object?> current in entries)
		{
			this.items.Add(new NamedEntry(current.Item1, this.ApplyDefaultText(current.Item1), current.Item2));
		}
		this.FilterItems(string.Empty, sortItems);
		this.UpdateRemoveButton();
	}

	private void OnItemsListSelectionChanged(object sender, SelectionChangedEventArgs args)
	{
		this.UpdateRemoveButton();
	}

	private void OnRemoveButtonClick(object sender, RoutedEventArgs args)
	{
		int selectedIndex = this.ItemsList.SelectedIndex;
		// Copies the selection first, because removing from the list control changes SelectedItems
		// during the loop.
		List<NamedEntry> list = this.ItemsList.SelectedItems.Cast<NamedEntry>().ToList();
		for (int i = list.Count - 1; i >= 0; i--)
		{
			// Entries also leave the master list, so a later filter change will not bring them
			// back.
			this.items.Remove(list[i]);
			this.ItemsList.Items.Remove(list[i]);
		}
		// Keeps the selection near its old place. For example, with selectedIndex 4 and 3 items
		// left, index 2 is selected. An empty list gives -1, which clears the selection.
		this.ItemsList.SelectedIndex = (selectedIndex <= this.ItemsList.Items.Count - 1) ? selectedIndex : (this.ItemsList.Items.Count - 1);
		this.OnItemsChanged(EventArgs.Empty);
	}

	private void UpdateRemoveButton()
	{
		this.RemoveButton.IsEnabled = (this.ItemsList.SelectedItems.Count > 0);
	}

	public List<string> GetItemNames()
	{
		if (this.items is null)
		{
			return new List<string>();
		}
		return this.items.Select(static p => p.Name ?? string.Empty).ToList();
	}

	public bool HasItems()
	{
		return !CollectionUtil.IsListNullOrEmpty(this.items);
	}

	public List<string> GetSelectedNames()
	{
		if (!this.HasSelection())
		{
			return new List<string>();
		}
		return this.ItemsList.SelectedItems.Cast<NamedEntry>().Select(static p => p.Name ?? string.Empty).ToList();
	}

	public bool HasSelection()
	{
		return this.ItemsList.SelectedItems.Count > 0;
	}

	public List<object?> GetItemObjects()
	{
		if (this.items is null)
		{
			return new List<object?>();
		}
		return this.items.Select(static p => p.Tag).ToList();
	}

	public List<int> GetItemIndexes()
	{
		if (this.items is null)
		{
			return new List<int>();
		}
		return this.items.Select(static p => p.Index).ToList();
	}

	public bool TryRequireItems(string message, Action? onEmpty)
	{
		// If there are no names, runs the optional callback, focuses the list and shows an error
		// that wraps the message in two resource strings, then returns false so the caller can
		// stop. Returns true when at least one name exists.
		if (CollectionUtil.IsListNullOrEmpty(this.GetItemNames()))
		{
			if (onEmpty is not null)
			{
				onEmpty();
			}
			this.FocusList();
			MessageDialogs.ShowError(Strings.F_6_21 + message + Strings.F_6_22, this);
			return false;
		}
		return true;
	}

	public void ClearSource()
	{
		this.ItemsList.ItemsSource = null;
	}

	public void FocusList()
	{
		this.ItemsList.Focus();
	}

	public Brush? HighlightBrush
	{
		get
		{
			return this.ItemsList.GetBorderBrush();
		}
		set
		{
			this.ItemsList.SetBorderBrush(value);
		}
	}

	public string GetText()
	{
		return this.RemoveButton.Text;
	}

	public void SetText(string text)
	{
		this.RemoveButton.Text = text;
	}

	public string GetDefaultText()
	{
		return this.defaultText;
	}

	public void SetDefaultText(string text)
	{
		this.defaultText = text;
	}

	private string ApplyDefaultText(string name)
	{
		// Returns the name unchanged unless it is empty and a default text is set. For example, ""
		// with a default of "(none)" gives "(none)". A null name passes through unchanged.
		if (!(name == string.Empty) || string.IsNullOrEmpty(this.GetDefaultText()))
		{
			return name;
		}
		return this.GetDefaultText();
	}

	public void SelectAllItems()
	{
		this.ItemsList.SelectAll();
	}

	public void ClearSelection()
	{
		this.ItemsList.UnselectAll();
	}

	public void ResetItems()
	{
		this.ItemsList.ToggleAllItems();
	}

	public void SortItems(bool sortItems)
	{
		if (sortItems)
		{
			WpfUtil.SortItemsControl(this.ItemsList, ResourceStrings.aau(-1182738537), new ListSortDirection?(ListSortDirection.Ascending));
			return;
		}
		WpfUtil.SortItemsControl(this.ItemsList, ResourceStrings.aau(-1182738537), null);
	}

	public void FilterItems(string filter, bool sortItems)
	{
		List<NamedEntry> list = new List<NamedEntry>();
		if (!string.IsNullOrEmpty(filter))
		{
			// Matches a case-insensitive substring of the raw name. An entry with a null name
			// never matches a non-empty filter.
			list = this.items.Where(p => p.Name != null && p.Name.Contains(filter, StringComparison.InvariantCultureIgnoreCase)).ToList();
		}
		else
		{
			// With no filter, the master list itself is enumerated and is not copied.
			list = this.items;
		}
		this.ItemsList.Items.Clear();
		foreach (NamedEntry current in list)
		{
			this.ItemsList.Items.Add(current);
		}
		this.SortItems(sortItems);
	}

	public event EventHandler ItemsChanged
	{
		add
		{
			// Adds the handler by compare-and-swap: it combines with a snapshot and stores the
			// result only if the field still holds that snapshot, otherwise it retries with the
			// value it found.
			EventHandler? eventHandler = this.itemsChanged;
			EventHandler? eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref this.itemsChanged, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler? eventHandler = this.itemsChanged;
			EventHandler? eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler? value2 = (EventHandler?)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref this.itemsChanged, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}

	protected void OnItemsChanged(EventArgs e)
	{
		// Runs on the calling thread. Here only a removal raises it, not SetStringItems.
		this.itemsChanged?.Invoke(this, e);
	}
}
