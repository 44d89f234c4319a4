using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace App
{
    /// <summary>
    /// Interaction logic for CallErrorView.xaml
    /// </summary>
    internal sealed partial class CallErrorView : UserControl
    {
        /// <summary>
        /// Morph call error that occurred.
        /// </summary>
        private CallError morphCallError;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CallErrorView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Creates a new error details panel for displaying details on call errors.
        /// </summary>
        /// <param name="e">The actual error to be displayed.</param>
        public CallErrorView(CallError e)
            : this()
        {
            // Only this constructor sets the field; the click handler reads ProjectFilePath from
            // it.
            this.morphCallError = e;

            // Only the header, parameter panel and footer follow HasParameters; the open-project
            // button is not passed, so it stays available either way.
            WpfUtil.SetVisibility(e.HasParameters, this.headerText, 
                this.parameterPanel, this.footerPanel);

            // Without parameters ItemsSource stays unset, so the list shows nothing and Parameters
            // is never read.
            if (e.HasParameters)
                this.parametersList.ItemsSource = e.Parameters;
        }

        /// <summary>
        /// Opens the project file associated with this call error.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void OnGoToProjectFileButtonClick(object sender, RoutedEventArgs e)
        {
            Navigator.OpenFile(this.morphCallError.ProjectFilePath);
        }
    }
}
