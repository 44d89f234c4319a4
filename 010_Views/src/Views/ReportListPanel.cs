/*
 * Lists a tab's report objects as clickable icon items in a vertical scrolling stack, followed by
 * a button that adds a new text. SetTab must supply the tab before OnLoaded runs, because OnLoaded
 * rebuilds the whole stack from that tab each time. When the tab has no listable objects, a
 * message text block takes the place of the list. Clicking an item selects it through the project
 * host's report selection, and clicking the item that is already selected opens it through the
 * panel context.
 */
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using Morph.FSContracts.Util;
using Morph.Server.Sdk.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
	internal sealed class ReportListPanel : ProjectPanelBase
	{
		public ReportListPanel()
		{
			this.stackPanel = new StackPanel
			{
				Orientation = Orientation.Vertical,
				Focusable = false,
				Margin = new Thickness(10.0, 0.0, 10.0, 0.0)
			};
			AutoScrollViewer scrollViewer = ControlFactory.CreateScrollViewer(this.stackPanel, false, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
			base.Content = scrollViewer;
		}

		public Tab GetTab()
		{
			return this.tab;
		}

		public void SetTab(Tab tab)
		{
			this.tab = tab;
		}

		public override void OnLoaded()
		{
			// Clearing first makes each load rebuild the list instead of appending to it, so the
			// stack always ends with a single new-text button.
			this.stackPanel.Children.Clear();
			// GetReportObjects is evaluated twice here, once to test for any item and once to
			// enumerate, and each call filters and sorts the tab's objects afresh.
			if (Enumerable.Any<ReportObject>(this.GetReportObjects()))
			{
				foreach (ReportObject reportObject in this.GetReportObjects())
				{
					// The report object is kept in Tag, where the click handler and
					// GetReportObjectButtons read it back to identify these items.
					IconTextItem rbReportObjectItem = new IconTextItem
					{
						LabelText = reportObject.DisplayName,
						ToolTip = this.GetToolTip(reportObject),
						Image = IconProvider.GetIcon(reportObject.GetType()),
						IconWidth = 24.0,
						IconHeight = 24.0,
						Margin = new Thickness(5.0, 3.0, 5.0, 0.0),
						Padding = new Thickness(3.0),
						Height = 35.0,
						Tag = reportObject,
						HorizontalAlignment = HorizontalAlignment.Stretch
					};
					rbReportObjectItem.Click += this.ReportObjectItem_Click;
					this.stackPanel.Children.Add(rbReportObjectItem);
				}
			}
			else
			{
				TextBlock textBlock = ControlFactory.CreateTextBlock(this.GetEmptyText(), new Thickness?(new Thickness(10.0, 10.0, 10.0, 5.0)), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false);
				this.stackPanel.Children.Add(textBlock);
			}
			this.newTextButton = new IconTextItem
			{
				LabelText = ResourceStrings.Lookup(1419717371),
				Image = AppServices.GetImage(ResourceStrings.Lookup(1419669665)),
				IconWidth = 16.0,
				IconHeight = 16.0,
				Margin = new Thickness(0.0, 10.0, 5.0, 0.0),
				LabelSpacing = 3,
				Padding = new Thickness(10.0, 3.0, 10.0, 3.0),
				Template = (ControlTemplate)base.FindResource(ResourceStrings.Lookup(1419669679)),
				HorizontalAlignment = HorizontalAlignment.Center
			};
			this.newTextButton.Click += this.NewTextButton_Click;
			this.stackPanel.Children.Add(this.newTextButton);
		}

		public void ApplyInitialFocus()
		{
			// Focus is deferred to the Loaded event. The first report item gets focus, or the
			// new-text button when there are no items. Each call attaches another handler.
			base.Loaded += delegate(object sender, RoutedEventArgs e)
			{
				List<Button> list = this.GetReportObjectButtons();
				if (CollectionChecks.HasItems<Button>(list))
				{
					Enumerable.First<Button>(list).Focus();
					return;
				}
				this.newTextButton.Focus();
			};
		}

		private List<Button> GetReportObjectButtons()
		{
			// Only buttons whose Tag is a ReportObject count, which leaves out the new-text button
			// and the empty-list text block.
			return Enumerable.ToList<Button>(Enumerable.Where<Button>(Enumerable.OfType<Button>(this.stackPanel.Children), (Button button) => button.Tag is ReportObject));
		}

		private void ReportObjectItem_Click(object sender, RoutedEventArgs e)
		{
			ReportObject reportObject = (ReportObject)((Button)sender).Tag;
			// A click on the object that is already selected opens it, while a click on any other
			// object only selects it.
			if (this.GetProjectHost().GetReportSelection().GetSelectedObject() == reportObject)
			{
				this.GetPanelContext().OpenSelectedObject();
				return;
			}
			this.GetProjectHost().GetReportSelection().SelectObject(reportObject);
		}

		private void NewTextButton_Click(object sender, RoutedEventArgs e)
		{
			this.AddNewText();
		}

		private IEnumerable<ReportObject> GetReportObjects()
		{
			// ReportModelObject instances are never listed; the remaining objects are ordered by
			// DisplayName.
			return Enumerable.OrderBy<ReportObject, string>(Enumerable.Where<ReportObject>(this.GetTab().ReportObjects, (ReportObject reportObject) => !(reportObject is ReportModelObject)), (ReportObject reportObject) => reportObject.DisplayName);
		}

		private void AddNewText()
		{
			this.GetPanelContext().AddNewText();
		}

		private string GetToolTip(ReportObject reportObject)
		{
			string result = string.Empty;
			// Text items show their text abbreviated with a limit of 500, and titles show their
			// text expanded against the tab's project. Any other object falls back to its display
			// name.
			if (reportObject is ReportText)
			{
				result = StringUtil.AbbreviateWithEllipsis(((ReportText)reportObject).Text, 500);
			}
			else if (reportObject is ReportTitle)
			{
				result = ClipboardHelper.ExpandText(((ReportTitle)reportObject).Text, reportObject.Tab.Project);
			}
			else
			{
				result = reportObject.DisplayName;
			}
			return result;
		}

		private string GetEmptyText()
		{
			return ResourceStrings.Lookup(1419717253);
		}

		private StackPanel stackPanel;

		private IconTextItem newTextButton;

		private Tab tab;
	}
}
