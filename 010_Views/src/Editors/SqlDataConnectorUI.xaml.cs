/*
 * Modal dialog that edits the schema settings of a database connector. ShowConnectorDialog creates
 * it, hands it the connector and an optional owner, and shows it. When the window loads, the
 * connector is passed to SchemasControl for display. Apply validates, applies the settings and
 * closes the dialog with a true result.
 */
using System;
using System.Windows;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed partial class DbConnectorSchemaDialog : DialogWindowBase
    {
        private DbDataConnectorBase _workRules;

        public DbConnectorSchemaDialog()
        {
            this.InitializeComponent();
            this.Loaded += this.OnLoaded;
        }

        public DbDataConnectorBase GetConnector() => this._workRules;

        public void SetConnector(DbDataConnectorBase value) => this._workRules = value;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Runs after base initialization so the window keeps its set size instead of resizing
            // to fit its content.
            this.SizeToContent = SizeToContent.Manual;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            this.SchemasControl.DataConnector = this.GetConnector();
            this.SchemasControl.ShowProperties();
        }

        private void ApplyClick(object sender, RoutedEventArgs o)
        {
            // When validation fails the dialog stays open and nothing is applied.
            if (!this.SchemasControl.Validate(null))
            {
                return;
            }

            this.SchemasControl.Apply();

            this.DialogResult = true;
        }

        public static bool ShowConnectorDialog(DbDataConnectorBase workRules, Window mainWindow)
        {
            bool rtnValue = true;

            var w = new DbConnectorSchemaDialog();
            w.SetConnector(workRules);
            if (mainWindow != null)
            {
                w.Owner = mainWindow;
            }

            // ShowDialog returns a nullable bool, so a false or a null result (closed without
            // Apply) both make this return false.
            return w.ShowDialog() == rtnValue;
        }
    }
}
