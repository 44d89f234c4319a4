/*
 * Drop-down image button that shows a ContextMenu right below itself. OpenMenu raises a
 * cancellable opening notification first, and the menu's Closed event is passed on through
 * OnMenuClosed.
 */
namespace AnalysisPanels
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;

	internal class MenuButton : DropDownImageButton
	{
		private ContextMenu _menu;

		public MenuButton()
		{
			// Set through the property so the Closed handler is attached.
			this.Menu = new ContextMenu();
		}

		private void Menu_Closed(object sender, EventArgs e)
		{
			this.OnMenuClosed();
		}

		public override void OpenMenu()
		{
			// Nothing happens if there is no menu or it is already open, so the opening
			// notification is not raised twice.
			if (this._menu != null && !this._menu.IsOpen)
			{
				CancelEventArgs args = new CancelEventArgs();
				this.OnMenuOpening(args);
				if (args.Cancel)
				{
					return;
				}
				this._menu.PlacementTarget = this;
				this._menu.Placement = PlacementMode.Bottom;
				this._menu.IsOpen = true;
			}
		}

		public override void CloseMenu()
		{
			if (this._menu != null && this._menu.IsOpen)
			{
				this._menu.IsOpen = false;
			}
		}

		public ContextMenu Menu
		{
			get
			{
				return this._menu;
			}
			set
			{
				// Assigning a new menu detaches the handler from the previous one, and a null value
				// clears the menu.
				if (this._menu != null) this._menu.Closed -= new RoutedEventHandler(this.Menu_Closed);
				this._menu = value;
				if (this._menu != null) this._menu.Closed += new RoutedEventHandler(this.Menu_Closed);
			}
		}
	}
}
