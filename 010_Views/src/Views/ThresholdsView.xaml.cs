/*
 * Edits a grid of decimal thresholds plus a mode chosen from ThresholdsMode in a combo box.
 * Changed is raised only when the grid loses focus and its entries pass validation, so callers see
 * no event for invalid input. The copy and paste buttons are enabled from the grid's copy state
 * and the presence of clipboard text, rechecked on load and on each text change.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Facets;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class ThresholdsView : UserControl
    {
        public event EventHandler Changed;

        public ThresholdsView()
        {
            InitializeComponent();
            cmbMode.SetEnumOptionsExcept<ThresholdsMode>(null);
        }

        private void grd_LostFocus(object sender, RoutedEventArgs e)
        {
            // Both validation messages come from resources; if validation fails, Changed is not
            // raised and the values are left as entered.
            if (grd.ValidateEntries(ResourceStrings.ResolveString(548579053), ResourceStrings.ResolveString(548604265), null))
            {
                OnChanged(EventArgs.Empty);
            }
        }

        private void grd_TextChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void ThresholdsView_Loaded(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            grd.CopyToClipboard(ResourceStrings.ResolveString(548604065));
        }

        private async void btnPaste_Click(object sender, RoutedEventArgs e)
        {
            await grd.PasteFromClipboardAsync();
        }

        private void UpdateButtons()
        {
            WpfUtil.EnableControls(grd.CanCopy(), new UIElement[] { firstImageButton });
            // Clipboard content is read only here, so the paste button reflects a clipboard change
            // made elsewhere only after the next load or grid text change.
            WpfUtil.EnableControls(grd.HasClipboardText(), new UIElement[] { secondImageButton });
        }

        public DecimalCollection GetThresholds()
        {
            return grd.GetValues();
        }

        public void SetThresholds(DecimalCollection data)
        {
            grd.SetValues(data);
        }

        public ThresholdsMode GetMode()
        {
            // The combo index is cast straight to the enum, so the item order must match the enum
            // values; with nothing selected the index is -1, giving an undefined mode.
            return (ThresholdsMode)cmbMode.SelectedIndex;
        }

        public void SetMode(ThresholdsMode mode)
        {
            cmbMode.SelectedIndex = (int)mode;
        }

        protected void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }
    }
}
