/*
 * Shows a list of fields in the left column of a grid and the details of the selected field in the
 * right column. SetFields fills the list. The handler added in InitializeFieldList refreshes both
 * the detail texts and the visibility, while SetFields and SelectField refresh only the
 * visibility. The left column's width can be saved and restored as a string through GetColumnWidth
 * and SetColumnWidth.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Catalog.FieldControls;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed partial class FieldDetailsPanel : UserControl
{
	public FieldDetailsPanel()
	{
        InitializeComponent();
        InitializeFieldList();
        LayoutHost.SetItemList(FieldList);
        // Sets the starting width with the same string parser used for stored widths, so it
        // matches the 200-unit Field column.
        SetColumnWidth("200.000000");
	}
	private void OnSizeChanged(object sender, SizeChangedEventArgs e)
	{
		// The left column may grow only up to what the right column's minimum leaves free. For
		// example, a width of 500, a splitter of 5 and a minimum of 100 give 395. Math.Max keeps
		// the result at 0 when the panel is narrower than the splitter plus that minimum.
		double maxWidth = Math.Max(0, e.NewSize.Width - SplitColumn.ActualWidth - RightColumn.MinWidth);
		LeftColumn.MaxWidth = maxWidth;
		// The left column is resized only when it no longer fits. With the numbers above and a
		// left column of 450, 450 + 5 + 100 = 555 > 500, so it shrinks to 395.
		if (e.NewSize.Width < LeftColumn.ActualWidth + SplitColumn.ActualWidth + RightColumn.MinWidth)
		{
			LeftColumn.Width = new GridLength(maxWidth);
		}
	}
	private void ShowFieldDetails()
	{
		// With no selection the texts and icons keep their last values, and UpdateVisibility hides
		// the grid instead.
		if (SelectedField() != null)
		{
			FieldNameText.Text = SelectedField().FieldName;
			DescriptionText.Text = SelectedField().Field.Description;
			DataTypeLabel.Image = GetDataTypeIcon(SelectedField().Field.DataType);
			DataTypeLabel.Text = EnumUtil.GetEnumDescription(SelectedField().Field.DataType);
			DataRoleLabel.Image = GetDataRoleIcon(SelectedField().Field.DataRole);
			DataRoleLabel.Text = EnumUtil.GetEnumDescription(SelectedField().Field.DataRole);
		}
	}
	private void UpdateVisibility()
	{
		// The description is shown only when the selected field has a non-empty one, and
		// DetailsGrid and EmptyText are always shown in opposite states.
		WpfUtil.SetVisibility(SelectedField() != null && !String.IsNullOrEmpty(SelectedField().Field.Description), DescriptionText);
		WpfUtil.SetVisibility(SelectedField() != null, DetailsGrid);
		WpfUtil.SetVisibility(SelectedField() == null, EmptyText);
		LayoutHost.UpdateSearchButton();
	}
	private void InitializeFieldList()
	{
		FieldList.SetItemType(typeof(FieldListItem));
		FieldList.Columns.Add(new ColumnSpec("Field", "FieldName", 200.0));
		// Delegate.Combine keeps any empty action the list already had and runs this refresh after
		// it.
		FieldList.SetEmptyAction((System.Action)System.Delegate.Combine(FieldList.GetEmptyAction(), (System.Action)delegate
		{
            ShowFieldDetails();
            UpdateVisibility();
		}));
    }
	public void SetFields(FieldCollection fields)
	{
		FieldList.SetItemsSource(new FieldListCollection(fields));
		UpdateVisibility();
	}
	public FieldListItem SelectedField()
	{
		return FieldList.GetSelectedItem() as FieldListItem;
	}
	public void SelectField(FieldListItem item)
	{
		FieldList.SetSelectedItem(item);
		UpdateVisibility();
	}
	public string GetColumnWidth()
	{
		return ConfigurationUtil.GridLengthToString(LeftColumn.Width);
	}
	public void SetColumnWidth(string width)
	{
		ConfigurationUtil.SetGridLengthFromString(width, delegate(GridLength length)
		{
			LeftColumn.Width = length;
		});
	}
	public static System.Windows.Media.ImageSource GetDataTypeIcon(FieldDataType dataType)
	{
		// The key is the prefix followed by the enum value's name, so each enum member needs an
		// image stored under that exact name.
		return ResourceLoader.GetImage("FieldDataType" + dataType);
	}
	public static System.Windows.Media.ImageSource GetDataRoleIcon(FieldDataRole dataRole)
	{
		return ResourceLoader.GetImage("FieldDataRole" + dataRole);
	}
}
