using System.Windows.Media;
using System.Windows.Forms;

namespace Morph.CSContracts.Util
{
    public static class WinFormsUtil
    {
        public static Color ShowColorDialog(Color color, ref int[] customColors)
        {
            using (var dialog = new ColorDialog())
            {
                dialog.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                dialog.AnyColor = true;
                dialog.FullOpen = true;
                // Passing the caller's array seeds the dialog with previously saved custom colours.
                dialog.CustomColors = customColors;
                var result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The caller's colours are replaced only on OK; a cancel keeps them unchanged.
                    customColors = dialog.CustomColors;
                    return Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
                }
                return color;
            }
        }

        /// <summary>
        /// Data stays on the clipboard after exit; a busy clipboard is retried retryTimes times,
        /// retryDelay milliseconds apart.
        /// </summary>
        public static void CopyToClipboard(object obj, int retryTimes = 10, int retryDelay = 10) =>
            Clipboard.SetDataObject(obj, true, retryTimes, retryDelay);
        
        public static void CopyToClipboard(string format, object obj, int retryTimes = 10, int retryDelay = 10) =>
            Clipboard.SetDataObject(new DataObject(format, obj), true, retryTimes, retryDelay);
    }
}
