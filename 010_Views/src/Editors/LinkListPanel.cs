/*
 * Scrollable list of HyperlinkLabel links laid out in a WrapPanel, vertically by default. SetLinks
 * replaces every link with new ones built from LinkItem values, and each link's Tag comes from
 * igs(). Clicking a link, or pressing Space on it, raises LinkClicked with that Tag. Margins use
 * ItemSpacing on three sides and the edge spacing on the side facing the flow direction.
 */
#region Usings

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
#endregion


namespace Editors
{
	/// <summary />
	internal sealed class LinkListPanel : UserControl
	{
		private double _marginValue;
		/// <summary>
		/// Holds the value that GetEdgeSpacing and SetEdgeSpacing read and write.
		/// </summary>
		private double _colorBoxStrokeThickness;
		
		private ScrollHost m_mainContainerGrid = new ScrollHost
		{
			HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
			Focusable = false
		};
		
		private WrapPanel m_contentContainerPanel = new WrapPanel { Orientation = Orientation.Vertical };
		
		
		/// <summary />
		public LinkListPanel ()
		{
			// With these defaults a vertical link gets Thickness(0,0,0,4), so links are stacked 4
			// units apart. Changing either spacing affects only links built or re-laid out
			// afterwards.
			_marginValue = 0.0;
			SetEdgeSpacing (4.0);
			
			base.Content = m_mainContainerGrid;
			m_mainContainerGrid.Content = m_contentContainerPanel;
		}
		
		/// <summary />
		public double ItemSpacing
		{
			get { return _marginValue; }
			set { _marginValue = value; }
		}
		
		/// <summary />
		public double GetEdgeSpacing ()
		{
			return _colorBoxStrokeThickness;
		}
		
		/// <summary />
		public void SetEdgeSpacing (double spacing)
		{
			_colorBoxStrokeThickness = spacing;
		}
		
		/// <summary />
		public void SetLinks (IEnumerable<LinkItem> iconContents)
		{
			// Remove any previous links from prior calls to SetLinks.
			var iconMarginChildren = this
				.m_contentContainerPanel
				.Children
				.OfType<HyperlinkLabel>()
				.ToList ();
			
			// Walks a snapshot list, so removing from Children does not disturb the loop. Handlers
			// are detached before each label is dropped.
			for (var i = iconMarginChildren.Count - 1; i >= 0; i--)
			{
				var item = iconMarginChildren[i];
				// A new delegate with the same target and method compares equal, so this detaches
				// the handler added in the loop below.
				item.ii1i1i1IIlll -= new RoutedEventHandler(OnIconMouseUp);
				item.fru (new KeyEventHandler(OnIconMouseUp));
				this.m_contentContainerPanel.Children.Remove (item);
			}
			
			// Add new links to show if there are any.
			if (iconContents != null)
			{
				foreach (var content in iconContents)
				{
					// Must keep the same margin formula as SetOrientation. Example: vertical,
					// ItemSpacing 2, edge 4 gives (2,2,2,4); horizontal gives (2,2,4,2).
					var iconMargin = new HyperlinkLabel
					{
						Tag = content.igs (),
						LinkText = content.aee (),
						ToolTip = content.aef (),
						Margin =
							m_contentContainerPanel.Orientation == Orientation.Vertical
							? new Thickness (left: ItemSpacing, top: ItemSpacing, right: ItemSpacing, bottom: this.GetEdgeSpacing ())
							: new Thickness (left: ItemSpacing, top: ItemSpacing, right: this.GetEdgeSpacing (), bottom: ItemSpacing),
						HorizontalAlignment = HorizontalAlignment.Left,
						TextTrimming = TextTrimming.CharacterEllipsis
					};
											
					// Respond to link clicks:
					iconMargin.ii1i1i1IIlll += new RoutedEventHandler(OnIconMouseUp);
					iconMargin.frt (new KeyEventHandler(OnIconMouseUp));
				
					m_contentContainerPanel.Children.Add (iconMargin);
				}
			}
		}
		
		/// <summary />
		public void ClearLinks ()
		{
			// Passing null makes SetLinks remove every link and add none.
			this.SetLinks (null);
		}
		
		private void OnIconMouseUp (object sender, RoutedEventArgs v)
		{
			OnIconMouseUp (sender);
		}
		
		private void OnIconMouseUp (object sender, System.Windows.Input.KeyEventArgs v)
		{
			// Only Space activates a link here, and it is marked handled so it does not also reach
			// the label's parent elements.
			if (v.Key == System.Windows.Input.Key.Space)
			{
				OnIconMouseUp (sender);
				v.Handled = true;
			}
		}
		
		private void OnIconMouseUp (object x)
		{
			// Assumes the sender is a HyperlinkLabel; both click and key paths pass the label
			// itself.
			var tag = ((HyperlinkLabel)x).Tag;
			this.OnLinkActivated (new ItemEventArgs (tag));
		}
		
		/// <summary />
		public bool IsHorizontalScrollEnabled ()
		{
			// The setter only writes Auto or Disabled, so Auto means enabled.
			return m_mainContainerGrid.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto;
		}
		
		/// <summary />
		public void SetHorizontalScroll (bool value)
		{
			m_mainContainerGrid.HorizontalScrollBarVisibility = value ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
		}
		
		/// <summary />
		public Orientation GetOrientation ()
		{
			return m_contentContainerPanel.Orientation;
		}
		
		/// <summary />
		public void SetOrientation (Orientation value)
		{
			m_contentContainerPanel.Orientation = value;
			// Recomputes the margins of existing links, moving the edge spacing between the bottom
			// and right sides to match the new flow.
			foreach (var c in this.m_contentContainerPanel.Children.OfType<HyperlinkLabel> ())
			{
				c.Margin = 
					m_contentContainerPanel.Orientation == Orientation.Vertical
					? new Thickness (left: ItemSpacing, top: ItemSpacing, right: ItemSpacing, bottom: GetEdgeSpacing ())
					: new Thickness (left: ItemSpacing, top: ItemSpacing, right: GetEdgeSpacing (), bottom: ItemSpacing);
			}
		}
		
		#region Events
		/// <summary />
		public event ItemEventHandler LinkClicked;
		
		protected void OnLinkActivated (ItemEventArgs v)
		{
			LinkClicked?.Invoke (this, v);
		}
		#endregion Events
	}
}
