/*
 * A vertical toolbar button whose dropdown offers ways to add data to the work area: query a
 * connector, import one or several files, retrieve a catalog asset, receive a server dataset,
 * cloud sources, generators and paste. The Import, Import Multiple, Cloud and Generate submenus
 * are built once from action mappings. The Query submenu and the server-dependent items are
 * refreshed each time the menu opens. Choosing a mapping item runs AddAction, which creates the
 * action, asks for a file or folder where the action needs one, and adds a one-action table to the
 * selected workspace. The static helpers are public so they can be used without the button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;

using Morph.Catalog;
using Morph.Queries;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.WorkArea;

using Support;

using DataConnectors = Morph.DataConnectors;

namespace Morph.Workflow
{
	internal class AddDataButton : MenuButtonBase
	{
		private readonly ToolbarMenuItem _mnuQuery;
		private readonly ToolbarMenuItem _mnuImport;
		private readonly ToolbarMenuItem _mnuImportMultiple;
		private readonly ToolbarMenuItem _mnuRetrieveCatalogAsset;
		private readonly ToolbarMenuItem _mnuReceiveFromServer;
		private readonly ToolbarMenuItem _mnuCloud;
		private readonly ToolbarMenuItem _mnuGenerate;
		private readonly ToolbarMenuItem _mnuPaste;

		public AddDataButton()
		{
			// In the designer the constructor stops here, so every menu field stays null and no
			// handlers are attached.
			if (WpfUtil.IsDesignMode())
			{
				return;
			}

			Image = Global.GetImageSource(Names.ImAdd16);
			Text = Localizer.Localize("Add Data");
			Orientation = Orientation.Vertical;
			ImageColumnWidth = 2;
			SetColumnsSpanAndRowsSpan(3);

			// The Query submenu and item visibility depend on recent connectors and server status,
			// which change over time, so they are refreshed on every open instead of in the
			// constructor.
			Menu.Opened += cmnuAddData_Opened;

			_mnuQuery = AddMenuItem("Query", "Extract or import data from a database.", Names.Im24ByUsFlashlightGreen24);
			_mnuImport = AddMenuItem("Import File", "Load file contents.", Names.Im24ByUsDownload4);
			_mnuImportMultiple = AddMenuItem("Import Multiple Files", "Load multiple file contents.", Names.Im24ByUsDownloadMultiple24);
			_mnuRetrieveCatalogAsset = AddMenuItem("Retrieve Catalog Asset", "Import a dataset or query from the catalog.", Names.Im24ByUsCatalog24, mnuRetrieveCatalogAsset_Click);
			_mnuReceiveFromServer = AddMenuItem("Receive Dataset from Server", "Import a dataset from a Morph server.", Names.Im24ByUsElectronicCloudArrowDown24, mnuReceiveFromServer_Click);
			_mnuCloud = AddMenuItem("Cloud", "Download data from the cloud.", Names.Im24ByDownloadCloud24);
			_mnuGenerate = AddMenuItem("Generate", "Create data with a preset.", Names.Im24ByUsLab24);
			_mnuPaste = AddMenuItem("Paste", "Paste the clipboard content into Morph.", Names.Im24ByUsAcceptClipboard24, mnuPaste_Click);

			Menu.Items.Add(_mnuQuery);
			Menu.Items.Add(_mnuImport);
			Menu.Items.Add(_mnuImportMultiple);
			Menu.Items.Add(_mnuRetrieveCatalogAsset);
			Menu.Items.Add(_mnuReceiveFromServer);
			Menu.Items.Add(_mnuCloud);
			Menu.Items.Add(_mnuGenerate);
			Menu.Items.Add(_mnuPaste);

			// Both import submenus use the same data source mappings; the flag is captured per
			// item and later tells AddAction whether to build a multi-file list instead of asking
			// for one file.
			InitializeActionsMenu(_mnuImport.Items, ActionMappingResolver.GetDataSourceMappings(), false);
			InitializeActionsMenu(_mnuImportMultiple.Items, ActionMappingResolver.GetDataSourceMappings(), true);

			InitializeCloudMenu(_mnuCloud.Items);

			InitializeActionsMenu(_mnuGenerate.Items, ActionMappingResolver.GetInitialDataGeneratorsMappings(), false);
		}

		/// <summary>
		/// The click handler is attached only when one is given; items created without one act as
		/// parents whose children are added later.
		/// </summary>
		private DescribedMenuItem AddMenuItem(string text, string description, string imageName, RoutedEventHandler click = null)
		{
			DescribedMenuItem menuItem = new DescribedMenuItem(Localizer.Localize(text), Localizer.Localize(description), ImageProvider.GetImage(imageName));
			if (click != null)
			{
				menuItem.Click += click;
			}

			return menuItem;
		}

		private void mnuRetrieveCatalogAsset_Click(object sender, RoutedEventArgs e)
		{
			RetrieveCatalogAsset();
		}

		private void mnuReceiveFromServer_Click(object sender, RoutedEventArgs e)
		{
			ReceiveFromServer();
		}

		private void mnuPaste_Click(object sender, RoutedEventArgs e)
		{
			PasteData();
		}

		/// <summary>
		/// Runs on every open. It rebuilds the Query submenu, shows the catalog and server items
		/// only while the server status is Connected, and enables Paste only when the work area can
		/// paste.
		/// </summary>
		private void cmnuAddData_Opened(object sender, RoutedEventArgs e)
		{
			InitializeDataConnectorsMenu(_mnuQuery.Items, Window.GetWindow(this));
			WpfUtil.SetVisibility(ServerConnectionManager.GetServerStatus() == ServerStatus.Connected, _mnuRetrieveCatalogAsset, _mnuReceiveFromServer);
			WpfUtil.EnableControls(Global.WorkArea.CanPasteData, _mnuPaste);
		}

		/// <summary>
		/// Returns the named connector only if it still exists and is a DbDataConnectorBase.
		/// Otherwise it shows an error and drops the name from the recent list, so the stale entry
		/// no longer appears in the Query submenu, and returns null. If the collection cannot be
		/// loaded, it returns null without any message.
		/// </summary>
		public static DataConnectorBase FindAndValidateDataConnector(string name, Window owner)
		{
			DataConnectorCollection dataConnectors = DataConnectors.DataConnectorRepositoryManager.SafeGetDataConnectorCollection();
			if (dataConnectors != null)
			{
				DataConnectorBase dataConnector = dataConnectors.FindByKey(name);
				// An empty message means the connector passed both checks.
				string errorMessage = string.Empty;
				if (dataConnector == null)
				{
					errorMessage = string.Format(Localizer.Localize("There is no longer a '{0}' data connector defined for this action."), name);
				}
				else if (dataConnector is not DbDataConnectorBase)
				{
					errorMessage = string.Format(Localizer.Localize("The '{0}' data connector can no longer be used for queries. The data connector type has changed."), name);
				}

				if (!string.IsNullOrEmpty(errorMessage))
				{
					ErrorDialog.ShowErrorDialog(errorMessage, owner);
					Global.RecentDataConnectorsManager.Remove(name);

					return null;
				}

				return dataConnector;
			}

			return null;
		}

		/// <summary>
		/// Clears and refills the given items: up to five recent connector names, a separator only
		/// when recent names exist, then "Select other connection...", a separator and "New
		/// query...".
		/// </summary>
		public static void InitializeDataConnectorsMenu(ItemCollection menuItems, Window owner)
		{
			menuItems.Clear();

			if (Global.RecentDataConnectorsManager.RecentItems.Count > 0)
			{
				foreach (string item in Global.RecentDataConnectorsManager.RecentItems.Take(5))
				{
					// The handler reads the connector name back from the clicked item's Tag,
					// because that is the only per-item state the lambda receives.
					menuItems.Add(ToolbarMenuItemFactory.Create(item, ImageProvider.GetImage(Names.Im16Database16ByUserlabGreen16), item, item, (b, d) => QueryRecentDataConnector((ToolbarMenuItem)b, owner)));
				}

				menuItems.Add(new Separator());
			}

			ToolbarMenuItem queryOtherDataConnectorMenu = ToolbarMenuItemFactory.Create(Localizer.Localize("Select other connection..."), ImageProvider.GetImage(Names.Im24ByUsFlashlight24), Localizer.Localize("Select a connection manually and run a query from it."), null, (b, d) => QueryOtherDataConnector());

			menuItems.Add(queryOtherDataConnectorMenu);
			Separator separator = new Separator();
			menuItems.Add(separator);
			menuItems.Add(ToolbarMenuItemFactory.Create(Localizer.Localize("New query..."), ImageProvider.GetImage(Names.Im24ByUsAdd24), Localizer.Localize("Create and run a new query from a connection used just for this operation."), null, (b, d) => AddDataConnector()));

			// The connector collection is loaded through FireAndForget, so the menu is built
			// first. "Select other connection..." and the separator above "New query..." are then
			// hidden unless the data connectors folder holds at least one connector.
			ThreadUtil.FireAndForget(delegate
				{
					DataConnectorCollection dataConnectors = DataConnectors.DataConnectorRepositoryManager.SafeGetDataConnectorCollection();
					bool hasDatabases = dataConnectors != null && dataConnectors.OfClass(DataConnectors.DataConnectorRepositoryManager.DataConnectorsFolderLocalId).Any();
					WpfUtil.SetVisibility(hasDatabases, queryOtherDataConnectorMenu, separator);
				}, false, Global.MainWindow);
		}

		private static void QueryRecentDataConnector(ToolbarMenuItem mnuRecentDataConnector, Window owner)
		{
			// The name is read before FireAndForget runs the delegate, so the delegate works only
			// with the string.
			string dataConnectorName = (string)mnuRecentDataConnector.Tag;
			ThreadUtil.FireAndForget(delegate
				{
					// If validation fails, the error is shown and no query window opens.
					DataConnectorBase dataConnector = FindAndValidateDataConnector(dataConnectorName, owner);
					if (dataConnector != null)
					{
						QueryWindow.ShowQueryWindow(dataConnectorName, true, false, null);
					}
				}, true, null);
		}

		public static void QueryOtherDataConnector()
		{
			ThreadUtil.FireAndForget(() =>
				{
					// Passes an empty connector name, unlike the recent-connector path, which
					// passes the chosen name.
					QueryWindow.ShowQueryWindow(string.Empty, false, false, null);
				}, true, null);
		}

		private static void AddDataConnector()
		{
			ThreadUtil.FireAndForget(delegate
				{
					QueryWindow.ShowQueryWindowInAddConnectorMode(string.Empty, null);
				}, true, null);
		}

		/// <summary>
		/// Each mapping is stored as its item's data so that AddAction can cast Tag back to an
		/// ActionMapping. The same importMultipleFiles value is captured for every item in this
		/// submenu.
		/// </summary>
		public static void InitializeActionsMenu(ItemCollection menuItems, List<ActionMapping> mappings, bool importMultipleFiles)
		{
			menuItems.Clear();
			foreach (ActionMapping mon in mappings)
			{
				menuItems.Add(ToolbarMenuItemFactory.Create(mon.DisplayName, mon.Image, mon.MiniHelp, mon, (b, d) => AddAction((ToolbarMenuItem)b, importMultipleFiles)));
			}
		}

		/// <summary>
		/// The Web API import always comes first, followed by a separator and then the
		/// advanced-category data sources, all in single-file mode.
		/// </summary>
		public static void InitializeCloudMenu(ItemCollection menuItems)
		{
			menuItems.Clear();

			ActionMapping importWebApiMapping = ActionMappingResolver.GetMapping(typeof(ImportWebApiAction));
			menuItems.Add(ToolbarMenuItemFactory.Create(importWebApiMapping.DisplayName, importWebApiMapping.Image, importWebApiMapping.MiniHelp, importWebApiMapping, (b, d) => AddAction((ToolbarMenuItem)b, false)));
			menuItems.Add(new Separator());

			foreach (ActionMapping mon in ActionMappingResolver.GetDataSourceMappingsForAdvancedCategory())
			{
				menuItems.Add(ToolbarMenuItemFactory.Create(mon.DisplayName, mon.Image, mon.MiniHelp, mon, (b, d) => AddAction((ToolbarMenuItem)b, false)));
			}
		}

		/// <summary>
		/// Hides the home screen, then stops if the sidebar cannot apply pending edits. The action
		/// is created through Activator from the mapping's type.
		/// </summary>
		private static void AddAction(ToolbarMenuItem mnuAction, bool importMultipleFiles)
		{
			Global.WorkflowAppControl.HideHomeScreen(true);

			if (Global.SideBar.TryApplyChanges(true) == false)
			{
				return;
			}

			ActionMapping mapping = (ActionMapping)mnuAction.Tag;
			ActionBase action = (ActionBase)Activator.CreateInstance(mapping.GetActionType());

			action.AutoStatus = ActionMappingResolver.GetAutoStatus(mapping);
			string tableName = null;
			bool isSetAndValid = false;
			AnalysisView processingErrorsView = null;

			// Only input-file, file-list and folder-list actions ask the user for a location. Any
			// other action is added with no table name and is not marked as set and valid.
			if (action is IActionWithInputFile inputFileAction)
			{
				if (importMultipleFiles)
				{
					// In multi-file mode the dialog's result alone decides validity, and tableName
					// stays null, so the table is added as empty.
					inputFileAction.InputFileDefinition.Mode = InputFileDefinitionMode.FileListToVirtualTable;
					isSetAndValid = FileImportDialogs.ShowFileListToVirtualTableSelectFileDialog(inputFileAction.InputFileDefinition, null, inputFileAction.SearchExtensions, Global.MainWindow);
				}
				else
				{
					string fileName = FileDialogs.SelectLoadFileName(false, true, Global.Project.FilePath, inputFileAction.DefaultExtension, inputFileAction.Filter, string.Empty, true, true, string.Empty, Global.MainWindow);
					// Cancelling the file dialog ends the call before anything is added.
					if (string.IsNullOrEmpty(fileName))
					{
						return;
					}

					inputFileAction.InputFileDefinition.FileName.Value = fileName;
					// The table is named after the file, including its extension; for example,
					// C:\data\sales.csv gives "sales.csv".
					tableName = Path.GetFileName(fileName);
					isSetAndValid = true;
				}

				// Runs for both single-file and multi-file input actions, and its result is passed
				// to the new table as the processing errors view.
				processingErrorsView = FileSystemActionHelper.TryInitialize(action, Global.Project, Global.Module, Global.MainWindow);
			}
			else if (action is FileListAction fileListAction)
			{
				string folderPath = FolderSelector.SelectFolderPath("Select Folder of Files", string.Empty, Global.MainWindow);
				if (string.IsNullOrEmpty(folderPath))
				{
					return;
				}

				fileListAction.FolderPath.Value = folderPath;
				// The last folder segment becomes the table name; for example, C:\data\logs gives
				// "logs". A path ending in a separator gives an empty name, so isEmpty becomes
				// true.
				tableName = Path.GetFileName(folderPath);
				isSetAndValid = true;
			}
			else if (action is FolderListAction folderListAction)
			{
				string folderPath = FolderSelector.SelectFolderPath("Select Folder of Files", string.Empty, Global.MainWindow);
				if (string.IsNullOrEmpty(folderPath))
				{
					return;
				}

				folderListAction.FolderPath.Value = folderPath;
				tableName = Path.GetFileName(folderPath);
				isSetAndValid = true;
			}

			bool isEmpty = string.IsNullOrEmpty(tableName);
			if (isSetAndValid)
			{
				// Fixed-width text imports are never marked set and valid, even after a file is
				// chosen.
				isSetAndValid = !(action is ImportFixedWidthTextAction);
			}

			// The action's edited flag always matches the validity passed for the new table.
			action.IsEdited = isSetAndValid;
			// The table is placed at the workspace's next table position, and the action becomes
			// the table's only action.
			Global.WorkArea.AddTableToSelectedWorkspace(new List<ActionBase>(1) { action }, WorkspaceUtil.GetNextTablePosition(Global.WorkArea.SelectedWorkspace, null), tableName, isEmpty, isSetAndValid, processingErrorsView);
		}

		public static void RetrieveCatalogAsset()
		{
			// A null result adds nothing and leaves the home screen as it is.
			AssetAction action = RetrieveCatalogAssetDialog.ShowRetrieveCatalogAssetDialog(Global.MainWindow);
			if (action != null)
			{
				Global.WorkflowAppControl.HideHomeScreen(true);
				// A catalog asset gets no explicit position, uses its asset path as the table
				// name, and is added as empty and not set and valid.
				Global.WorkArea.AddTableToSelectedWorkspace(new List<ActionBase>(1) { action }, null, action.AssetPath, true, false, null);
			}
		}

		public static void ReceiveFromServer()
		{
			Global.WorkflowAppControl.ReceiveDatasetFromServer();
		}

		public static void PasteData()
		{
			Global.WorkflowAppControl.PasteData();
		}
	}
}
