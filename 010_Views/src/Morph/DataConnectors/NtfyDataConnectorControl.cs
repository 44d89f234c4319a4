/*
 * Moves a connector's host name, login name and password between an NtfyDataConnector and the
 * editor's input controls. ShowProperties fills the controls from the connector, Validate checks
 * the password and login fields, and Apply writes the control values back to the connector.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Morph.CSContracts.DataConnectors;

namespace Morph.DataConnectors;

/// <summary>
/// Interaction logic for NtfyDataConnectorControl.xaml
/// </summary>
internal partial class NtfyDataConnectorControl : DataConnectorEditor
{
    public NtfyDataConnectorControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The as-cast yields null when DataConnector is missing or of another type, so ShowProperties
    /// and Apply then do nothing.
    /// </summary>
    private NtfyDataConnector CastedDataConnector => DataConnector as NtfyDataConnector;

    public override void ShowProperties()
    {
        if (CastedDataConnector != null)
        {
            UserPassword = CastedDataConnector.UserPassword;
            HostName = CastedDataConnector.HostName;
            Username = CastedDataConnector.Username;
        }
    }

    public override bool Validate()
    {
        // Checks run in order and stop at the first failure, so a bad password is reported before
        // the login name is checked.
        if (!ValidationHelper.ValidatePasswordBox(pwdPassword, "Passwords (has to be at least 6 symbols).", null))
            return false;

        if (!ValidationHelper.ValidateTextBox(tbUsername, "Login name has to be valid.", false, null, false))
            return false;

        return true;
    }

    public override void Apply()
    {
        ApplyTo(CastedDataConnector);
    }

    private void ApplyTo(NtfyDataConnector dataConnector)
    {
        if (dataConnector != null)
        {
            dataConnector.HostName = HostName;
            dataConnector.Username = Username;
            dataConnector.UserPassword = UserPassword;
        }
    }

    private string UserPassword
    {
        get => pwdPassword.Password;
        set => pwdPassword.Password = value;
    }
    private string HostName
    {
        // Host and login name are trimmed on read, so surrounding spaces never reach the
        // connector; the password is kept exactly as typed.
        get => tbHost.Text.Trim();
        set => tbHost.Text = value;
    }
    private string Username
    {
        get => tbUsername.Text.Trim();
        set => tbUsername.Text = value;
    }
}
