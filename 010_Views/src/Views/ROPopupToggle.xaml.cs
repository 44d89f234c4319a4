/*
 * A drop-down picker built from a toggle button, a popup and a value selector. Checking the toggle
 * raises DropDownOpened, opens the popup and sets the selector's index; unchecking the toggle
 * closes the popup. Picking a value closes the popup and raises DropDownClosed, and the popup's
 * Closed handler unchecks the toggle unless the mouse is directly over it. The flag set by
 * SetExpanded only swaps the icon shapes and is returned by GetExpandedState; it never opens or
 * closes the popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Morph.CSContracts.Util;

namespace Views
{
	/// <summary>
	/// Interaction logic for ROPopupToggle.xaml
	/// </summary>
	internal sealed partial class ComboPicker : UserControl
	{
		/// <summary>
		/// Set only by SetExpanded, including the call with false in the constructor.
		/// </summary>
		private bool m_bIsPopupExpanded = false;
		public ComboPicker( )
		{
			InitializeComponent( );
			SetExpanded( false );
		}

		#region Event Handlers
		private void OnToggleButtonChecked( object sender, RoutedEventArgs e )
		{
			RaiseDropDownOpened( EventArgs.Empty );

			DropDownPopup.IsOpen = true;
			UpdateToggleButtonUI( );

			ValueSelector.SelectedIndex = SelectedIndex;
		}

		private void OnToggleButtonUnchecked( object sender, RoutedEventArgs e )
		{
			DropDownPopup.IsOpen = false;
			UpdateToggleButtonUI( );
		}


		private void OnPopupClosed( object sender, EventArgs e )
		{
			// The Unchecked handler is detached while the toggle is reset, so that resetting it
			// does not run OnToggleButtonUnchecked again; it is reattached right after.
			ExpanderToggle.Unchecked -= new RoutedEventHandler( OnToggleButtonUnchecked );
			// When the mouse is over the toggle, the click itself will uncheck it, so resetting it
			// here as well would let that click check it again and reopen the popup.
			if ( ExpanderToggle != Mouse.DirectlyOver )
				ExpanderToggle.IsChecked = false;
			ExpanderToggle.Unchecked += new RoutedEventHandler( OnToggleButtonUnchecked );

			UpdateToggleButtonUI( );
		}

		private void OnValueSelectorChanged( object sender, ValueChangedEventArgs e )
		{
			// DropDownClosed is raised only when a value is picked, not when the popup closes by
			// unchecking the toggle.
			DropDownPopup.IsOpen = false;
			RaiseDropDownClosed( EventArgs.Empty );
		}

		private void UpdateToggleButtonUI( )
		{ 
			// Exactly one of the two icons is visible, chosen by the toggle's checked state.
			WpfUtil.SetVisibility( ExpanderToggle.IsChecked.Value, ExpandedIcon );
			WpfUtil.SetVisibility( !ExpanderToggle.IsChecked.Value, CollapsedIcon );
		}
		#endregion

		#region Properties
		/// <summary>
		/// This maps to the selector's ItemsText, whereas GetSelectedText returns the text of the
		/// item at the selected index.
		/// </summary>
		public string SelectedValue
		{
			get
			{
				return ValueSelector.ItemsText;
			}

			set
			{
				ValueSelector.ItemsText = value;
			}
		}

		public int SelectedIndex
		{
			get
			{
				return ValueSelector.SelectedIndex;
			}

			set
			{
				ValueSelector.SelectedIndex = value;
			}
		}
		#endregion

		#region Public methods
		public bool TryMatchItem( string entityName, string typeName )
		{
			// Returns whatever the selector's ReplaceItemText reports.
			return ValueSelector.ReplaceItemText( entityName, typeName );
		}

		public string GetSelectedText( )
		{
			return ValueSelector.GetItemText( ValueSelector.SelectedIndex );
		}

		public void SelectByText( string fullName )
		{
			// The result of IndexOfItem is assigned as it is, so its value for a name with no
			// match goes straight to SelectedIndex.
			ValueSelector.SelectedIndex = ValueSelector.IndexOfItem( fullName );
		}

		public bool GetExpandedState( )
		{
			return m_bIsPopupExpanded;
		}

		public void SetExpanded( bool expanded )
		{
			m_bIsPopupExpanded = expanded;
			// Only the two icon geometries change between the branches; the path data itself is
			// fixed.
			if ( m_bIsPopupExpanded )
            {
                CollapsedIcon.Data = Geometry.Parse("M11.0166,19.0059L77.2783,19.0059 44.147,48.7002z");
				ExpandedIcon.Data = Geometry.Parse("M11.0166,47.5059L77.2783,47.5059 44.147,18.8115z");
			}
			else
            {
                CollapsedIcon.Data = Geometry.Parse( "M10.4658,48.8051L77.2783,48.8051 44.8711,19.1074z" );
				ExpandedIcon.Data = Geometry.Parse( "M10.4658,19.7777L77.2783,19.7777 44.8711,49.4748z" );
			}
		}

		public bool IsValueSelectorEnabled( )
		{
			return ValueSelector.IsEnabled;
		}

		public void SetValueSelectorEnabled( bool enabled )
		{
			ValueSelector.IsEnabled = enabled;
		}

		public void AddItem( string filter )
		{
			ValueSelector.AddRadioButton( filter );
		}

		public void ClearItems( )
		{
			ValueSelector.AddSeparator( );
		}

		#endregion

		#region Helpers

		/// <summary>
		/// The null check skips raising the event when no handler is attached.
		/// </summary>
		protected void RaiseDropDownOpened( EventArgs e )
		{
			if ( DropDownOpened != null )
				DropDownOpened( this, e );
		}

		protected void RaiseDropDownClosed( EventArgs e )
		{
			if ( DropDownClosed != null )
				DropDownClosed( this, e );
		}
		#endregion

		public event EventHandler DropDownOpened;
		public event EventHandler DropDownClosed;
	}
}
