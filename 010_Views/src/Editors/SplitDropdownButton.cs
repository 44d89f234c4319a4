/*
 * Split button: a main SpaceSelectButton fills a star-width column, and a ToggleButton showing an
 * arrow path sits in an auto-width column beside it. Checking the toggle or pressing F4 opens the
 * ContextMenu given to SetDropdownMenu below the main button. Four brushes loaded in the
 * constructor paint hover and pressed states onto the Borders taken from each button's template. A
 * resource background paints the normal state. IsPressed changes on both buttons are watched
 * through a DependencyPropertyDescriptor, re-registered on Loaded and removed on Unloaded. The
 * public properties have no storage of their own and all forward to the main button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Editors
{
	/// <summary />
	internal sealed class SplitDropdownButton : UserControl
	{
		// Buttons that comprise the split button.
		private SpaceSelectButton m_mainButton;
		private Border        m_mainButtonBorder;
		private ToggleButton  m_togglerButton;
		private Border        m_toggleButtonBorder;

		/// <summary>
		/// Null until SetDropdownMenu is called. While it is null, F4 and the toggle do nothing.
		/// </summary>
		private ContextMenu m_contextMenu;

		// Brushes that represent states.
		Brush m_hoverBorderBrush;
		Brush m_hoverBackgroundBrush;
		Brush m_pressedBorderBrush;
		Brush m_pressedBackgroundBrush;

		/// <summary />
		public SplitDropdownButton ()
		{
			// Grab the brushes from resources.
			m_hoverBorderBrush = (Brush)FindResource (ResourceStrings.ade (-272424974));
			m_hoverBackgroundBrush = (Brush)FindResource (ResourceStrings.ade (-272426743));
			m_pressedBorderBrush = (Brush)FindResource (ResourceStrings.ade (-272425078));
			m_pressedBackgroundBrush = (Brush)FindResource (ResourceStrings.ade (-272425067));
			
			var layoutTree = new Grid ();
			
			layoutTree.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			layoutTree.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			this.Content = layoutTree;
			
			// Initialize the main button.
			m_mainButton = new SpaceSelectButton ();
			// The template has to be applied before FindName, because template parts do not exist
			// until then.
			m_mainButton.ApplyTemplate ();
			m_mainButtonBorder = (Border)m_mainButton.Template.FindName (ResourceStrings.ade (-272427966), m_mainButton);
			// Only the outer corners are rounded (left here, right on the toggle), so the two
			// halves read as one button.
			m_mainButtonBorder.CornerRadius = new CornerRadius (2, 0, 0, 2);
			WpfUtil.AddToGrid (m_mainButton, layoutTree, 0, 0, 1, 1);
			// First registration of the IsPressed watcher. OnLoaded removes it before adding it
			// again, so it is never registered twice.
			DependencyPropertyDescriptor
				.FromProperty (ButtonBase.IsPressedProperty, typeof (ButtonBase))
				.AddValueChanged (m_mainButton, new EventHandler (OnButtonIsPressedChanged));
			
			// Initialize the toggle button that opens the context menu.
			m_togglerButton = new ToggleButton
			{
				Focusable = false,
				Template = (ControlTemplate)FindResource (ResourceStrings.ade (-272425053)),
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				HorizontalContentAlignment = HorizontalAlignment.Stretch,
				VerticalContentAlignment = VerticalAlignment.Stretch
			};
			// Checked fires only on an unchecked-to-checked change. The handler resets IsChecked
			// to false so the next click fires again.
			m_togglerButton.Checked += new RoutedEventHandler (OnTogglerButtonClicked);
			DependencyPropertyDescriptor
				.FromProperty (ButtonBase.IsPressedProperty, typeof (ButtonBase))
				.AddValueChanged (m_togglerButton, new EventHandler (OnButtonIsPressedChanged));
			this.Loaded += new RoutedEventHandler (OnLoaded);
			this.Unloaded += new RoutedEventHandler (OnUnloaded);
			
			var arrow = new Path
			{
				Data = Geometry.Parse (ResourceStrings.ade (-272425404)),
				Fill = (Brush)FindResource (ResourceStrings.ade (-272426728)),
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Center,
				Margin = new Thickness (3)
			};
			m_togglerButton.Content = arrow;
			WpfUtil.AddToGrid (m_togglerButton, layoutTree, 1, 0, 1, 1);
			m_togglerButton.ApplyTemplate ();
			m_toggleButtonBorder = (Border)m_togglerButton.Template.FindName (ResourceStrings.ade (-272427966), m_togglerButton);
			m_toggleButtonBorder.CornerRadius = new CornerRadius (0, 2, 2, 0);
			// The left border thickness of 0 keeps the shared edge between the halves from being
			// drawn twice.
			m_toggleButtonBorder.BorderThickness = new Thickness (0, 1, 1, 1);
		}
		
		/// <summary>
		///  Handle mouse entering or exiting from the button area.
		///  OnMouseEnter/Leave are used because the button doesn't need to know if it's the enter/leave that happened
		///  on the control or on the toggle button.
		/// </summary>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			// Both halves get the hover look together, whichever one the pointer entered over.
			ResetButtons();
			base.OnMouseEnter(e);
		}
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			// While the menu is open the hover look is kept; OnContextMenuClosed restores the
			// normal state instead.
			if (m_contextMenu != null && m_contextMenu.IsOpen) { return; }

			this.SetNormalVisualState();
			base.OnMouseLeave(e);
		}
		
		// =============================================================
		#region Event Handling Methods
		protected override void OnKeyDown (KeyEventArgs e)
		{
			if (e.Key == Key.F4)
			{
				// F4 opens the menu but does not mark the key handled, so base handling still
				// runs.
				OpenContextMenu ();
			}
			
			base.OnKeyDown (e);
		}
		
		/// <summary>
		/// Update state of button when button press state changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="v"></param>
		private void OnButtonIsPressedChanged (object sender, EventArgs v)
		{
			var senderButton = (ButtonBase)sender;
			// Any sender other than the main button is treated as the toggle, so only the two
			// registered buttons may reach here.
			var border = senderButton == m_mainButton ? m_mainButtonBorder : m_toggleButtonBorder;

			if (senderButton.IsPressed)
			{
				SetPressedVisualState (border);
				return;
			}
			
			// On release the button returns to hover, not normal, because the pointer is usually
			// still over it.
			SetHoverVisualState(border);
		}
		
		/// <summary>
		/// Event handling for the context menu toggle button being clicked.
		/// </summary>
		private void OnTogglerButtonClicked (object sender, RoutedEventArgs v)
		{
			ResetButtons();
			OpenContextMenu();
			// Unchecking here lets the next click raise Checked again. The toggle therefore never
			// stays checked while the menu is open.
			m_togglerButton.IsChecked = false;
		}
		
		private void OnLoaded (object sender, RoutedEventArgs v)
		{
			// Remove-then-add leaves exactly one watcher per button, whether this is the first
			// load or a reload after OnUnloaded.
			WatchIsPressed (false);
			WatchIsPressed (true);
		}
		
		private void OnUnloaded (object sender, RoutedEventArgs v)
		{
			WatchIsPressed (false);
		}
		
		private void WatchIsPressed (bool watch)
		{
			var descriptor = DependencyPropertyDescriptor.FromProperty (ButtonBase.IsPressedProperty, typeof (ButtonBase));
			foreach (ButtonBase button in new ButtonBase[] { m_mainButton, m_togglerButton })
			{
				// A fresh delegate is enough for removal, because delegates compare equal by
				// target and method.
				if (watch) { descriptor.AddValueChanged (button, new EventHandler (OnButtonIsPressedChanged)); }
				else { descriptor.RemoveValueChanged (button, new EventHandler (OnButtonIsPressedChanged)); }
			}
		}
		
		private void OnContextMenuClosed (object sender, RoutedEventArgs v)
		{
			SetNormalVisualState ();
		}
		#endregion Event Handling Methods
		
		// ==============================================================
		#region Methods
		/// <summary />
		private void ResetButtons ()
		{
			SetHoverVisualState (m_mainButtonBorder);
			SetHoverVisualState (m_toggleButtonBorder);
		}
		
		/// <summary />
		private void SetHoverVisualState (Border button)
		{
			button.BorderBrush = m_hoverBorderBrush;
			button.Background = m_hoverBackgroundBrush;
		}
		
		/// <summary />
		private void SetPressedVisualState (Border button)
		{
			button.BorderBrush = m_pressedBorderBrush;
			button.Background = m_pressedBackgroundBrush;
		}
		
		/// <summary />
		private void SetNormalVisualState ()
		{
			// Both halves use a transparent border and the same resource background, which is
			// looked up again on every call.
			m_mainButtonBorder.BorderBrush = Brushes.Transparent;
			m_mainButtonBorder.Background = (Brush)FindResource (ResourceStrings.ade (-272419251));
			
			m_toggleButtonBorder.BorderBrush = Brushes.Transparent;
			m_toggleButtonBorder.Background = (Brush)FindResource (ResourceStrings.ade (-272419251));
		}
		
		/// <summary />
		private void OpenContextMenu ()
		{
			// Does nothing without a menu or when it is already open. The menu is anchored under
			// the main button, not under the arrow.
			if (m_contextMenu != null && !m_contextMenu.IsOpen)
			{
				m_contextMenu.PlacementTarget = m_mainButton;
				m_contextMenu.Placement = PlacementMode.Bottom;
				m_contextMenu.IsOpen = true;
			}

		}
		
		/// <summary />
		public ContextMenu GetDropdownMenu ()
		{
			return m_contextMenu;
		}
		
		/// <summary />
		public void SetDropdownMenu (ContextMenu menu)
		{
			// The Closed handler moves from the old menu to the new one, and a null menu clears
			// the menu.
			if (m_contextMenu != null) m_contextMenu.Closed -= new RoutedEventHandler (OnContextMenuClosed);
			m_contextMenu = menu;
			if (m_contextMenu != null) m_contextMenu.Closed += new RoutedEventHandler (OnContextMenuClosed);
		}
		#endregion Methods
		
		#region Properties
		/// <summary />
		public ImageSource Image
		{
			get { return m_mainButton.Image; }
			set { m_mainButton.Image = value; }
		}
		
		/// <summary />
		public double IconWidth
		{
			get { return m_mainButton.l1lilliIililI; }
			set { m_mainButton.l1lilliIililI = value; }
		}
		
		/// <summary />
		public double IconHeight
		{
			get { return m_mainButton.ii1i1i1IIlll; }
			set { m_mainButton.ii1i1i1IIlll = value; }
		}
		
		/// <summary />
		public string Label
		{
			get { return m_mainButton.I1iIil1Il1II; }
			set { m_mainButton.I1iIil1Il1II = value; }
		}
		
		/// <summary />
		public int Index
		{
			get { return m_mainButton.l1IllliilI1li; }
			set { m_mainButton.l1IllliilI1li = value; }
		}
		
		/// <summary />
		public Orientation Orientation
		{
			get { return m_mainButton.iilIIiiiliIl; }
			set { m_mainButton.iilIIiiiliIl = value; }
		}
		
		/// <summary />
		public double Spacing
		{
			get { return m_mainButton.IllliIiiilli; }
			set { m_mainButton.IllliIiiilli = value; }
		}
		
		/// <summary />
		public ICommand Command
		{
			get { return m_mainButton.Command; }
			set { m_mainButton.Command = value; }
		}
		#endregion Properties
	}
}
