/*
 * User control showing a status message; Message reads and writes StatusText's Text directly,
 * storing no copy.
 */
namespace App
{
    internal sealed partial class StatusBanner : System.Windows.Controls.UserControl {

        public StatusBanner() {
            // Must run first, so StatusText exists before Message is used.
            this.InitializeComponent();
        }

        public string Message {
            get {
                return this.StatusText.Text;
            }
            set {
                this.StatusText.Text = value;
            }
        }
    }
}
