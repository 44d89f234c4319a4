using System.Windows;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Editors
{
	/// <summary>
	/// Interaction logic for DataSourceConnectionDialog.xaml
	/// </summary>
	internal sealed partial class DataConnectorSelectWindow : DialogWindow
	{
		#region Fields

		private DbDataConnectorBase _connector;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DataConnectorSelectWindow"/> class.
		/// </summary>
		public DataConnectorSelectWindow()
		{
			InitializeComponent();
			this.Loaded +=
				new RoutedEventHandler(this.LoadDialogHandler);
		}

		#endregion // Constructors

		#region Methods

		/// <summary>
		/// Gets the connector.
		/// </summary>
		/// <returns>The connector.</returns>
		public DbDataConnectorBase GetConnector()
		{
			return _connector;
		}

		/// <summary>
		/// Sets the connector.
		/// </summary>
		/// <param name="value">The new connector.</param>
		public void SetConnector(DbDataConnectorBase value)
		{
			_connector = value;
		}

		#region Event Handlers

		/// <summary>
		/// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.Windows.RoutedEventArgs"/> that contains event data; this event data is reported in the 
		/// <see cref="F:System.Windows.FrameworkElement.InitializedEvent"/> attached event.</param>
		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);

            this.SizeToContent = SizeToContent.Manual;
		}

		/// <summary>
		/// Loads the dialog.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">Standard EventArgs</param>
		private void LoadDialogHandler(object sender, System.EventArgs e)
		{
			WpfUtil.RemoveWindowMinimizeButton(this);
			WpfUtil.RemoveWindowMaximizeButton(this);
			// Expects SetConnector to have been called before the window loads; the panel binds
			// the connector and then fills its fields from it.
			ConnectorSettings.BindConnector(GetConnector());
			ConnectorSettings.LoadFromConnector();
		}

		/// <summary>
		/// Event handler for OkClick
		/// </summary>
		/// <param name="sender">Standard Object</param>
		/// <param name="e">Standard RoutedEventArgs</param>
		private void OkClickHandler(object sender, RoutedEventArgs e)
		{
			// If schema validation fails, nothing is saved and the dialog stays open.
			if (!ConnectorSettings.ValidateSchemas(null))
			{
				return;
			}

			// Settings are written back to the connector only on OK, so cancelling leaves the
			// connector unchanged.
			ConnectorSettings.SaveToConnector();
			this.DialogResult = true;
		}

		#endregion // Event Handlers

		#endregion // Methods

		#region Static

        /// <summary>
        /// Shows the dialog
        /// </summary>
		public static bool ShowConnectorDialog(DbDataConnectorBase connector)
		{
			const bool TRUE = true;

			DataConnectorSelectWindow dialog
				= new DataConnectorSelectWindow();
			dialog.SetConnector(connector);

			// Any result other than true, including null when the window is closed, counts as
			// cancelled.
			if (dialog.ShowDialog() != TRUE)
			{
				return false;
			}
 
			// Only reached when the result is true, so HasValue is always true here.
			return dialog.DialogResult.HasValue;
		}

		#endregion // static
	}
}
