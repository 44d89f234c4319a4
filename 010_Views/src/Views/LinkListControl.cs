/*
 * Shows a scrollable wrap panel of clickable text links, one per parameter item, and raises
 * ObjectSelected with the clicked item's value. SetLinks detaches and removes the old links before
 * building new ones, so stale links can no longer raise events. Orientation and the spacing values
 * decide each link's margin, and SetOrientation recomputes the margins of existing links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
namespace Views
{
	internal sealed class LinkListControl : UserControl
	{
		/// <summary>
		/// Spacing is used for three sides of each link's margin, and linkMargin for the side that
		/// separates it from the next link.
		/// </summary>
		private Double spacing;
		private Double linkMargin;
		private AutoScrollViewer scrollViewer = new AutoScrollViewer()
		{
			 HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
			 VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
			 Focusable = false
		};
		private WrapPanel linksPanel = new WrapPanel()
		{
			 Orientation = Orientation.Vertical
		};
		public LinkListControl()
		{
			// With these defaults a link in a vertical panel gets the margin (0, 0, 0, 4), which
			// is 4 units of space below it.
			Spacing = 0;
			SetLinkMargin(4);
			this.Content = scrollViewer;
			scrollViewer.Content = linksPanel;
		}
		public Double Spacing
		{
			get
			{
				return spacing;
			}
			set
			{
				spacing = value;
			}
		}
		public Double GetLinkMargin()
		{
			return linkMargin;
		}
		public void SetLinkMargin(Double value)
		{
			linkMargin = value;
		}
		public void SetLinks(IEnumerable<ParameterItem> items)
		{
			Int32 index;
			// Existing links are copied to a list first, because they are removed from Children
			// while the loop runs.
			List<HyperlinkTextBlock> existingLinks = linksPanel.Children.OfType<HyperlinkTextBlock>().ToList();
			for (index = existingLinks.Count - 1; index >= 0; index--)
			{
				HyperlinkTextBlock oldLink = existingLinks[index];
				// Detaching both handlers keeps removed links from raising selection events.
				oldLink.Clicked -= OnLinkClicked;
				oldLink.RemoveKeyDownHandler(OnLinkKeyDown);
				linksPanel.Children.Remove(oldLink);
			}
			if (items != null)
			{
				foreach (var item in items)
				{
					// Tag holds the item's value, which SelectLink later passes on in the event.
					HyperlinkTextBlock link = new HyperlinkTextBlock()
					{
						 Tag = item.GetValue(),
						 LinkText = item.GetText(),
						 ToolTip = item.GetToolTip(),
						 Margin = linksPanel.Orientation == Orientation.Vertical ? new Thickness(Spacing, Spacing, Spacing, GetLinkMargin()) : new Thickness(Spacing, Spacing, GetLinkMargin(), Spacing),
						 HorizontalAlignment = HorizontalAlignment.Left,
						 TextTrimming = TextTrimming.CharacterEllipsis
					};
					link.Clicked += OnLinkClicked;
					link.AddKeyDownHandler(OnLinkKeyDown);
					linksPanel.Children.Add(link);
				}
			}
		}
		public void ClearLinks()
		{
			SetLinks(null);
		}
		private void OnLinkClicked(object sender, RoutedEventArgs e)
		{
			SelectLink(sender);
		}
		private void OnLinkKeyDown(object sender, KeyEventArgs e)
		{
			// Space activates a focused link the same way a click does; marking it handled stops
			// it from reaching other handlers.
			if (e.Key == Key.Space)
			{
				SelectLink(sender);
				e.Handled = true;
			}
		}
		private void SelectLink(object link)
		{
			Object value = ((HyperlinkTextBlock)link).Tag;
			OnObjectSelected(new ObjectEventArgs(value));
		}
		public Boolean IsHorizontalScrollEnabled()
		{
			return scrollViewer.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto;
		}
		public void SetHorizontalScrollEnabled(Boolean enabled)
		{
			scrollViewer.HorizontalScrollBarVisibility = enabled ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
		}
		public Orientation GetOrientation()
		{
			return linksPanel.Orientation;
		}
		public void SetOrientation(Orientation orientation)
		{
			linksPanel.Orientation = orientation;
			foreach (HyperlinkTextBlock link in linksPanel.Children.OfType<HyperlinkTextBlock>())
			{
				link.Margin = linksPanel.Orientation == Orientation.Vertical ? new Thickness(Spacing, Spacing, Spacing, GetLinkMargin()) : new Thickness(Spacing, Spacing, GetLinkMargin(), Spacing);
			}
		}
		public event ObjectEventHandler ObjectSelected;
		protected void OnObjectSelected(ObjectEventArgs e)
		{
				// Copying the handler to a local first means the null check and the call use the
				// same delegate, even if a subscriber detaches in between.
				ObjectEventHandler handler = ObjectSelected;
				if (handler != null)
				{
					handler(this, e);
				}
		}
	}
}
