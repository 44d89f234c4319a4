using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using App.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Scheduler;

/// <summary>
/// Represents a dialog that shows a list of items.
/// </summary>
internal sealed class SelectionDialog<T0> : BaseWindow where T0 : class
{
	/// <summary>
	/// Backing field for the items.
	/// </summary>
	private IList<T0>? items;
	/// <summary>
	/// Panel that shows the items.
	/// </summary>
	private ReorderableItemsPanel<T0> itemsPanel;
	/// <summary>
	/// Backing field for the display text.
	/// </summary>
	private string? displayText = string.Empty;
	/// <summary>
	/// Creates the dialog content.
	/// </summary>
	public SelectionDialog()
	{
		DockPanel panel = ControlFactory.Create(true, default, null);
		Content = panel;
		var button = ControlFactory.Create("OK", 75, 24, new Thickness(10), default, HorizontalAlignment.Center, VerticalAlignment.Center, null);
		// The OK button is marked IsCancel, so Escape closes the dialog as well; the result is
		// taken from the items panel, not from this button.
		button.IsCancel = true;
		DockPanel.SetDock(button, Dock.Bottom);
		panel.Children.Add(button);
		itemsPanel = new();
		// Errors from the items panel are shown by the window's error reporting rather than being
		// thrown out of the panel.
		itemsPanel.AddReordered(HandleError);
		var border = ControlFactory.Create(itemsPanel, "LightWindowBrush", "WindowSoft", default, new Thickness(10, 10, 10, 0), new CornerRadius(2), default);
		DockPanel.SetDock(border, Dock.Top);
		panel.Children.Add(border);
		Loaded += HandleLoaded;
	}
	/// <summary>
	/// Gets the items shown in the dialog.
	/// </summary>
	public IList<T0>? GetItems()
	{
		return items;
	}
	private void SetItems(IList<T0> value)
	{
		items = value;
	}
	/// <summary>
	/// Gets the display text of the dialog.
	/// </summary>
	public string? GetDisplayText()
	{
		return displayText;
	}
	private void SetDisplayText(string value)
	{
		displayText = value;
	}
	/// <summary>
	/// Sets the default size and appearance.
	/// </summary>
	protected override void OnInitialized(EventArgs e)
	{
		base.OnInitialized(e);
		Width = 400;
		Height = 380;
		// The minimum size is the same as the starting size, so the user can make the dialog
		// bigger with the grip but never smaller than 400 by 380.
		MinWidth = Width;
		MinHeight = Height;
		ResizeMode = ResizeMode.CanResizeWithGrip;
		SizeToContent = SizeToContent.Manual;
		Background = (Brush)FindResource("DarkSoftBrush");
	}
	/// <summary>
	/// Fills the items panel when the dialog is loaded.
	/// </summary>
	private void HandleLoaded(object sender, RoutedEventArgs e)
	{
		// The display path and items are given to the panel only on Loaded, so what ShowSelector
		// set before ShowDialog takes effect.
		itemsPanel.SetDisplayMemberPath(GetDisplayText());
		// The items are set before RefreshLayout, so the layout is built with the final list.
		itemsPanel.SetItems(GetItems());
		itemsPanel.RefreshLayout();
	}
	/// <summary>
	/// Gets the label of the empty item.
	/// </summary>
	public string GetSelectedText()
	{
		return itemsPanel.GetEmptyItemLabel();
	}
	/// <summary>
	/// Sets the label of the empty item.
	/// </summary>
	public void SetFilter(string value)
	{
		itemsPanel.SetEmptyItemLabel(value);
	}
	/// <summary>
	/// Gets the function which gives the image of an item.
	/// </summary>
	public Func<T0, ImageSource> GetImageSelector()
	{
		return itemsPanel.GetImageSelector();
	}
	/// <summary>
	/// Sets the function which gives the image of an item.
	/// </summary>
	public void SetImageSelector(Func<T0, ImageSource> value)
	{
		itemsPanel.SetImageSelector(value);
	}
	/// <summary>
	/// Gets the function which gives the text of an item.
	/// </summary>
	public Func<T0, string> GetTextSelector()
	{
		return itemsPanel.GetTextSelector();
	}
	/// <summary>
	/// Sets the function which gives the text of an item.
	/// </summary>
	public void SetTextSelector(Func<T0, string> value)
	{
		itemsPanel.SetTextSelector(value);
	}
	/// <summary>
	/// Whether the items were changed.
	/// </summary>
	public bool GetDialogResult()
	{
		// True means the panel reports its items as changed; closing without changing anything
		// gives false.
		return itemsPanel.GetIsDirty();
	}
	/// <summary>
	/// Reports an error raised by the items panel.
	/// </summary>
	private void HandleError(object sender, ErrorWithMessageEventArgs e)
	{
		BaseWindow.ReportError(e.Exception, e.Application);
	}
	/// <summary>
	/// Creates and shows a modal dialog with the given items.
	/// </summary>
	public static bool ShowSelector(IList<T0> items, string displayText, string? label, string? title, Func<T0, ImageSource> imageSelector, Func<T0, string> textSelector, Window owner)
	{
		SelectionDialog<T0> dialog = new();
		// Everything is set before ShowDialog, because ShowDialog blocks until the dialog is
		// closed.
		dialog.SetItems(items);
		dialog.SetDisplayText(displayText);
		dialog.SetImageSelector(imageSelector);
		dialog.SetTextSelector(textSelector);
		dialog.Owner = owner;
		// An empty or null label keeps the panel's own empty-item label.
		if(false == string.IsNullOrEmpty(label))
		{
			dialog.SetFilter(label);
		}
		// An empty or null title keeps the window's default title.
		if(false == string.IsNullOrEmpty(title))
		{
			dialog.Title = title;
		}
		dialog.ShowDialog();
		return dialog.GetDialogResult();
	}
}
