/*
 * Builds a vertical WPF panel for one license error, choosing its parts by the error's runtime
 * type. Key and validation errors show their non-empty details text. Any error with a key file
 * path shows that path as a link. An activate button is always present, and restriction and
 * validation errors add a purchase button. The click handlers open the key file, the license setup
 * dialog or the purchase wizard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.Licensing;
using Morph.Purchase;

/// <summary>
/// Shows a license error with its details and the actions to fix it.
/// </summary>
internal sealed class LicenseErrorPanel : UserControl
{
    /// <summary>
    /// Kept after construction so the link handler can read KeyFilePath when clicked.
    /// </summary>
    private LicenseError licenseError;

    /// <summary>
    /// licenseError must not be null, because its KeyFilePath is read with no null check.
    /// </summary>
    public LicenseErrorPanel(LicenseError licenseError)
    {
        this.licenseError = licenseError;
        StackPanel mainPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);

        // Error details.
        if (this.licenseError is LicenseKeyError || this.licenseError is LicenseValidationError)
        {
            string details = string.Empty;
            if (this.licenseError is LicenseKeyError keyError)
            {
                details = keyError.Details;
            }
            else if (this.licenseError is LicenseValidationError validationError)
            {
                details = validationError.Details;
            }
            // Empty details add no text block, so the panel shows no blank row.
            if (!string.IsNullOrEmpty(details))
            {
                mainPanel.Children.Add(ControlFactory.CreateTextBlock(details, new Thickness(0, 5, 0, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null));
            }
        }

        // Key file location.
        if (!string.IsNullOrEmpty(this.licenseError.KeyFilePath))
        {
            StackPanel keyFilePanel = ControlFactory.CreateStackPanel(Orientation.Horizontal, new Thickness(0, 5, 0, 5), null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
            keyFilePanel.Children.Add(ControlFactory.CreateTextBlock(ResourceStrings.ResolveString(548476437), null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null));
            keyFilePanel.Children.Add(ControlFactory.CreateLinkTextBlock(this.licenseError.KeyFilePath, new Thickness(10, 0, 0, 0), OnKeyFileLinkClick, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, false, false, null));
            mainPanel.Children.Add(keyFilePanel);
        }

        // Buttons.
        StackPanel buttonPanel = ControlFactory.CreateStackPanel(Orientation.Horizontal, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
        // The activate button is added for every error type.
        buttonPanel.Children.Add(ControlFactory.CreateTextButton(ResourceStrings.ResolveString(548476478), 75, 24, new Thickness(0, 5, 0, 5), null, HorizontalAlignment.Left, VerticalAlignment.Center, OnActivateClick));
        // A key error gets no purchase button, only activation.
        if (this.licenseError is LicenseRestrictionError || this.licenseError is LicenseValidationError)
        {
            buttonPanel.Children.Add(ControlFactory.CreateTextButton(ResourceStrings.ResolveString(548476462), 90, 24, new Thickness(5, 0, 0, 0), null, HorizontalAlignment.Left, VerticalAlignment.Center, OnPurchaseClick));
        }
        mainPanel.Children.Add(buttonPanel);

        Content = mainPanel;
    }

    private void OnKeyFileLinkClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Any failure in opening the file is passed to the global handler and is not rethrown
            // into the WPF event.
            FileSystemUtil.ExploreFile(this.licenseError.KeyFilePath);
        }
        catch (Exception ex)
        {
            Morph.Global.HandleException(ex, null, null);
        }
    }

    private void OnActivateClick(object sender, RoutedEventArgs e)
    {
        // The owner is the window hosting this panel, looked up at click time.
        LicenseSetupDialog.ShowLicenseSetupDialog(Window.GetWindow(this));
    }

    private void OnPurchaseClick(object sender, RoutedEventArgs e)
    {
        PurchaseWizard.ShowPurchaseWizard();
    }
}
