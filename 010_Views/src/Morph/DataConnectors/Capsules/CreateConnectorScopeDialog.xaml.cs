using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.Logging;
using Morph.Wpf.Common.Utils;

namespace Morph.DataConnectors.Capsules
{
    /// <summary>
    /// Dialog used to select credential scope while creating connector capsule.
    /// </summary>
    internal partial class CreateConnectorScopeDialog
    {
        /// <summary>
        /// Cleated constructor.
        /// </summary>
        public CreateConnectorScopeDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Selected credential scope.
        /// </summary>
        public ConnectorCredentialScope SelectedScope { get; private set; }

        /// <summary>
        /// Sizes itself to content on initialization.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Only the height follows the content; the width stays fixed.
            this.SizeToContent = SizeToContent.Height;
        }

        private void window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ApplyStyles<Button>(ResourceStrings.ResolveString(548643164), Array.Empty<string>());
        }

        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Anything other than an explicit Per user choice, including an indeterminate state,
            // maps to Shared.
            this.SelectedScope = this.rbPerUser.IsChecked == true
                ? ConnectorCredentialScope.PerUser
                : ConnectorCredentialScope.Shared;
            // Setting DialogResult closes the modal dialog; Cancel leaves it unset, which
            // ShowDialog below reports as null.
            this.DialogResult = true;
        }

        /// <summary>
        /// Shows dialog.
        /// </summary>
        /// <param name="owner"></param>
        public static ConnectorCredentialScope? ShowDialog(System.Windows.Window owner)
        {
            var dlg = new CreateConnectorScopeDialog { Owner = owner };
            // Null means the user cancelled, so the caller should not create the capsule.
            return dlg.ShowDialog() == true ? dlg.SelectedScope : null;
        }
    }
}
