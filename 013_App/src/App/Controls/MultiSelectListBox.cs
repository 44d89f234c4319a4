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

#region MultiSelectListBox
internal sealed partial class MultiSelectListBox : ListBox
{
	public MultiSelectListBox()
	{
		this.InitializeComponent();
	}

	protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
	{
		// A click that lands on the ScrollViewer itself, not on an item, counts as a click on
		// empty space and clears the selection before the base handling runs.
		if (this.InputHitTest(e.GetPosition(this)) is ScrollViewer)
		{
			this.UnselectAll();
		}
		base.OnMouseDown(e);
	}

	public List<string> GetSelectedValues()
	{
		return this.SelectedItems.Cast<ActivatableItem>().Select(o => o.ToString()).ToList();
	}

	/// <summary>
	/// Adds matches to the current selection without clearing it first. Values with no item whose
	/// ToString matches are skipped, and SingleOrDefault throws if two items share the same text.
	/// </summary>
	public void SetSelectedValues(List<string> l)
	{
		List<ActivatableItem> l1 = this.Items.Cast<ActivatableItem>().ToList();
		// The cast gives write access to the selection, so each match is selected in the same way
		// as a user click would select it.
		System.Collections.IList objectList = (System.Collections.IList)this.SelectedItems;
		foreach (var itemStr in l)
		{
			ActivatableItem? i = l1.SingleOrDefault(s => s.ToString() == itemStr);
			if (i != null)
			{
				objectList.Add(i);
			}
		}
	}
}
#endregion
