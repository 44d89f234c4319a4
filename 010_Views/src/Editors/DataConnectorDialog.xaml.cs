/*
 * Hosts a modal editor for a database data connector. The caller hands in the connector, the
 * options panel is initialised from it once the window loads, and OK saves the panel's edits only
 * after they pass validation. ShowConnectorDialog runs the whole sequence and reports whether the
 * user confirmed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;


namespace Editors
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    internal sealed partial class DataConnectorDialog
    {
        private DbDataConnectorBase dataConnector;

        public DataConnectorDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        public DbDataConnectorBase GetDataConnector()
        {
            return dataConnector;
        }

        public void SetDataConnector(DbDataConnectorBase value)
        {
            dataConnector = value;
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            // Set after base initialization so the window keeps an explicit size instead of
            // growing with its content.
            SizeToContent = SizeToContent.Manual;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            // Runs on Loaded, so SetDataConnector must have been called before the window is
            // shown.
            OptionsPanel.Init(GetDataConnector());
            OptionsPanel.Update();
        }

        public static bool ShowConnectorDialog(DbDataConnectorBase dataConnector, Window owner)
        {
            var userCanceled = true;

            var dlg = new DataConnectorDialog();
            dlg.SetDataConnector(dataConnector);

            if (owner != null)
            {
                dlg.Owner = owner;
            }
            
            // ShowDialog returns true only when DialogResult was set to true, which btnOK_Click
            // does after a successful save; closing any other way yields false or null, and both
            // compare unequal to true.
            var retval = dlg.ShowDialog() == userCanceled;

            return retval;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A failed validation returns without saving or setting DialogResult, so the dialog
            // stays open.
            if (!OptionsPanel.OnValidateUI(null))
            {
                return;
            }

            OptionsPanel.OnSave();
           
            DialogResult = true;
        }
    }
}
