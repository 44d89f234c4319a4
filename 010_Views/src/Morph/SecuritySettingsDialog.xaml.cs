/*
 * Modal dialog that edits an SslSettings object: three protocol flags shown as checkboxes, how
 * invalid certificates are handled, and a whitelist of host and fingerprint pairs. Configuration
 * must be set before the window loads, as ShowSecuritySettingsDialog does, because ShowSettings
 * copies it into the controls on Loaded. The whitelist is edited as a clone, so nothing in the
 * configuration changes until Apply writes every value back. Apply runs only from OK, and only
 * after Validate passes. Exceptions while loading or applying are passed to
 * Global.HandleException.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls.Primitives;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Network;
using Morph.Wpf.Common.Utils;



namespace Morph
{
   /// <summary>
   /// Form to edit/view the SSL/TLS security settings.
   /// </summary>
   internal partial class SecuritySettingsDialog
   {
      /// <summary>
      ///    Constructor
      /// </summary>
      public SecuritySettingsDialog()
      {
         InitializeComponent();

         // Each callback returns an empty string for a valid value and the validator's message
         // otherwise.
         ctlWhitelist.KeyValidationCallback = ValidateHost;
         ctlWhitelist.ValueValidationCallback = ValidateFingerprint;
      }

      public SslSettings Configuration { get; private set; }

      protected override void OnInitialized(EventArgs e)
      {
         base.OnInitialized(e);

         // Turns off content-based sizing so the grip set below can resize the window freely.
         SizeToContent = SizeToContent.Manual;
         ResizeMode = ResizeMode.CanResizeWithGrip;
      }

      private void window_Loaded(object sender, RoutedEventArgs e)
      {
         ShowSettings();
      }

      private void ShowSettings()
      {
         try
         {
            // The first, second and third flags map to SSL 3.0, TLS 1.0 and TLS 1.1; Apply uses
            // the same mapping, and the two must stay in step.
            AllowSsl30 = Configuration.GetTlsFlags().GetFirstFlag();
            AllowTls10 = Configuration.GetTlsFlags().GetSecondFlag();
            AllowTls11 = Configuration.GetTlsFlags().GetThirdFlag();
            InvalidSslCertificateHandling = Configuration.GetCertificateHandling();

            // A clone is edited so that cancelling the dialog leaves the configuration's whitelist
            // unchanged.
            CertificatesWhitelist = Configuration.GetCustomEntries().Clone();

            SetAvailabilityOfControls();
         }
         catch (Exception ex)
         {
            Global.HandleException(ex, LocalizeText(Properties.Resources.ServerErrorDialogMessage), null);
         }
      }

      private bool Validate()
      {
         // The whitelist is checked only when whitelisting is selected; otherwise it is hidden and
         // its contents don't block OK.
         return InvalidSslCertificateHandling != InvalidSslCertificateHandling.PermitWhitelisted
                || ctlWhitelist.Validate(null);
      }

      private string ValidateHost(string host)
      {
         if (!SslCertificatesWhitelistValidatorsInternal.IsHostValid(host, out var message))
            return message;
         return string.Empty;
      }

      private string ValidateFingerprint(string fingerprint)
      {
         if (!SslCertificatesWhitelistValidatorsInternal.IsFingerprintValid(fingerprint, out var message))
            return message;
         return string.Empty;
      }

      public void Apply()
      {
         try
         {
            // When validation fails, DialogResult stays unset, so the dialog stays open for
            // correction.
            if (!Validate())
               return;

            Configuration.GetTlsFlags().SetFirstFlag(AllowSsl30);
            Configuration.GetTlsFlags().SetSecondFlag(AllowTls10);
            Configuration.GetTlsFlags().SetThirdFlag(AllowTls11);
            Configuration.SetCertificateHandling(InvalidSslCertificateHandling);
            Configuration.SetCustomEntries(CertificatesWhitelist);

            // Setting DialogResult closes the modal dialog, and ShowDialog then returns true.
            DialogResult = true;
         }
         catch (Exception ex)
         {
            Global.HandleException(ex, LocalizeText(Properties.Resources.ServerErrorDialogMessage), null);
         }
      }

      private void SetAvailabilityOfControls()
      {
         // The whitelist editor is visible only when whitelisted certificates are permitted; the
         // combo box selection handler calls this again.
         WpfUtil.SetVisibility(InvalidSslCertificateHandling == InvalidSslCertificateHandling.PermitWhitelisted,
            ctlWhitelist);
      }

      private void cboInvalidSslCertificateHandling_SelectionChanged(object sender,
         System.Windows.Controls.SelectionChangedEventArgs e)
      {
         SetAvailabilityOfControls();
      }

      private void btnOK_Click(object sender, RoutedEventArgs e)
      {
         Apply();
      }

      private bool AllowSsl30
      {
         get => chkAllowSsl30.IsChecked.Value;
         set => chkAllowSsl30.IsChecked = value;
      }

      private bool AllowTls10
      {
         get => chkAllowTls10.IsChecked.Value;
         set => chkAllowTls10.IsChecked = value;
      }

      private bool AllowTls11
      {
         get => chkAllowTls11.IsChecked.Value;
         set => chkAllowTls11.IsChecked = value;
      }

      private KeyValuePairList CertificatesWhitelist
      {
         // The as cast yields null if the editor holds a different collection type.
         get => ctlWhitelist.KeyValuePairCollection as KeyValuePairList;
         set => ctlWhitelist.KeyValuePairCollection = value;
      }

      private InvalidSslCertificateHandling InvalidSslCertificateHandling
      {
         get => cboInvalidSslCertificateHandling.SelectedEnumValue<InvalidSslCertificateHandling>();
         set => cboInvalidSslCertificateHandling.Initialize(value, null);
      }

      /// <summary>
      ///    Shows me.
      /// </summary>
      public static bool ShowSecuritySettingsDialog(SslSettings configuration, Window owner = null)
      {
         var dlg = new SecuritySettingsDialog {Configuration = configuration, Owner = owner};
         var result = dlg.ShowDialog();
         // Closing the dialog any way other than a successful Apply leaves the result null or
         // false, and both return false.
         return result.GetValueOrDefault();
      }
   }
}
