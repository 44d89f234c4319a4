/*
 * Edits one Ntfy notification button in a modal dialog. The static ShowDialog sets Button through
 * an object initializer, and window_Loaded copies that button's fields into the controls through
 * the wrapper properties. Accept checks the required fields for the chosen type and then writes
 * every field back into the same Button instance before closing with DialogResult true. Choosing
 * an action type or toggling UseIntent runs SetAvailabilityOfControls again, which shows only the
 * groups that type uses.
 */
using System;
using System.Windows;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions.Ntfy;

internal partial class NtfyAddEditButtonDialog : DialogWindowBase
{
    /// <summary>
    /// Filled once in the constructor and passed to every ValidateValue call in Accept as the
    /// message shown for an empty required field.
    /// </summary>
    private string RequiredMessage { get; set; } = string.Empty;

    public NtfyAddEditButtonDialog()
    {
        RequiredMessage = LocalizeText(Labels.Constants.RequiredEllipsis);

        this.InitializeComponent();

        // Runs after InitializeComponent, because the named text controls exist only once it has
        // run.
        txtIntent.HideListOption();
        txtLabel.HideListOption();
        txtUrl.HideListOption();
    }

    /// <summary>
    /// Null until ShowDialog's object initializer sets it, which happens after the constructor has
    /// finished, so the fields can only be loaded later, in window_Loaded.
    /// </summary>
    private NtfyButton? Button { get; set; }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        Title = Labels.AddEditButtonDialog_AddEditButton_Title;
        ResizeMode = ResizeMode.CanResizeWithGrip;
        SizeToContent = SizeToContent.Manual;
    }

    protected override void OnActivated(EventArgs e)
    {
        // OnActivated fires on every activation, so focus returns to the action type combo each
        // time the window is reactivated.
        cbAction.Focus();
        base.OnActivated(e);
    }


    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        ApplyStyles<System.Windows.Controls.Button>(ResourceStrings.ResolveString(548643164), Array.Empty<string>());

        // Without a button the controls keep the values they were created with.
        if (Button != null)
        {
            Intent = Button.Intent;
            Url = Button.Url;
            Label = Button.Label;
            ButtonType = Button.ButtonType;
            UseIntent = Button.UseIntent;
            Extras = Button.Extras;
            ClearNotificationAfterUse = Button.ClearNotificationAfterUse;
            WebRequestBody = Button.WebRequestBody;
            Headers = Button.Headers;
            WebMethod = Button.WebMethod;
        }

        // Runs after the values are set so visibility matches the loaded ButtonType and UseIntent;
        // for example, a loaded WebRequest button shows the URL and request groups together.
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Returning without setting DialogResult keeps the dialog open so the field can be corrected.
    /// Label is always required. URL is required only for OpenUrl and WebRequest, and intent only for
    /// AndroidIntent with UseIntent checked. Any other type is rejected with an error.
    /// </summary>
    private void Accept()
    {
        if (!txtLabel.ValidateValue(
                RequiredMessage,
                null))
        {
            return;
        }

        switch (ButtonType)
        {
            case NtfyButtonType.OpenUrl:
            case NtfyButtonType.WebRequest:
                if (!txtUrl.ValidateValue(
                        RequiredMessage,
                        null))
                {
                    return;
                }

                break;

            case NtfyButtonType.AndroidIntent:
                if (UseIntent &&
                    !txtIntent.ValidateValue(
                        RequiredMessage,
                        null))
                {
                    return;
                }

                break;

            default:
                MessageDialogs.ShowError(Labels.AddEditButtonDialog_ButtonType_cannot_be_None, this);
                return;
        }

        // Reached only when every check above passed, so a rejected or cancelled dialog leaves the
        // button untouched. All fields are written, including those hidden for the chosen type,
        // such as a URL kept on an AndroidIntent button.
        Button!.Intent = Intent;
        Button!.Url = Url;
        Button!.Label = Label;
        Button!.ButtonType = ButtonType;
        Button!.UseIntent = UseIntent;
        Button!.Extras = Extras;
        Button!.ClearNotificationAfterUse = ClearNotificationAfterUse;
        Button!.WebRequestBody = WebRequestBody;
        Button!.Headers = Headers;
        Button!.WebMethod = WebMethod;

        // Setting DialogResult on a modal WPF window closes it and makes ShowDialog return true.
        DialogResult = true;
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
        Accept();
    }

    private TypifiedText Intent
    {
        get => txtIntent.TypifiedText;
        set => txtIntent.SetValueWithColumns(value, new MetaDataset());
    }

    private TypifiedText Url
    {
        get => txtUrl.TypifiedText;
        set => txtUrl.SetValueWithColumns(value, new MetaDataset());
    }

    private TypifiedText Label
    {
        get => txtLabel.TypifiedText;
        set => txtLabel.SetValueWithColumns(value, new MetaDataset());
    }

    private bool UseIntent
    {
        // An indeterminate check box, whose IsChecked is null, reads as false.
        get => chkUseIntent.IsChecked ?? false;
        set => chkUseIntent.IsChecked = value;
    }

    private bool ClearNotificationAfterUse
    {
        get => chkClearNotification.IsChecked ?? false;
        set => chkClearNotification.IsChecked = value;
    }


    private string Extras
    {
        get => ctlExtras.Text;
        set => ctlExtras.Text = value;
    }


    private HttpHeaderCollection Headers
    {
        get => ctlHeaders.Items;
        set => ctlHeaders.Items = value;
    }

    private string WebRequestBody
    {
        get => ctlWebRequestBody.Text;
        set => ctlWebRequestBody.Text = value;
    }

    private WebRequestMethod WebMethod
    {
        get => cboMethod.SelectedEnumValue<WebRequestMethod>();
        set => cboMethod.Initialize(value);
    }

    /// <summary>
    /// WebRequest shows both the URL group and the request group. txtIntent follows UseIntent alone;
    /// it sits inside grdAndroidIntent, so it stays hidden for other types.
    /// </summary>
    private void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(ButtonType is NtfyButtonType.OpenUrl or NtfyButtonType.WebRequest, grdOpenUrl);
        WpfUtil.SetVisibility(ButtonType is NtfyButtonType.AndroidIntent, grdAndroidIntent, tbIntentHyperlink);
        WpfUtil.SetVisibility(ButtonType is NtfyButtonType.WebRequest, grdWebRequest);

        WpfUtil.SetVisibility(UseIntent, txtIntent);
    }

    public static bool ShowDialog(ref NtfyButton button, Window? owner = null)
    {
        var dlg = new NtfyAddEditButtonDialog { Button = button, Owner = owner };

        // A null result from the window's ShowDialog counts as false, the same as a cancel.
        var ok = dlg.ShowDialog() ?? false;

        if (ok)
        {
            // Accept wrote into the same instance that was passed in, so the caller's object
            // already holds the edits; this assignment hands back that same reference.
            button = dlg.Button!;
        }

        return ok;
    }


    private NtfyButtonType ButtonType
    {
        get => cbAction.SelectedEnumValue<NtfyButtonType>();
        set => cbAction.Initialize(value);
    }

    private void Hyperlink_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        // Opens the link's absolute URI through ProcessLauncher; the handler casts its sender, so
        // it only fits a Hyperlink's RequestNavigate event.
        ProcessLauncher.OpenTarget(((System.Windows.Documents.Hyperlink)sender).NavigateUri.AbsoluteUri, null);
    }

    private void CbAction_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Keeps the visible groups in step with the action type as the user changes it.
        SetAvailabilityOfControls();
    }

    private void ChkUseIntent_OnCheckedUnchecked(object sender, RoutedEventArgs e)
    {
        SetAvailabilityOfControls();
    }
}
