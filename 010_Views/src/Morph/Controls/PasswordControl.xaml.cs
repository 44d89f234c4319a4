using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Wpf.Common.Utils;

namespace Morph.Controls;

/// <summary>
/// Interaction logic for PasswordControl.xaml
/// </summary>
internal partial class PasswordControl : UserControl
{
    #region |   Public Properties   |

    /// <summary>
    /// The method that performs validation on the password.
    /// </summary>
    public Func<string, Window, bool>? ValidationCallback { get; set; }

    /// <summary>
    /// Indicates whether to show the old password box.
    /// </summary>
    public bool ShowOldPassword
    {
        get => tbOldPassword.Visibility == Visibility.Visible;
        set
        {
            WpfUtil.SetVisibility(value, tbOldPassword, pwdOldPassword);
            // The label depends on both this flag and IsOptional, so it is rebuilt whenever either
            // changes.
            UpdatePasswordLabel();            
        }
    }

    /// <summary>
    /// Indicaates whether to show the confirmation box and match/mismatch label.
    /// </summary>
    public bool ShowConfirmationPassword
    {
        // IsVisible is false until the control is shown, so before loading this getter reports
        // false even when the box is enabled.
        get => tbPassword2.IsVisible;
        set
        {
            WpfUtil.SetVisibility(value, tbPassword2, pwdPassword2);
            // When the confirmation row is hidden the match column collapses to Auto so the
            // password box can take the freed width.
            colMatch.Width = value ? new(80) : GridLength.Auto;
        }
    }

    /// <summary>
    /// Indicates whether "(optional)" should be added to the password label.
    /// If set to true the current text will be updated.
    /// </summary>
    public bool IsOptional
    {
        get => _isOptional;
        set
        {
            _isOptional = value;
            UpdatePasswordLabel();
        }
    }
    
    /// <summary>
    /// The text that has been entered into the new password box.
    /// </summary>
    public string Password => pwdPassword1.Password;

    /// <summary>
    /// The text that has been entered into the confirmation password box.
    /// </summary>
    public string Password2 => pwdPassword2.Password;

    /// <summary>
    /// The text that has been entered into the old password box.
    /// </summary>
    public string OldPassword => pwdOldPassword.Password;

    #endregion

    #region |   Private Members   |

    /// <summary>
    /// Indicates whether the control is for optional passwords.
    /// Used to update the label box.
    /// </summary>
    private bool _isOptional;

    /// <summary>
    /// Customises the text of the password box.
    /// </summary>
    private void UpdatePasswordLabel()
    {
        // With the old password box visible the first box holds a replacement, so it is labelled
        // "New Password".
        var currentText = ShowOldPassword 
                                ? "New Password"
                                : "Password";

        if (IsOptional) currentText += " (optional)";

        tbPassword1.Text = currentText;
    }

    #endregion

    #region |   Public Members    |

    /// <summary>
    /// Validates that two entered passwords are identical and then runs
    /// a specified method on the password.
    /// </summary>
    /// <returns></returns>
    public bool Validate()
    {
        // The mismatch check only applies when the confirmation box is shown; otherwise the second
        // box is ignored and only the callback decides.
        if (ShowConfirmationPassword && pwdPassword1.Password != pwdPassword2.Password)
        {
            // Focus returns to the first box so the user can re-enter the password from the start.
            pwdPassword1.Focus();
            MessageDialogs.ShowError("Password mismatch. Please enter the same password in the password first/second box.", this);
            return false;
        }

        // With no callback set, matching passwords alone are enough and the method returns true;
        // an empty password is also accepted in that case.
        return ValidationCallback is null || ValidationCallback(Password, Window.GetWindow(this));
    }

    /// <summary>
    /// Sets the intial focus of the control.
    /// </summary>
    public void SetIntitalFocus()
    {
        // ShowOldPassword reads the label's Visibility property rather than IsVisible, so this
        // works before the control is loaded.
        if (ShowOldPassword)
        {
            pwdOldPassword.Focus();
        }
        else
        {
            pwdPassword1.Focus();
        }
    }

    #endregion

    #region |   Constructor   |

    /// <summary>
    /// Creates a new instance of the <see cref="PasswordControl" /> class.
    /// </summary>
    public PasswordControl()
    {
        InitializeComponent();
    }

    #endregion

    #region |   Event Handlers   |          

    /// <summary>
    /// Handles the <see cref="PasswordBox.PasswordChanged" /> event on the pwdPassword1 control.
    /// </summary>
    /// <param name="sender">The sender object (<see cref="PasswordBox" />).</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void pwdPassword1_PasswordChanged(object sender, RoutedEventArgs e) => ComparePasswords();

    /// <summary>
    /// Handles the <see cref="PasswordBox.PasswordChanged" /> event on the pwdPassword2 control.
    /// </summary>
    /// <param name="sender">The sender object (<see cref="PasswordBox" />).</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void pwdPassword2_PasswordChanged(object sender, RoutedEventArgs e) => ComparePasswords();

    #endregion

    #region |   Private Helpers   |

    /// <summary>
    /// Updates the password mathch/mismatch text. Only displayed if both 
    /// password boxes contain data.
    /// </summary>
    private void ComparePasswords()
    {
        // Neither label is shown while either box is empty, so a half-typed entry does not flash a
        // mismatch.
        if (ShowConfirmationPassword && Password.Length > 0 && Password2.Length > 0)
        {
            var passwordsMatch = Password == Password2;

            WpfUtil.SetVisibility(passwordsMatch, lblMatch);
            WpfUtil.SetVisibility(!passwordsMatch, lblMismatch);
        }
        else
        {
            // Both labels are hidden together when the confirmation box is off or a box is empty,
            // clearing any earlier result.
            WpfUtil.SetVisibility(false, lblMatch, lblMismatch);
        }
    }

    #endregion       
}
