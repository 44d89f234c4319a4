/*
 * Shows an editable list of server spaces that is bound to a clone of the collection passed in as
 * modified, with each row picking its name from the original collection. SetServers must run
 * first, because the add button and the per-row handlers read both the original collection and the
 * bound list. Item adds and removes refresh the add button. Container generation initialises each
 * row's name selector, and selection changes update that row's restriction label and password
 * fields. ValidateServers checks names, passwords and uniqueness, and HasChanges compares the
 * bound clone with the modified collection.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;

namespace App.Views
{
	/// <summary>Class for showing and configuring all the ServerSpaces of a session.</summary>
	internal sealed partial class ServerSpaceListControl : UserControl
	{
		/// <summary>
		/// The original collection supplies the names a row may pick and the access restriction
		/// that goes with each name.
		/// </summary>
		private ServerSpaceCollection original;
		/// <summary>
		/// The control only reads this collection, because the list is bound to a clone of it.
		/// </summary>
		private ServerSpaceCollection modified;

		///	<summary>Default ctor.</summary>
		public ServerSpaceListControl()
		{
			this.InitializeComponent();

			// A row's controls exist only after the generator finishes, so row setup waits for its
			// status change, and item adds and removes are tracked to refresh the add button.
			this.ServerItemsControl.ItemContainerGenerator.StatusChanged += this.OnItemContainerGeneratorStatusChanged;
			((INotifyCollectionChanged)this.ServerItemsControl.Items).CollectionChanged += this.OnItemsCollectionChanged;
		}

		/// <summary>Update this control with the specified ServerSpaces.</summary>
		/// <param name="modified">The ServerSpaces to display and modify.</param>
		/// <param name="original">The original ServerSpaces. Used to enabled/disable AddButton and remove available ServerSpaces that should not be displayed.</param>
		public void SetServers(ServerSpaceCollection modified, ServerSpaceCollection original)
		{
			this.original = original;
			this.modified = modified;
			// Edits go to this clone, which GetServers returns, so the caller's modified
			// collection is left unchanged.
			this.ServerItemsControl.ItemsSource = this.modified.Clone();

			this.EnableDisableAddButton();
		}

		/// <summary>Clear the items in this control.</summary>
		public void ClearServers()
		{
			// The modified collection is left as it was, and with no bound list HasChanges returns
			// false.
			this.original = new ServerSpaceCollection();
			this.ServerItemsControl.ItemsSource = null;
			this.EnableDisableAddButton();
		}

		/// <summary>Check if the user input is valid.</summary>
		/// <returns>Whether the user input is valid.</returns>
		public bool ValidateServers()
		{
			// An empty list fails first and puts focus on the add button.
			if (CollectionUtil.IsListNullOrEmpty(this.ServerItemsControl.Items))
			{
				this.AddServerButton.Focus();
				MessageDialogs.ShowError(Tie.MessageValidationServerSpaceCollectionEmpty, this);
				return false;
			}

			// Check if all ServerSpace definitions are valid.
			foreach (ServerSpace server in this.ServerItemsControl.Items)
			{
				// Rows are checked in display order, and the first problem found focuses that
				// row's control and ends validation.
				if (string.IsNullOrWhiteSpace(server.Name))
				{
					ControlFinder.FocusItemControl(this.ServerItemsControl, server, "nameSelector");
					MessageDialogs.ShowError("Every server space must have a name.", this);
					return false;
				}

				if (server.AccessRestriction == ServerSpaceAccessRestriction.AccessCode)
				{
					if (string.IsNullOrWhiteSpace(server.Password))
					{
						ControlFinder.FocusItemControl(this.ServerItemsControl, server, "passwordBox");
						MessageDialogs.ShowError(Tie.MessageValidationServerSpacePasswordEmpty, this);
						return false;
					}

					// Length is counted in characters, so a five-character code fails here and the
					// minimum of 6 is put into the message.
					if (server.Password.Length < 6)
					{
						ControlFinder.FocusItemControl(this.ServerItemsControl, server, "passwordBox");
						MessageDialogs.ShowError(string.Format(Tie.MessageValidationServerSpacePasswordTooShortFormat, 6), this);
						return false;
					}
				}
			}

			// Uniqueness is checked only after every row passes, and ControlBySelector maps a
			// duplicate name back to that row's selector.
			if (!Confirmations.ValidateUniqueNames(this.GetServers().Select(x => x.Name), this.ControlBySelector, "Server space", "Server space names must be unique.", null))
			{
				return false;
			}

			return true;
		}

		/// <summary>Check if the current collection of ServerSpaces has been modified compared to the original.</summary>
		/// <returns>Whether the collection has been modified.</returns>
		public bool HasChanges()
		{
			// Compares item by item in order using ServerSpaceComparer, so reordering counts as a
			// change; the result is false when either collection is null.
			return this.modified != null && this.GetServers() != null
												 && !this.modified.SequenceEqual(this.GetServers(), new ServerSpaceComparer());
		}

		private void OnItemContainerGeneratorStatusChanged(object sender, System.EventArgs e)
		{
			if (this.ServerItemsControl.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				return; // ItemContainerGenerator.ContainerFromItem raises InvalidOperationException if GeneratorStatus != ContainerGenerated
			}

			foreach (ServerSpace server in this.ServerItemsControl.Items)
			{
				ColumnNameSelector control = WpfUtil.FindItemControl<ColumnNameSelector>(this.ServerItemsControl, server, "nameSelector", true);
				// When the original has names, each selector lists all of them with the row's
				// current name selected; otherwise it offers only the row's own name.
				if (!CollectionUtil.IsListNullOrEmpty(this.original))
				{
					control.Initialize(this.original.Names, server.Name, true);
				}
				else
				{
					control.Initialize(new[] { server.Name }, server.Name, true);
				}

				this.SetupControlToServerSpace(control);
			}
		}

		private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only adds and removes change the count that EnableDisableAddButton compares, so
			// other collection actions are ignored.
			if (HelperUtil.IsOneOf(e.Action, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove))
			{
				this.EnableDisableAddButton();
			}
		}

		private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			this.SetupControlToServerSpace((ColumnNameSelector)sender);
		}

		private void OnPasswordChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			// Each password box's Tag carries its ServerSpace, so typed text goes straight into
			// the bound item, which validation and HasChanges read.
			var passwordBox = (PasswordBox)sender;
			((ServerSpace)passwordBox.Tag).Password = passwordBox.Password;
		}

		private void OnRemoveServerSpaceClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			var button = (Morph.Controls.ImageButton)sender;
			// Removes the row's item from the bound clone only, leaving the caller's collection
			// untouched.
			this.GetServers().Remove((ServerSpace)button.Tag);
		}

		private void OnAddServerSpaceClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			var server = new ServerSpace();

			// Get name from original, which has not been used in the modified.
			foreach (var serverSpace in this.original)
			{
				// Takes the first original name that is not yet in the list and copies its
				// restriction; if every name is used, the new server keeps its default name.
				if (!this.GetServers().ContainsName(serverSpace.Name))
				{
					server.Name = serverSpace.Name;
					server.AccessRestriction = serverSpace.AccessRestriction;
					break;
				}
			}

			// The item is added before setup because SetupControlToServerSpace looks up the row's
			// controls by this item.
			this.GetServers().Add(server);
			this.SetupControlToServerSpace(server);
		}

		/// <summary>Get <see cref="ItemsControl.ItemsSource"/> of the server list converted to a <see cref="ServerSpaceCollection"/>.</summary>
		public ServerSpaceCollection GetServers()
		{
			return (ServerSpaceCollection)this.ServerItemsControl.ItemsSource;
		}

		/// <summary>Enable the Add-button if there is any ServerSpace in the collection, which is not already in the list.</summary>
		private void EnableDisableAddButton()
		{
			// For example, three original spaces and two rows enable the button, while three rows
			// disable it; without original spaces or a bound list it stays disabled.
			this.AddServerButton.IsEnabled = this.GetServers() != null && !CollectionUtil.IsListNullOrEmpty(this.original)
																	&& this.GetServers().Count < this.original.Count;
		}

		private Control ControlBySelector(string selector)
		{
			string name = selector;
			// First throws if no row carries the given name.
			var server = this.GetServers().First(x => x.Name == name);
			return WpfUtil.FindItemControl<ColumnNameSelector>(this.ServerItemsControl, server, "nameSelector", false);
		}

		private void SetupControlToServerSpace(ServerSpace server)
		{
			ColumnNameSelector control = WpfUtil.FindItemControl<ColumnNameSelector>(this.ServerItemsControl, server, "nameSelector", true);
			this.SetupControlToServerSpace(control);
		}

		private void SetupControlToServerSpace(ColumnNameSelector control)
		{
			// The selector's Tag holds its row's ServerSpace.
			ServerSpace server = (ServerSpace)control.Tag;
			var textBlock = WpfUtil.FindItemControl<System.Windows.Controls.TextBlock>(this.ServerItemsControl, server, "restrictionText", false);
			var passwordTextBlock = WpfUtil.FindItemControl<System.Windows.Controls.TextBlock>(this.ServerItemsControl, server, "passwordLabel", false);
			var passwordBox = WpfUtil.FindItemControl<PasswordBox>(this.ServerItemsControl, server, "passwordBox", false);
			// If any of the row's controls can't be found, nothing is changed.
			if (HelperUtil.IsNullAny(textBlock, passwordTextBlock, passwordBox))
			{
				return;
			}

			string name = control.SelectedValue;
			if (string.IsNullOrEmpty(name))
			{
				WpfUtil.SetVisibility(false, textBlock, passwordTextBlock, passwordBox);
				return;
			}

			// The restriction comes from the original entry with the chosen name, and it is then
			// copied onto the row below.
			ServerSpace serverSpace = this.original.FindByName(name);
			if (serverSpace == null)
			{
				WpfUtil.SetVisibility(false, textBlock, passwordTextBlock, passwordBox);
				return;
			}

			if (serverSpace.AccessRestriction == ServerSpaceAccessRestriction.NoSecurity)
			{
				textBlock.Text = ConstantValuesContract.ThisComputerName;
			}
			else if (serverSpace.AccessRestriction == ServerSpaceAccessRestriction.NetworkAccount)
			{
				textBlock.Text = ConstantValuesContract.NetworkServiceName;
			}

			WpfUtil.SetVisibility(HelperUtil.IsOneOf(serverSpace.AccessRestriction, ServerSpaceAccessRestriction.NoSecurity, ServerSpaceAccessRestriction.NetworkAccount), textBlock);
			WpfUtil.SetVisibility(serverSpace.AccessRestriction == ServerSpaceAccessRestriction.AccessCode, passwordTextBlock, passwordBox);
			server.AccessRestriction = serverSpace.AccessRestriction;

			// PasswordBox.Password can't be data-bound, so the row's stored password is copied
			// back into the box by hand.
			if (server.AccessRestriction == ServerSpaceAccessRestriction.AccessCode)
			{
				// Set the saved value of the control.
				passwordBox.Password = server.Password;
			}
		}
	}
}
