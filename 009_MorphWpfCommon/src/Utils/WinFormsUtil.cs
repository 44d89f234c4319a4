using System.Drawing;
using System.Windows.Forms;

namespace Morph.Wpf.Common.Utils
{
    public static class WinFormsUtil
    {
        /// <summary>
        /// Returns the original colour when the dialog is cancelled. customColors is replaced only
        /// on OK, so the custom colours picked in a cancelled dialog are not kept.
        /// </summary>
        public static System.Windows.Media.Color ShowColorDialog(System.Windows.Media.Color color, ref int[] customColors)
        {
            using ColorDialog colorDialog = new ColorDialog
            {
                Color = Color.FromArgb(color.A, color.R, color.G, color.B),
                AnyColor = true,
                FullOpen = true,
                CustomColors = customColors,
            };

            if (colorDialog.ShowDialog() == DialogResult.OK)
            {
                customColors = colorDialog.CustomColors;
                return System.Windows.Media.Color.FromArgb(colorDialog.Color.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
            }
            return color;
        }

        /// <summary>
        /// Copies the data to the clipboard, if it contains data in a format that the 
        /// clipboard recognizes, and supplies additional information from the associated 
        /// System.Windows.Forms.DataObject.
        /// </summary>
        /// <param name="retryTimes">The number of times the clipboard will try to set 
        /// data. A 10 millisecond delay occurs before all attempts after the first.</param>
        /// <param name="retryDelay">The time, in milliseconds, to wait between attempts.
        /// This parameter is ignored if retryTimes is zero.</param>
        /// <exception cref="System.Runtime.InteropServices.ExternalException">This method 
        /// cannot open the clipboard. This is a Windows Forms error condition.</exception>
        /// <exception cref="System.Runtime.InteropServices.ExternalException">The overload 
        /// was called with retryTimes greater than zero but can not open the clipboard.</exception>
        public static void CopyToClipboard(object obj, int retryTimes = 10, int retryDelay = 10)
        {
            // Passing true keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(obj, true, retryTimes, retryDelay);
        }

        /// <summary>
        /// Copies the data to the clipboard, if it contains data in a format that the 
        /// clipboard recognizes, and supplies a specific format.
        /// </summary>
        /// <param name="retryTimes">The number of times the clipboard will try to set 
        /// data. A 10 millisecond delay occurs before all attempts after the first.</param>
        /// <param name="retryDelay">The time, in milliseconds, to wait between attempts.
        /// This parameter is ignored if retryTimes is zero.</param>
        /// <exception cref="System.Runtime.InteropServices.ExternalException">This method 
        /// cannot open the clipboard. This is a Windows Forms error condition.</exception>
        /// <exception cref="System.Runtime.InteropServices.ExternalException">The overload 
        /// was called with retryTimes greater than zero but can not open the clipboard.</exception>
        public static void CopyToClipboard(string format, object obj, int retryTimes = 10, int retryDelay = 10)
        {
            // Wraps obj in a DataObject so it is stored under the given format name instead of its
            // inferred one.
            Clipboard.SetDataObject(new DataObject(format, obj), true, retryTimes, retryDelay);
        }
    }
}
