/*
 * Shows the report objects of one page as a vertical, scrollable list of buttons in a sidebar
 * panel, followed by a footer button. `Refresh` rebuilds the list from the page set through
 * `SetPage`. It leaves out tables and sorts the rest by display name. When there is no page or
 * nothing to list, it shows a text line instead. A click on an object button either selects that
 * object in the report tab control or, if it is already selected, asks the sidebar to show it.
 * `SetInitialFocus` needs `Refresh` to have run first, because it may focus the footer button.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;

namespace Views;

internal sealed class ReportObjectListControl : SidebarPanelBase
{
	/// <summary>
	/// Read only by `GetReportObjects`. While it is null, `Refresh` shows the empty text.
	/// </summary>
	private ReportPage page;

	private readonly StackPanel stackPanel;

	private CopyButton footerButton;

	public ReportObjectListControl()
	{
		stackPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, new Thickness(10.0, 0.0, 10.0, 0.0), null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
		LocationScroller content = ControlFactory.CreateScrollViewer(stackPanel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
		base.Content = content;
	}

	public ReportPage GetPage()
	{
		return page;
	}

	public void SetPage(ReportPage b)
	{
		page = b;
	}

	public override void Refresh()
	{
		// Every call rebuilds all children, so the footer button is replaced each time as well.
		stackPanel.Children.Clear();
		IEnumerable<ReportObject> enumerable = GetReportObjects();
		CopyButton button;
		if (!CollectionUtil.IsEnumerableNullOrEmpty(enumerable))
		{
			foreach (ReportObject item in enumerable)
			{
				string buttonContent = item.DisplayName;
				// The object is stored in the button's Tag, and the click handler reads it back
				// from there rather than capturing the loop variable.
				button = ControlFactory.CreateButton(buttonContent, IconResources.GetIcon(item.GetType().Name), null, 35.0, 24.0, 24.0, new Thickness(5.0, 2.0, 5.0, 2.0), new Thickness(3.0), HorizontalAlignment.Stretch, VerticalAlignment.Center, null, Orientation.Horizontal, item, delegate(object b, RoutedEventArgs _)
				{
					ReportObject reportObject = (ReportObject)((Button)b).Tag;
					if (GetReportTabControl().GetSelectedReportObject() == reportObject)
					{
						GetSidebar().ShowReportObject();
					}
					else
					{
						GetReportTabControl().SetSelectedReportObject(reportObject);
					}
				});
				button.ToolTip = GetToolTip(item);
				stackPanel.Children.Add(button);
			}
		}
		else
		{
			string text = GetEmptyText();
			TextBlock element = ControlFactory.CreateTextBlock(text, new Thickness(10.0, 10.0, 10.0, 5.0), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
			stackPanel.Children.Add(element);
		}
		// The footer is added after either the object buttons or the empty text, so it is always
		// the last child.
		footerButton = ControlFactory.CreateButton(Translate(ResourceStrings.GetString(-1197517912)), ImageResources.GetImage(ResourceStrings.GetString(-1197668519)), null, null, 16.0, 16.0, new Thickness(0.0, 10.0, 5.0, 0.0), new Thickness(10.0, 3.0, 10.0, 3.0), HorizontalAlignment.Center, VerticalAlignment.Center, ResourceStrings.GetString(-1197651245), Orientation.Horizontal, null, delegate
		{
			OnFooterButtonClick();
		});
		footerButton.Appearance = 3;
		stackPanel.Children.Add(footerButton);
	}

	public override void SetInitialFocus()
	{
		// Focus waits for Loaded. By then `Refresh` must have set `footerButton`, which
		// `SidebarHostControl.SetPanel` ensures by calling `Refresh` before `SetInitialFocus`.
		base.Loaded += delegate
		{
			List<Button> list = GetReportObjectButtons();
			if (CollectionChecks.IsNotEmpty(list))
			{
				list.First().Focus();
			}
			else
			{
				footerButton.Focus();
			}
		};
	}

	private List<Button> GetReportObjectButtons()
	{
		// Filtering on a ReportObject Tag skips the footer button, whose Tag is null.
		return (from b in stackPanel.Children.OfType<Button>()
			where b.Tag is ReportObject
			select b).ToList();
	}

	private IEnumerable<ReportObject> GetReportObjects()
	{
		ReportPage reportPage = GetPage();
		if (reportPage == null)
		{
			return null;
		}
		// The query is lazy and is enumerated by `Refresh`. Example: objects titled "B", "A" and a
		// table give buttons "A", "B".
		return from b in reportPage.ReportObjects
			where !(b is ReportTable)
			orderby b.DisplayName
			select b;
	}

	private void OnFooterButtonClick()
	{
		GetSidebar().ShowEmptyStatePanel();
	}

	private string GetToolTip(ReportObject b)
	{
		// Report texts are cut to 500 characters with an ellipsis. Titles go through the title
		// formatter with their project. Any other object shows its display name.
		return b switch
		{
			ReportText reportText => StringUtil.AbbreviateWithEllipsis(reportText.Text, 500), 
			ReportTitle reportTitle => ReportTextFormatter.FormatTitle(reportTitle.Text, b.Project), 
			_ => b.DisplayName, 
		};
	}

	private string GetEmptyText()
	{
		return Translate(ResourceStrings.GetString(-1197517926));
	}
}
