using Morph.CSContracts.Configuration;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Views;

namespace Morph.DataConnectors
{
	/// <summary>
	/// User control to show, select, create, configure, delete, and
	/// copy data connectors.
	/// </summary>
	internal partial class DataConnectorListControl : UserControl
	{
		public DataConnectorListControl()
		{
			// In the designer nothing is built, so the resource-backed menus and registry lookups
			// are never touched.
			if (WpfUtil.IsDesignMode())
			{
				return;
			}

			InitializeComponent();

			InitializeNewMenu(btnNew.Menu.Items);
			InitializeNewMenu(mnuNew.Items);

			InitializeListView();
			InitializeFilter();
			InitializeCommands();
		}

		private static readonly ImageSource _iconShared = ResourceLoader.GetImage(ResourceStrings.ResolveString(548587876));

		private static readonly ImageSource _iconPerUser = ResourceLoader.GetImage(ResourceStrings.ResolveString(548587779));

		// callback to retrieve the data connectors
		public Func<DataConnectorCollection> GetDataConnectorsCallback { get; set; }

		// callback just before changes are made
		public Func<bool> BeforeChangeCallback { get; set; }

		// callback to create a data connector
		public Func<ConnectorDefinition, DataConnectorBase> CreateDataConnectorCallback { get; set; }

		// callback to configure a data connector
		public Func<DataConnectorBase, Func<bool>, bool> ConfigureDataConnectorCallback { get; set; }

		// callback to delete a data connector
		public Func<DataConnectorBase, bool> RemoveDataConnectorCallback { get; set; }

		// callback to paste a data connector
		public Func<DataConnectorBase, bool> PasteDataConnectorCallback { get; set; }

		// callback to refresh the list
		public Action RefreshCallback { get; set; }

		// callback to signal change of connector selection
		public Action SelectionChangedCallback { get; set; }

		private bool _showCredentialScopeIcon;
		public const string NewCommandName = "New";
		public const string RemoveCommandName = "Remove";
		public const string ConfigureCommandName = "Configure";
		public const string CopyCommandName = "Copy";
		public const string PasteCommandName = "Paste";
		public const string RefreshCommandName = "Refresh";
		public const string FilterByTypeCommandName = "FilterByType";
		public const string FilterCommandName = "Filter";

		private static readonly string ClipboardFormat = ResourceStrings.ResolveString(548587920);

		public ShortcutManager CommandManager = new ShortcutManager();

		// whether lvwItems should allow new connection
		public bool AllowCreate { get; set; }

		// whether lvwItems should allow configuration
		public bool AllowConfigure { get; set; }

		// whether lvwItems should allow deletion
		public bool AllowRemove { get; set; }

		// whether lvwItems should allow copy
		public bool AllowCopy { get; set; }

		// whether lvwItems should allow refresh
		public bool AllowRefresh { get; set; }

		/// <summary>
		/// Whether to show the credential scope icon column.
		/// </summary>
		public bool ShowCredentialScopeIcon
		{
			get { return _showCredentialScopeIcon; }
			set
			{
				_showCredentialScopeIcon = value;

				// Before InitializeComponent the list does not exist; the value is kept in the
				// field but is not yet applied to the list.
				if (lvwItems == null)
					return;

				// The icon column is frozen so it stays visible while the other columns scroll
				// horizontally.
				if (value)
				{
					lvwItems.FrozenColumnCount = 1;
					lvwItems.SetCellImages(GetCredentialScopeIcon);
					lvwItems.SetCellTextFormatter(GetCredentialScopeIconToolTip);
				}
				else
				{
					lvwItems.FrozenColumnCount = 0;
					lvwItems.SetCellImages(null);
					lvwItems.SetCellTextFormatter(null);
				}
			}
		}

		/// <summary>
		/// Initializes the commands.
		/// </summary>
		private void InitializeCommands()
		{
			CommandManager.Register(NewCommandName, btnNew, null);
			CommandManager.Register(RemoveCommandName, new UIElement[] {btnRemove, mnuRemove}, new KeyGesture(Key.Delete));
			CommandManager.Register(ConfigureCommandName, new UIElement[] { btnConfigure, mnuConfigure});
			CommandManager.Register(CopyCommandName, new UIElement[] {btnCopy, mnuCopy}, new KeyGesture(Key.C, ModifierKeys.Control));
			CommandManager.Register(PasteCommandName, new UIElement[] {btnPaste, mnuPaste}, new KeyGesture(Key.V, ModifierKeys.Control));
			CommandManager.Register(RefreshCommandName, new UIElement[] {btnRefresh, mnuRefresh}, new KeyGesture(Key.F5));
			CommandManager.Register(FilterByTypeCommandName, cboFilter, null);
			CommandManager.Register(FilterCommandName, txtFilter, null);
			CommandManager.SetHostElement(this);
			CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
			CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);
			UpdateCommands();
		}

		public void UpdateCommands()
		{
			// Command states are requested again before control visibility is set, so the refresh
			// separator follows CanRefresh.
			CommandManager.RequestAll();
			SetAvailabilityOfControls();
		}

		private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
		{
			switch (e.GetMessage())
			{
				case NewCommandName:
					e.SetIsHandled(CanCreate);
					return;
				case RemoveCommandName:
					e.SetIsHandled(CanRemove);
					return;
				case ConfigureCommandName:
					e.SetIsHandled(CanConfigure);
					return;
				case CopyCommandName:
					e.SetIsHandled(CanCopy);
					return;
				case PasteCommandName:
					e.SetIsHandled(CanPaste);
					return;
				case RefreshCommandName:
					e.SetIsHandled(CanRefresh);
					return;
				default:
					// Commands not listed here, such as the filters, are always enabled.
					e.SetIsHandled(true);
					return;
			}
		}

		private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
		{
			switch (e.GetName())
			{
				case RemoveCommandName:
					RemoveSelectedConnectors();
					break;
				case ConfigureCommandName:
					ConfigureActiveConnector();
					break;
				case CopyCommandName:
					CopySelectedConnectors();
					break;
				case PasteCommandName:
					PasteConnectors();
					break;
				case RefreshCommandName:
					Refresh();
					break;
				case FilterByTypeCommandName:
				case FilterCommandName:
					ShowDataConnectors();
					break;
			}
		}

		/// <summary>
		/// Initializes the list view of data connector names and icons.
		/// </summary>
		private void InitializeListView()
		{
			lvwItems.SetItemType(typeof(DataConnectorBase));
			lvwItems.AddColumn(Localizer.Localize("Column Header;Name of connection to data source"), nameof(DataConnectorBase.Name), 250);
			lvwItems.AddColumn(Localizer.Localize("Column Header;Type of connection"), nameof(DataConnectorBase.Class), 150);
			lvwItems.AddColumn(Localizer.Localize(nameof(DataConnectorBase.Note)), nameof(DataConnectorBase.Note), 370);
			lvwItems.SetRowClickHandler(lvwItems_ItemDoubleClick);
			lvwItems.SetEmptyAction(lvwItems_SelectionChanged);
		}

		private ImageSource[] GetCredentialScopeIcon(int index)
		{
			// The icon and tooltip lookups return null for an index outside the current items, or
			// when the source is not a list of connectors, such as after Clear.
			if (lvwItems.GetItemsSource() is not List<DataConnectorBase> items || index < 0 || index >= items.Count)
				return null;

			var scape = items[index].ConnectorCredentialScope;

			return [scape == ConnectorCredentialScope.PerUser ? _iconPerUser : _iconShared];
		}

		private string GetCredentialScopeIconToolTip(int itemIndex, int imageIndex)
		{
			if (lvwItems.GetItemsSource() is not List<DataConnectorBase> items || itemIndex < 0 || itemIndex >= items.Count)
				return null;

			return items[itemIndex].ConnectorCredentialScope != ConnectorCredentialScope.PerUser ? Localizer.Localize("Tooltip;A connector with a shared credential scope.") : Localizer.Localize("Tooltip;A connector with a per-user credential scope.");
		}

		/// <summary>
		/// Initializes the class filter that filter by class names.
		/// </summary>
		private void InitializeFilter()
		{
			var filters = new List<string>(DataConnectorRegistry.GetCategoryNames());
			// Inserted at index 0, so any later index above zero maps to a category name.
			filters.Insert(0, Localizer.Localize("Combo Box;(All)"));
			cboFilter.ItemsSource = filters;
			cboFilter.SelectedIndex = 0;
		}

		/// <summary>
		/// Populates the items in the new button and menu.
		/// </summary>
		private void InitializeNewMenu(ItemCollection items)
		{
			// <groupname>
			//   <connector>
			//   ---
			//   <connector>
			//
			var groups = DataConnectorRegistry.GetEditableConnectors().GroupBy(b => b.GetDescription());

			// sort the groups by class name
			foreach (var group in groups.Where(b => b.Count() > 1).OrderBy(b => b.Key))
			{
				var newGroupMenu = ControlFactory.CreateMenuItem(group.Key);
				items.Add(newGroupMenu);

				var secureConnectors = group.Where(b => b.GetIsRequired());
				if (secureConnectors.Any())
				{
					// sort the connectors by name
					foreach (var mapping in secureConnectors.OrderBy(b => b.DisplayName))
					{
						var newConnectorMenu = ControlFactory.CreateMenuItem(mapping.DisplayName, newMenu_Click, mapping);
						newGroupMenu.Items.Add(newConnectorMenu);
					}

					newGroupMenu.Items.Add(new Separator());
				}

				var regularConnectors = group.Where(b => !b.GetIsRequired());
				// sort the regular connectors by name
				foreach (var mapping in regularConnectors.OrderBy(b => b.DisplayName))
				{
					var newConnectorMenu = ControlFactory.CreateMenuItem(mapping.DisplayName, newMenu_Click, mapping);
					newGroupMenu.Items.Add(newConnectorMenu);
				}
			}

			// sort the groups by class name
			foreach (var group in groups.Where(b => b.Count() == 1).OrderBy(b => b.Key))
			{
				// add a menu entry for the only entry in the group
				var newConnectorMenu = ControlFactory.CreateMenuItem(group.First().DisplayName, newMenu_Click, group.First());
				items.Add(newConnectorMenu);
			}
		}

		/// <summary>
		/// Handles the Click event of the new menu.
		/// </summary>
		private void newMenu_Click(object sender, RoutedEventArgs e)
		{
			var widget = (FrameworkElement)sender;
			var mapping = (ConnectorDefinition)widget.Tag;
			CreateNewConnector(mapping);
		}

		/// <summary>
		/// Handles the SelectionChanged event of the lvwItems control.
		/// </summary>
		private void lvwItems_SelectionChanged()
		{
			UpdateCommands();

			SelectionChangedCallback?.Invoke();
		}

		/// <summary>
		/// Handles the DoubleClick event of the lvwItems control.
		/// </summary>
		private void lvwItems_ItemDoubleClick(int index)
		{
			ConfigureActiveConnector();
		}

		private void lvwItems_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				ConfigureActiveConnector();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Refreshes this instance.
		/// </summary>
		private void Refresh()
		{
			RefreshCallback?.Invoke();
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			lvwItems.SetItemsSource(null);
		}

		/// <summary>
		/// Shows the data connectors.
		/// </summary>
		public void ShowDataConnectors()
		{
			if (GetDataConnectorsCallback == null)
				return;

			UpdateCommands();

			var dataConnectors = GetDataConnectorsCallback();
			var showConnectors = new List<DataConnectorBase>();

			if (dataConnectors != null)
			{
				// sort all the connectors by name
				var connectors = dataConnectors.OrderBy(b => b.Name).ToList();

				// filter connectors by class name, if applicable
				if (cboFilter.SelectedIndex > 0)
					connectors = connectors.Where(b => b.Class == cboFilter.SelectedItem.ToString()).ToList();

				// filter connectors by keyword, if applicable
				var keyword = txtFilter.Text.Trim();
				if (!string.IsNullOrEmpty(keyword))
					connectors = connectors.Where(b => b.Name.StringContainsCaseInsensitive(keyword)).ToList();

				// add filtered connectors to an arry that can be assigned to the list view
				foreach (var connector in connectors)
				{
					showConnectors.Add(connector);
				}

				// invoke items change to show connectors in the list view
				lvwItems.ResetScrollPosition();
				// The scroll position is reset before the new source is set, so the list starts at
				// the top after filtering.
				Connectors = showConnectors;

				// sync the active connector in connectors so as to maintain status quo
				ActiveConnector = showConnectors.Count > 0 ? showConnectors[0] : null;
			}

			// invoke selection-changed to perhaps show a different connector panel 
			SelectionChangedCallback?.Invoke();
		}

		/// <summary>
		/// Actively collects the memory used by this control.
		/// </summary>
		public void Close()
		{
			CommandManager.Clear3();
		}

		#region Command(UI) Handling

		private bool CanCreate => AllowCreate;

		private bool CanConfigure => AllowConfigure && lvwItems.IsItemSelected(false);

		private bool CanRemove => AllowRemove && lvwItems.HasSelectedItems();

		/// <summary>
		/// Unknown connectors are refused too, because their type name could not be turned back
		/// into a connector on paste.
		/// </summary>
		private bool CanCopy => AllowCopy && lvwItems.HasSelectedItems() && !SelectedConnectors.Any(b => b is UnknownDataConnector) && !SelectedConnectors.Any(b => b.ConnectorCredentialScope == ConnectorCredentialScope.PerUser); // don't copy and paste a secure connector to avoid sharing user credentials

		/// <summary>
		/// Paste depends on AllowCreate because it adds new connectors; it is enabled only when the
		/// clipboard holds this control's own format.
		/// </summary>
		private bool CanPaste => AllowCreate && Clipboard.ContainsData(ClipboardFormat);

		private bool CanRefresh => AllowRefresh;

		private void SetAvailabilityOfControls()
		{
			WpfUtil.SetVisibility(CanRefresh, sepRefresh);
		}

		#endregion

		/// <summary>
		/// Creates a new data connector.
		/// </summary>
		/// <param name="mapping">A connection mapping.</param>
		private void CreateNewConnector(ConnectorDefinition mapping)
		{
			if (!CanCreate)
				return;

			if (CreateDataConnectorCallback == null)
				return;

			// A false from BeforeChangeCallback vetoes the change; a missing callback (null)
			// allows it.
			if (BeforeChangeCallback?.Invoke() == false)
				return;

			// create a connector
			var dbConnector = CreateDataConnectorCallback(mapping);
			if (dbConnector != null)
			{
				// if the new connector is hidden by the class filter, show all connectors
				if (cboFilter.SelectedIndex > 0 && dbConnector.Class != cboFilter.SelectedItem.ToString())
				{
					cboFilter.SelectedIndex = 0;

					// reselect the current connection
					var selConnection = lvwItems.GetItemsSource().Cast<DataConnectorBase>().SingleOrDefault(b => b.Name == dbConnector.Name);
					lvwItems.SetSelectedItem(selConnection);
					lvwItems.SetItemSelected(lvwItems.GetSelectedItem(), false);
				}
				else // add the new connector to the list and select it
				{
					// lvwItems_SelectionChanged will handle showing the right connector
					// control to configure the connector and commands and availability
					lvwItems.UpdateRowState(dbConnector, true, true, true, true);
				}
			}
		}

		/// <summary>
		/// Configures the active connector.
		/// </summary>
		private void ConfigureActiveConnector()
		{
			if (!CanConfigure)
				return;

			if (ConfigureDataConnectorCallback == null)
				return;

			if (ActiveConnector == null)
				return;

			// Configuration works on a clone, so a cancelled or failed dialog leaves the listed
			// connector unchanged; only on success are the clone's values copied into the row.
			var conCopy = ActiveConnector.Clone();

			if (ConfigureDataConnectorCallback(conCopy, BeforeChangeCallback))
			{
				// don't set the active connector via the property or show data connectors,
				// because these methods invoke SelectionChangedCallback; just update
				// the contents of the active connector
				try
				{
					// Updating the cell in place keeps the current selection and avoids raising
					// SelectionChangedCallback again.
					lvwItems.SetCellValue(ActiveConnector, conCopy, true);
				}
				catch (Exception ex)
				{
					Global.HandleException(ex, Localizer.Localize("Could not configure connector"));
				}
			}
		}

		/// <summary>
		/// Deletes the selected connectors.
		/// </summary>
		private void RemoveSelectedConnectors()
		{
			if (!CanRemove)
				return;

			if (RemoveDataConnectorCallback == null)
				return;

			if (BeforeChangeCallback?.Invoke() == false)
				return;

			var selectedConnectors = SelectedConnectors;
			// ActiveConnector is used for the single name because with one selected row it is that
			// row; otherwise only the count is shown.
			var msg = selectedConnectors.Count == 1
				? string.Format(Localizer.Localize("Prompt;Are you sure you want to delete data connector {0}?"), ActiveConnector.Name)
				: string.Format(Localizer.Localize("Prompt;Are you sure you want to delete the {0} selected data connectors?"), selectedConnectors.Count);
			if (MessageDialogs.ConfirmYesNo(msg, this))
			{
				Mouse.OverrideCursor = Cursors.Wait;
				try
				{
					// delete all selected connectors
					foreach (var connector in selectedConnectors)
					{
						// Deletion stops at the first connector the callback refuses; connectors
						// already removed stay removed and later ones are kept.
						if (RemoveDataConnectorCallback(connector) == false)
							break;

						// The row is hidden only after the callback reports success, so the list
						// never hides a connector that still exists.
						lvwItems.UpdateRowVisibility(connector, false);
					}

					Mouse.OverrideCursor = null;
				}
				catch (Exception ex)
				{
					Mouse.OverrideCursor = null;
					Loggers.Connectors.Error(ex, DataConnectors.ErrorCategory.CommandCategory);
					MessageDialogs.ShowError(string.Format(Localizer.Localize("Error On Database Connection;{0}"), ex.Message), this);
				}
			}

			// This runs even when the user declines, so the layout is always refreshed after the
			// attempt.
			lvwItems.InvalidateLayout();
		}

		/// <summary>
		/// Copies the selected connectors to the clipboard.
		/// </summary>
		public void CopySelectedConnectors()
		{
			if (!CanCopy)
				return;

			// copy data connectors to the clipboard as XML if they exist
			if (BeforeChangeCallback?.Invoke() == false)
				return;

			try
			{
				// create xml document with selected items
				var xdoc = new XDocument();
				// The root name is never checked on paste; only its child elements are read.
				xdoc.Add(new XElement("DataConnectors"));

				foreach (var connector in SelectedConnectors)
				{
					// The element name is the runtime type name, which is what
					// DataConnectorBase.Create gets back on paste.
					xdoc.Root.Add(connector.Save(connector.GetType().Name));
				}

				// copy data connector to the clipboard
				var cbXml = xdoc.ToString();
				Util.ClipboardHelper.Copy(ClipboardFormat, cbXml, Window.GetWindow(this));

				UpdateCommands();
			}
			catch (Exception ex)
			{
				Loggers.Connectors.Error(ex, DataConnectors.ErrorCategory.CommandCategory);
				MessageDialogs.ShowError(string.Format(Localizer.Localize("Error On Database Connection;{0}"), ex.Message), this);
			}
		}

		/// <summary>
		/// Pastes connectors that are copied in the system clipboard into this data connector list.
		/// </summary>
		public async void PasteConnectors()
		{
			if (!CanPaste)
				return;

			if (PasteDataConnectorCallback == null)
				return;

			if (GetDataConnectorsCallback == null)
				return;

			if (BeforeChangeCallback?.Invoke() == false)
				return;

			try
			{
				Mouse.OverrideCursor = Cursors.Wait;

				var connectorNames = GetDataConnectorsCallback().Names.ToList();

				// Clearing the current selection first lets each accepted paste be added to the
				// selection, so the finally block can pick the first pasted connector as the
				// active one.
				lvwItems.SelectAllRows();

				var xdocClipboard = XDocument.Parse(Clipboard.GetData(ClipboardFormat).ToString());

				using var enumerator = xdocClipboard.Root.Elements().GetEnumerator();

				while (enumerator.MoveNext())
				{
					var xelConnector = enumerator.Current;
					// Each top-level element's name is the connector type name written by Copy, so
					// Create rebuilds the same type; Guid.Empty is passed because the pasted
					// connector gets no identity from the clipboard.
					var connector = DataConnectorBase.Create(xelConnector.Name.ToString(), Guid.Empty);

					if (connector != null)
					{
						connector.Read(xelConnector);

						// ensure the name of the connector is unique
						connector.Name = ContractsUtil.GetUniqueName(connector.Name, connectorNames, false);

						// A pasted connector always becomes shared, in line with CanCopy refusing
						// per-user connectors, so no per-user credential scope is carried over
						// through the clipboard.
						connector.ConnectorCredentialScope = ConnectorCredentialScope.Shared;

						// Stored credentials are dropped before the connector reaches
						// PasteDataConnectorCallback, so the pasted copy never holds credentials
						// from the source connector.
						await connector.DetachPermanently(default);

						// Salesforce connectors also hold authorization separately, which is
						// cleared here for the same reason.
						if (connector is SalesforceDataConnector sfc)
							sfc.ClearAuthorization();

						// add the data connector to the data connector container
						if (PasteDataConnectorCallback(connector))
						{
							// Only connectors the callback accepted get a row and reserve their
							// name; a rejected connector's name stays free for later items.
							lvwItems.UpdateRowState(connector, true, false, false, false);
							connectorNames.Add(connector.Name);
						}
					}
				}

				Mouse.OverrideCursor = null;
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				Loggers.Connectors.Error(ex, DataConnectors.ErrorCategory.CommandCategory);
				MessageDialogs.ShowError(string.Format(Localizer.Localize("Error On Database Connection;{0}"), ex.Message), this);
			}
			finally
			{
				// This runs even after an error, so the connectors pasted before the failure stay
				// selected and the first of them becomes active.
				if (lvwItems.GetSelectedItems().Cast<object>().Any())
				{
					lvwItems.SetSelectedItem(lvwItems.GetSelectedItems().Cast<object>().First());
					lvwItems.SetItemSelected(lvwItems.GetSelectedItem(), false);
				}
				SelectionChangedCallback?.Invoke();
			}
		}

		#region Properties

		/// <summary>
		/// Gets the active data connector.
		/// </summary>
		/// <value>The active connector.</value>
		public DataConnectorBase ActiveConnector
		{
			get
			{
				// A selected item counts as active only when IsItemSelected(false) also confirms
				// it, so a stale selected reference yields null.
				if (lvwItems.GetSelectedItem() == null || !lvwItems.IsItemSelected(false))
					return null;

				return (DataConnectorBase)lvwItems.GetSelectedItem();
			}
			set
			{
				// Setting the active connector first clears the multi-selection, so exactly one
				// row is selected afterwards.
				lvwItems.SelectAllRows();
				lvwItems.SetSelectedItem(value);
				UpdateCommands();
			}
		}

		/// <summary>
		/// Gets the data connectors.
		/// </summary>
		/// <value>The connectors.</value>
		public List<DataConnectorBase> Connectors
		{
			get => lvwItems.GetItemsSource() as List<DataConnectorBase>;
			set => lvwItems.SetItemsSource(value);
		}

		/// <summary>
		/// Gets the selected data connectors.
		/// </summary>
		/// <value>The selected connectors.</value>
		public List<DataConnectorBase> SelectedConnectors => lvwItems.GetSelectedItems().Cast<DataConnectorBase>().ToList();

		#endregion

		/// <summary>
		/// Sets the showing types of this instance.
		/// </summary>
		/// <param name="className">The connector class name.</param>
		public void Filter(string className)
		{
			cboFilter.SelectedItem = className;
		}

		/// <summary>
		/// Selects the connector with the specified name.
		/// </summary>
		/// <param name="name">The name of the data connector.</param>
		public void Select(string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				// An unknown name gives null and so clears the active connector; an empty or null
				// name leaves the selection as it is.
				ActiveConnector = Connectors.SingleOrDefault(b => b.Name == name);
			}
		}

		/// <summary>
		/// Restore the settings such as the column widths of this instance.
		/// </summary>
		/// <param name="columnWidths">The column widths list configuration.</param>
		public void ReadSettings(IntListConfiguration columnWidths)
		{
			ColumnWidthConfiguration.ApplyColumnWidths(lvwItems, columnWidths);
		}

		/// <summary>
		/// Save the settings such as column widths of this instance.
		/// </summary>
		/// <param name="columnWidths">The column widths list configuration.</param>
		public void SaveSettings(IntListConfiguration columnWidths)
		{
			ColumnWidthConfiguration.SaveColumnWidths(lvwItems, columnWidths);
		}
	}
}
