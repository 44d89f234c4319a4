/*
 * Hosts a list control (ctlList) showing the project's data connectors and gives it callbacks that
 * read and change Global.Project.DataConnectors or open the connector edit dialog. Most public
 * members just forward to ctlList, and selection changes in the list are passed up through
 * SelectionChangedCallback. List settings are loaded from and stored to the same
 * embedded-connectors dialog configuration.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Morph.DataConnectors
{
	/// <summary>
	/// Interaction logic for EmbeddedDataConnectorsControl.xaml
	/// </summary>
	internal partial class EmbeddedDataConnectorsControl : UserControl
	{
        #region properties
		public EmbeddedDataConnectorsControl()
        {
            this.InitializeComponent();

			// The callbacks can only be wired after InitializeComponent, because ctlList is
			// created by loading the XAML.
			this.InitializeListControl();
        }

		/// <summary>
		/// Raised after the list reports a selection change; when null, the change is ignored.
		/// </summary>
		public Action SelectionChangedCallback { get; set; }
		#endregion

		#region commands
		public void ShowDataConnectors()
		{
			this.ctlList.ShowDataConnectors();
		}

		public void UpdateCommands()
		{
			this.ctlList.UpdateCommands();
		}
        #endregion

        #region private methods
		private void InitializeListControl()
		{
			this.ctlList.GetDataConnectorsCallback = new Func<DataConnectorCollection>(this.GetDataConnectors);
			this.ctlList.CreateDataConnectorCallback = new Func<ConnectorDefinition, DataConnectorBase>(this.CreateDataConnector);
			this.ctlList.ConfigureDataConnectorCallback = new Func<DataConnectorBase, Func<bool>, bool>(this.ConfigureDataConnector);
			this.ctlList.RemoveDataConnectorCallback = new Func<DataConnectorBase, bool>(this.RemoveDataConnector);
			this.ctlList.PasteDataConnectorCallback = new Func<DataConnectorBase, bool>(this.PasteDataConnector);
			this.ctlList.SelectionChangedCallback = new Action(this.HandleSelectionChanged);
        }

		private DataConnectorCollection GetDataConnectors()
		{
			return Global.Project.DataConnectors;
		}

		/// <summary>
		/// The dialog is owned by the window that contains this control, and its result, the new
		/// connector, is returned to the list as is.
		/// </summary>
		private DataConnectorBase CreateDataConnector(ConnectorDefinition mapping)
		{
			DataConnectorBase connector = ProjectDataConnectorEditDialog.ShowNewDialog(mapping, Window.GetWindow(this));

			return connector;
		}

		/// <summary>
		/// Reports success only when the edit dialog returns a connector; beforeChangeCallback is
		/// not invoked here.
		/// </summary>
		private bool ConfigureDataConnector(DataConnectorBase dataConnector, Func<bool> beforeChangeCallback)
		{
			DataConnectorBase? connection = ProjectDataConnectorEditDialog.ShowEditDialog(dataConnector, Window.GetWindow(this));

			return connection != null;
		}

		private bool RemoveDataConnector(DataConnectorBase dataConnector)
		{
			// The log call fills the type placeholder with an empty string, and IsChanged marks
			// the project as modified; this always reports success.
			Global.Project.DataConnectors.Remove(dataConnector);
			Loggers.Ui.Debug("Removed: {type} {name}", string.Empty, dataConnector.Name);
			Global.Project.IsChanged = true;

			return true;
		}

		private bool PasteDataConnector(DataConnectorBase dataConnector)
		{
			// Paste appends the connector directly to the project collection with no dialog.
			Global.Project.DataConnectors.Add(dataConnector);
			Loggers.Ui.Debug("Added: {type} {name}", string.Empty, dataConnector.Name);
			Global.Project.IsChanged = true;

			return true;
		}

		private void HandleSelectionChanged()
		{
			this.SelectionChangedCallback?.Invoke();
		}
		#endregion

		#region outside interface
		public DataConnectorBase ActiveConnector
		{
			get { return this.ctlList.ActiveConnector; }
			set { this.ctlList.ActiveConnector = value; }
		}

		public void Filter(string className)
		{
			this.ctlList.Filter(className);
		}

		public void Select(string name)
		{
			this.ctlList.Select(name);
		}

		public void Close()
		{
			this.ctlList.Close();
		}

		public void ReadSettings()
		{
			// Reads and saves use the same configuration object.
			this.ctlList.ReadSettings(Global.Configuration.EmbeddedDataConnectorsDialogConfiguration.GetDialogConfiguration());
		}

		public void SaveSettings()
		{
			this.ctlList.SaveSettings(Global.Configuration.EmbeddedDataConnectorsDialogConfiguration.GetDialogConfiguration());
		}
        #endregion
    }
}
