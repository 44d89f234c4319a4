/*
 * Shows a modal confirmation dialog: ShowOpenWithDialog creates it owned by the given window and
 * returns true only when Continue set DialogResult. On load it focuses Cancel and removes the
 * maximize and minimize buttons. It is resizable by grip, with its width sized to its content.
 */
using Morph.Interop;
using Morph.Wpf.Common.Utils;
using System.Windows;
using Views;

namespace Morph.FileAssociations
{
    internal partial class OpenWithDialog : DialogWindowBase
    {
        public OpenWithDialog()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Width;
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            btnCancel.Focus();
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, and ShowDialog
            // then returns true.
            this.DialogResult = true;
        }

        private void SetAvailabilityOfControls()
        {
        }

        #region Public methods

        public static bool ShowOpenWithDialog(Window owner)
        {
            OpenWithDialog dlg = new()
            {
                Owner = owner
            };

            // ShowDialog returns a nullable bool, so closing without a result (null) counts as
            // false, like an explicit false.
            return dlg.ShowDialog() == true;
        }

        #endregion
    }
}
