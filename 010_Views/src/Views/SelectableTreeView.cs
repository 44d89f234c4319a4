/*
 * Wraps the WPF tree view so each item's header is a horizontal panel holding an optional image
 * and a text label, and turns mouse input on those panels into two events. A left press on a
 * header records where it happened. A later move with the button still held raises ItemDragged
 * once the pointer passes the drag threshold. A double click raises ItemDoubleClicked instead and
 * records no start point. Both events carry the tree's SelectedItem at that moment, not
 * necessarily the panel that was clicked.
 */
using System;
using System.Linq;

namespace Views
{
	internal sealed class SelectableTreeView : System.Windows.Controls.TreeView
	{
		/// <summary>
		/// Set by a single left press on an item header and cleared once a drag is raised, so one
		/// press yields at most one ItemDragged.
		/// </summary>
		private System.Nullable<System.Windows.Point> dragStartPoint;

		public SelectableTreeView()
		{
		}

		public bool IsEmptyItem(System.Windows.Controls.TreeViewItem item)
		{
			if (item.Items.Count == 0)
			{
				return true;
			}
			// A lone child whose header text is null or empty also counts as empty; the child is
			// cast to TreeViewItem, so a child of any other type throws here.
			if (item.Items.Count == 1 && string.IsNullOrEmpty(((System.Windows.Controls.TreeViewItem)item.Items[0]).Header.ToString()))
			{
				return true;
			}
			return false;
		}

		public System.Windows.Controls.TreeViewItem CreateItem(string text, System.Windows.Media.ImageSource image, object tag, bool isExpanded, string toolTip)
		{
			// The item style is looked up by resource key and FindResource throws if no such
			// resource is reachable from this control.
			System.Windows.Controls.TreeViewItem item = new System.Windows.Controls.TreeViewItem()
			{
				Tag = tag,
				IsExpanded = isExpanded,
				Style = (System.Windows.Style)this.FindResource((object)StringTable.GetString(-891055612))
			};
			if (!string.IsNullOrEmpty(toolTip))
			{
				item.ToolTip = toolTip;
			}
			System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel()
			{
				Orientation = System.Windows.Controls.Orientation.Horizontal
			};
			panel.MouseMove += new System.Windows.Input.MouseEventHandler((object sender, System.Windows.Input.MouseEventArgs args) =>
			{
				// Clearing the start point first means further moves during the same press fail
				// the HasValue check and do not raise the event again.
				if (args.LeftButton == System.Windows.Input.MouseButtonState.Pressed && this.dragStartPoint.HasValue && this.SelectedItem != null && WpfHelpers.IsDragBeyondThreshold(this.dragStartPoint.Value, args.GetPosition(this), default(System.Nullable<double>), default(System.Nullable<double>)))
				{
					this.dragStartPoint = default(System.Nullable<System.Windows.Point>);
					this.RaiseItemDragged(new Editors.ItemEventArgs(this.SelectedItem));
				}
			});
			panel.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.HandleItemMouseLeftButtonDown);
			System.Windows.Controls.TextBlock textBlock;
			// With no image the panel holds only the TextBlock, which SetItemImage later relies on
			// finding nothing to update.
			if (image != null)
			{
				System.Windows.Controls.Image imageControl = new System.Windows.Controls.Image()
				{
					Source = image,
					Width = image.Width,
					Height = image.Height,
					Margin = new System.Windows.Thickness(2d),
					VerticalAlignment = System.Windows.VerticalAlignment.Center
				};
				panel.Children.Add(imageControl);
			}
			textBlock = new System.Windows.Controls.TextBlock()
			{
				Text = text,
				Margin = new System.Windows.Thickness(0d, 2d, 2d, 2d),
				VerticalAlignment = System.Windows.VerticalAlignment.Center
			};
			panel.Children.Add(textBlock);
			item.Header = panel;
			return item;
		}

		public string GetItemText(System.Windows.Controls.TreeViewItem item)
		{
			string str;
			try
			{
				// Falls back to the header's ToString when the header is not a StackPanel or has
				// no TextBlock, because the cast or First throws into the catch.
				str = ((System.Windows.Controls.StackPanel)item.Header).Children.OfType<System.Windows.Controls.TextBlock>().First<System.Windows.Controls.TextBlock>().Text;
			}
			catch
			{
				str = item.Header.ToString();
			}
			return str;
		}

		public void SetItemImage(System.Windows.Controls.TreeViewItem item, System.Windows.Media.ImageSource image)
		{
			// Items built without an image have no Image child, so First throws and the call
			// leaves the item unchanged.
			try
			{
				((System.Windows.Controls.StackPanel)item.Header).Children.OfType<System.Windows.Controls.Image>().First<System.Windows.Controls.Image>().Source = image;
			}
			catch
			{
			}
		}

		public void HandleItemMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs args)
		{
			// A double click raises the event without recording a start point, so it cannot also
			// begin a drag.
			if (args.ClickCount == 2)
			{
				this.RaiseItemDoubleClicked(new Editors.ItemEventArgs(this.SelectedItem));
				return;
			}
			this.dragStartPoint = new System.Nullable<System.Windows.Point>(args.GetPosition(this));
		}

		public event Editors.ItemEventHandler ItemDoubleClicked;

		public event Editors.ItemEventHandler ItemDragged;

		protected void RaiseItemDoubleClicked(Editors.ItemEventArgs e)
		{
			Editors.ItemEventHandler handler = this.ItemDoubleClicked;
			if (handler == null)
			{
				return;
			}
			handler(this, e);
		}

		protected void RaiseItemDragged(Editors.ItemEventArgs e)
		{
			Editors.ItemEventHandler handler = this.ItemDragged;
			if (handler == null)
			{
				return;
			}
			handler(this, e);
		}
	}
}
