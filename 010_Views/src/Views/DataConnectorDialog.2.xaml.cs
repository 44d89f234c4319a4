/*
 * Modal dialog for editing a database data connector through an embedded connector editor.
 * EditConnector stores the connector before ShowDialog, so the Loaded handler can pass it to the
 * editor and load its settings. OK applies the edits only after schema validation passes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
namespace Views
{
	internal sealed partial class DataConnectorDialog : DialogWindowBase
	{
		private DbDataConnectorBase connector;
		public DataConnectorDialog()
		{
			InitializeComponent();
			this.Loaded += OnLoaded;
		}
		public DbDataConnectorBase GetConnector()
		{
			return connector;
		}
		public void SetConnector(DbDataConnectorBase value)
		{
			connector = value;
		}
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// Set after base initialization, so the window keeps its set size instead of following
			// its content.
			SizeToContent = SizeToContent.Manual;
		}
		private void OnLoaded(Object sender, EventArgs e)
		{
			WpfUtil.RemoveWindowMinimizeButton(this);
			WpfUtil.RemoveWindowMaximizeButton(this);
			connectorEditor.SetConnector(GetConnector());
			connectorEditor.LoadFromConnector();
		}
		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			// If validation fails the dialog stays open and the connector is left unchanged.
			if (!connectorEditor.ValidateSchemas(null))
			{
				return;
			}
			connectorEditor.ApplyChanges();
			// Setting DialogResult to true closes the modal dialog and makes ShowDialog return
			// true.
			DialogResult = true;
		}
		public static bool EditConnector(DbDataConnectorBase connector)
		{
			Boolean expected = true;
			var dialog = new DataConnectorDialog();
			dialog.SetConnector(connector);
			Boolean? result = dialog.ShowDialog();
			// Only an OK result gives true; closing or cancelling gives false or null, and both
			// count as false here.
			return result == expected;
		}
	}
}
