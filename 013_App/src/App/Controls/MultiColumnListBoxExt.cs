/*
 * Defines two WPF input controls. FilterComboBox wraps each value in a MissableItem and shows it
 * in one column without headers. It keeps the selection and the two-way bindable SelectedValue
 * string in step: a change to the property flows through SelectedValue_PropertyChanged,
 * ApplySelectedValue and SetSelectedItemValue into SelectedItem, and selection changes or losing
 * focus write the selected text back. CheckBoxListControl stacks one grid row per option inside a
 * scroll viewer and border. Each check box carries its value in Tag, and its Checked and Unchecked
 * events are forwarded to subscribers as string events.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App.Controls;


#region FilterComboBox
/// <summary>
/// Derived combo box for displaying and selecting string values.
/// </summary>
internal class FilterComboBox : MultiColumnComboBox<MissableItem>
{
	/// <summary>
	/// Binds two-way by default, so a binding on SelectedValue writes user selections back to its
	/// source without needing Mode=TwoWay.
	/// </summary>
	public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(nameof (SelectedValue), typeof (string), typeof (FilterComboBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedValue_PropertyChanged));

	/// <summary>
	/// When false, SetItemsFromStrings drops null and empty strings and treats an empty or null
	/// selected string as no selection.
	/// </summary>
	private bool _allowEmpty = false;

	/// <summary>
	/// Text shown for blank items in place of their empty value.
	/// </summary>
	private string _nullReplacementName = string.Empty;

	/// <summary>
	/// Shows one headerless column bound to MissableItem.Value.
	/// </summary>
	public FilterComboBox()
	{
		this.ShowColumnHeaders = false;
		this.DisplayValuePropertyName = nameof (MissableItem.Value);
		this.IsMissingPropertyName = nameof (MissableItem.IsMissing);
		this.SetColumns(new List<GridColumnDefinition>
		{
			new GridColumnDefinition(string.Empty, nameof (MissableItem.Value))
		});
	}

	public bool GetIncludeBlankItems()
	{
		return _allowEmpty;
	}

	public void SetIncludeBlankItems(bool val)
	{
		_allowEmpty = val;
	}

	public string GetBlankDisplayValue()
	{
		return _nullReplacementName;
	}

	public void SetBlankDisplayValue(string val)
	{
		_nullReplacementName = val;
	}

	/// <summary>
	/// Example: items {"a", "", null, "b"} gives a and b when blanks are excluded, and all four
	/// when included, with "" and null showing the blank display value. A selected "" selects a
	/// blank item only when blanks are included; a selected null always means no selection.
	/// </summary>
	public void SetItemsFromStrings(IEnumerable<string> items, string? selectedItem, bool stringIgnoreCase)
	{
		List<MissableItem> itemsList = new List<MissableItem>();
		if (items != null)
		{
			foreach (string str in items)
			{
				if (this.GetIncludeBlankItems() || !string.IsNullOrEmpty(str))
				{
					MissableItem i = new MissableItem(str, false);
					if (string.IsNullOrEmpty(str))
					{
						i.DisplayValue = this.GetBlankDisplayValue();
					}
					itemsList.Add(i);
				}
			}
		}

		// With stringIgnoreCase, matching uses the invariant-culture case-insensitive comparer, so
		// "ABC" and "abc" are the same item.
		MissableItemComparer comparer = stringIgnoreCase ? new MissableItemComparer(StringComparer.InvariantCultureIgnoreCase) : new MissableItemComparer();
		if ((this.GetIncludeBlankItems() && selectedItem != null) || !string.IsNullOrEmpty(selectedItem))
		{
			this.Initialize(itemsList, new MissableItem(selectedItem, false), comparer, 0);
		}
		else
		{
			this.Initialize(itemsList, null, comparer, 0);
		}
	}


	/// <summary>
	/// Null entries are skipped. The caller's non-generic comparer is wrapped so it compares the
	/// values inside the MissableItems.
	/// </summary>
	public void SetItems(IEnumerable? items, object? selectedItem, IEqualityComparer comparer)
	{
		List<MissableItem> itemsList = new List<MissableItem>();
		if (items != null)
		{
			foreach (object? i in items)
			{
				if (i is not null)
				{
					itemsList.Add(new MissableItem(i, false));
				}
			}
		}

		if (selectedItem != null)
		{
			this.Initialize(itemsList, new MissableItem(selectedItem, false), new MissableItemComparer(comparer), 0);
		}
		else
		{
			this.Initialize(itemsList, null, new MissableItemComparer(comparer), 0);
		}
	}

	/// <summary>
	/// Returns the wrapped value, not the MissableItem, or null when nothing is selected.
	/// </summary>
	public object? GetSelectedItemValue()
	{
		return (this.SelectedItem != null ? this.SelectedItem.Value : null);
	}

	/// <summary>
	/// Assigns a fresh wrapper rather than an entry from Items, so matching an existing entry
	/// relies on the comparer given at initialization.
	/// </summary>
	public void SetSelectedItemValue(object? val)
	{
		this.SelectedItem = (val != null ? new MissableItem(val, false) : null);
	}

	public MissableItem? GetSelectedMissableItem()
	{
		 return (this.SelectedItem);
	}

	public void ClearSelection()
	{
		this.Clear(false);
	}

	/// <summary>
	/// Uses object.Equals rather than the comparer passed at initialization, so this check is
	/// case-sensitive. A non-string value matches only if its own Equals accepts the string.
	/// </summary>
	public bool ContainsItem(string val)
	{
		return this.Items.Any(i => object.Equals(i.Value, val));
	}

	/// <summary>
	/// Static callback for every FilterComboBox instance. WPF calls it only when the effective
	/// value changes, so writing back the same text does not re-enter it.
	/// </summary>
	private static void SelectedValue_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		FilterComboBox? filterComboBox = d as FilterComboBox;
		filterComboBox?.ApplySelectedValue(e.NewValue as string);
	}

	/// <summary>
	/// Property is used for data bindings
	/// </summary>
	public string SelectedValue
	{
		// Null is reported as an empty string to bindings.
		get => GetValue(FilterComboBox.SelectedValueProperty) as string ?? string.Empty;
		set => SetValue(FilterComboBox.SelectedValueProperty, value);
	}

	public void ApplySelectedValue(string? val)
	{
		this.SetSelectedItemValue(val);
	}

	/// <summary>
	/// Non-string values give null here, which clears SelectedValue.
	/// </summary>
	public string? GetSelectedValueText()
	{
		return this.GetSelectedItemValue() as string;
	}

	/// <summary>
	/// Copies the selection into SelectedValue before the base handling runs.
	/// </summary>
	protected override void OnSelectionChanged(SelectionChangedEventArgs e)
	{
		this.SelectedValue = this.GetSelectedValueText();
		base.OnSelectionChanged(e);
	}

	/// <summary>
	/// Writes SelectedValue again on focus loss so the bound source holds the final selection.
	/// </summary>
	protected override void OnLostFocus(RoutedEventArgs e)
	{
		this.SelectedValue = this.GetSelectedValueText();
		base.OnLostFocus(e);
	}
}
#endregion

#region CheckBoxListControl
internal sealed class CheckBoxListControl : UserControl
{
	/// <summary>
	/// Read only by ValidateSelection.
	/// </summary>
	private bool _requireSelection;

	/// <summary>
	/// Null gives rows an Auto height. A value affects only rows added after it is set.
	/// </summary>
	private int? _rowHeight;

	private readonly DragScrollViewer _scrollViewer;

	private readonly Border _border;

	private readonly Grid _grid;

	private StringEventHandler? _itemChecked;

	private StringEventHandler? _itemUnchecked;

	/// <summary>
	/// Kept in the order options were added; Get/SetCheckedIndexes rely on that order as positions.
	/// </summary>
	private List<DragCheckBox> _checkBoxes = new List<DragCheckBox>();

	/// <summary>
	/// Used for check boxes created later by AddOption; SetSelectedStyle changes it for later rows
	/// only.
	/// </summary>
	private Thickness _checkBoxMargin = new Thickness(5, 0, 0, 0);

	public CheckBoxListControl()
	{
		this._grid = new Grid();
		// Column 0 sizes to the optional images; column 1 takes the remaining width for the check
		// boxes.
		WpfUtil.AddGridColumns(this._grid, new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star) });
		this._scrollViewer = ControlFactory.CreateScrollViewer(this._grid, false, new Thickness(1), ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);
		this._border = ControlFactory.CreateBorder(this._scrollViewer, ResourceStrings.Get(-1182742828), ResourceStrings.Get(-1182743248), null, null, new CornerRadius(2), null);
		this.Content = this._border;
	}

	public bool GetRequireSelection()
	{
		return this._requireSelection;
	}

	public void SetRequireSelection(bool val)
	{
		this._requireSelection = val;
	}

	public int? GetRowHeight()
	{
		return this._rowHeight;
	}

	public void SetRowHeight(int? val)
	{
		this._rowHeight = val;
	}

	public void AddOption(string value, bool isChecked, string? description, System.Windows.Media.ImageSource? image)
	{
		RowDefinition rowDefinition = new RowDefinition();
		int? rowHeight = this.GetRowHeight();
		rowDefinition.Height = rowHeight.HasValue ? new GridLength(rowHeight.Value) : GridLength.Auto;
		this._grid.RowDefinitions.Add(rowDefinition);

		// The description is appended after a resource separator only when it is not blank.
		string text = value + (string.IsNullOrWhiteSpace(description) ? string.Empty : ResourceStrings.Get(-1182743288) + description);
		TextBlock textBlock = ControlFactory.CreateTextBlock(text, new Thickness(3), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null, null);
		// The value is stored in Tag, which the event handlers and the value/index methods read
		// back.
		DragCheckBox checkBox = ControlFactory.CreateDragCheckBox(textBlock, isChecked, this._checkBoxMargin, value, HorizontalAlignment.Left, VerticalAlignment.Center, this.CheckBox_Checked, this.CheckBox_Unchecked);
		this._checkBoxes.Add(checkBox);
		// Count - 1 is the row just added, so the check box and image share that row.
		WpfUtil.AddToGrid(checkBox, this._grid, 1, this._grid.RowDefinitions.Count - 1, 1, 1);

		if (image != null)
		{
			// The image is sized to the source's own width and height.
			System.Windows.Controls.Image img = ControlFactory.CreateImage(image, image.Width, image.Height, new Thickness(0, 0, 3, 0), HorizontalAlignment.Left, VerticalAlignment.Center, null);
			WpfUtil.AddToGrid(img, this._grid, 0, this._grid.RowDefinitions.Count - 1, 1, 1);
		}
	}

	public void AddOptions(IEnumerable<string> values)
	{
		foreach (string value in values)
		{
			this.AddOption(value, false, null, null);
		}
	}

	private void CheckBox_Checked(object sender, RoutedEventArgs e)
	{
		// A Tag that is not a string gives a null value in the raised event.
		string? value = ((DragCheckBox)sender).Tag as string;
		this.RaiseItemChecked(value);
	}

	private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
	{
		string? value = ((DragCheckBox)sender).Tag as string;
		this.RaiseItemUnchecked(value);
	}

	/// <summary>
	/// Removes rows, children and the tracked boxes; subscribers to the checked/unchecked events
	/// stay attached.
	/// </summary>
	public void Clear()
	{
		this._grid.Children.Clear();
		this._grid.RowDefinitions.Clear();
		this._checkBoxes = new List<DragCheckBox>();
	}

	/// <summary>
	/// Only boxes that are exactly false are changed; indeterminate (null) boxes are left as they
	/// are.
	/// </summary>
	public void CheckAll()
	{
		foreach (DragCheckBox checkBox in this._checkBoxes)
		{
			if (checkBox.IsChecked == false)
			{
				checkBox.IsChecked = true;
			}
		}
	}

	public void UncheckAll()
	{
		foreach (DragCheckBox checkBox in this._checkBoxes)
		{
			if (checkBox.IsChecked == true)
			{
				checkBox.IsChecked = false;
			}
		}
	}

	/// <summary>
	/// The Tag cast expects every box's Tag to be a string; the result follows the order options
	/// were added.
	/// </summary>
	public List<string> GetCheckedValues()
	{
		List<string> values = new List<string>();
		foreach (DragCheckBox checkBox in this._checkBoxes)
		{
			if (checkBox.IsChecked == true)
			{
				values.Add((string)checkBox.Tag);
			}
		}
		return values;
	}

	/// <summary>
	/// Sets every box, checked exactly when its Tag text is in values; duplicates in values have no
	/// extra effect.
	/// </summary>
	public void SetCheckedIndexes(List<string> values)
	{
		foreach (DragCheckBox checkBox in this._checkBoxes)
		{
			string value = checkBox.Tag.ToString()!;
			checkBox.IsChecked = values.Contains(value);
		}
	}

	public List<int> GetCheckedIndexes()
	{
		List<int> indexes = new List<int>();
		for (int i = 0; i < this._checkBoxes.Count; i++)
		{
			if (this._checkBoxes[i].IsChecked == true)
			{
				indexes.Add(i);
			}
		}
		return indexes;
	}

	public void SetCheckedIndexes(List<int> indexes)
	{
		for (int i = 0; i < this._checkBoxes.Count; i++)
		{
			if (indexes.Contains(i))
			{
				this._checkBoxes[i].IsChecked = true;
			}
		}
	}

	/// <summary>
	/// Example: when a selection is required and no box is checked, the first box gets focus, an
	/// error built from resource text around name is shown, and false is returned. Otherwise, or
	/// when selection is not required, it returns true.
	/// </summary>
	public bool ValidateSelection(string name)
	{
		if (this.GetRequireSelection() && CollectionUtil.IsListNullOrEmpty(this.GetCheckedValues()))
		{
			this.FocusFirst();
			MessageDialogs.ShowError(ResourceStrings.Get(-1182743280) + name + ResourceStrings.Get(-1182743196), this);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Falls back to focusing the control itself when there are no options.
	/// </summary>
	public void FocusFirst()
	{
		if (this.HasItems())
		{
			this._checkBoxes.First().Focus();
			return;
		}
		this.Focus();
	}

	public bool HasItems()
	{
		return !CollectionUtil.IsListNullOrEmpty(this._checkBoxes);
	}

	/// <summary>
	/// Selected style gives border thickness 1, scroll margin 2 and check-box left margin 5;
	/// unselected sets all three to 0.
	/// </summary>
	public void SetSelectedStyle(bool selected)
	{
		this._border.BorderThickness = selected ? new Thickness(1) : new Thickness(0);
		this._scrollViewer.Margin = selected ? new Thickness(2) : new Thickness(0);
		this._checkBoxMargin = selected ? new Thickness(5, 0, 0, 0) : new Thickness(0);
	}

	/// <summary>
	/// Subscribers receive the Tag value of each box that becomes checked.
	/// </summary>
	public void AddItemChecked(StringEventHandler handler)
	{
		this._itemChecked += handler;
	}

	public void RemoveItemChecked(StringEventHandler handler)
	{
		this._itemChecked -= handler;
	}

	public void AddItemUnchecked(StringEventHandler handler)
	{
		this._itemUnchecked += handler;
	}

	public void RemoveItemUnchecked(StringEventHandler handler)
	{
		this._itemUnchecked -= handler;
	}

	protected void RaiseItemChecked(StringEventArgs e)
	{
		this._itemChecked?.Invoke(this, e);
	}

	/// <summary>
	/// Wraps the value so subscribers always receive StringEventArgs.
	/// </summary>
	protected void RaiseItemChecked(string? value)
	{
		this.RaiseItemChecked(new StringEventArgs(value));
	}

	protected void RaiseItemUnchecked(StringEventArgs e)
	{
		this._itemUnchecked?.Invoke(this, e);
	}

	protected void RaiseItemUnchecked(string? value)
	{
		this.RaiseItemUnchecked(new StringEventArgs(value));
	}
}
#endregion
