/*
 * Shows a wizard page whose only content is one localized, top-aligned text block with a 10-unit
 * margin on every side.
 */
using System.Windows;
using System.Windows.Controls;

namespace Morph.Purchase
{
    internal class LicenseKeyInstalledStepControl : WizardPage
    {
        public LicenseKeyInstalledStepControl()
        {
            TextBlock viewModel = ControlFactory.CreateTextBlock(this.LocalizeText("lAuf_XC1YEW2ZHwM_6AWSw"), new Thickness(10.0), HorizontalAlignment.Stretch, VerticalAlignment.Top, true, false, false, null, null);

            // Setting Content replaces any content the page already held.
            base.Content = viewModel;
        }
    }
}
