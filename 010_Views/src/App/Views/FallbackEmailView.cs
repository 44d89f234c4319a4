/*
 * Shows a fallback contact reference in a message dialog and, when sending, puts the result
 * FallbackEmailProvider gives for the ConfigAndCatalogNoMatch reason into resultPanel.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen;
using Morph.DataDrivers.BridaRen.Model;

namespace App.Views
{
    internal sealed partial class FallbackEmailView : EmailDialogBase
    {
        public  FallbackEmailView(
            string fallbackContactReference
        )
        {
            InitializeComponent();
            messageBox.Text = fallbackContactReference;
            messageBox.vju();
        }

        public override  async void SendFallbackAsync()
        {
            // The method is async void, so no caller can observe its errors; failures are caught
            // here, reported through resultPanel.afuc and passed to AppServices.fqy.
            try
            {
                resultPanel.afub(await FallbackEmailProvider.gvu(FallbackEmailReason.ConfigAndCatalogNoMatch, base.kgc().hnj()));
            }
            catch (System.Exception s)
            {
                resultPanel.afuc(base.kgc().hlr());
                AppServices.fqy(s, null);
            }
        }
    }
}
