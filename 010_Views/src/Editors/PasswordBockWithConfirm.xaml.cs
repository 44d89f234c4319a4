/*
 * A password entry form with an optional current-password field, an optional confirmation field
 * and a live match indicator. Typing in the new or confirm box refreshes the match and mismatch
 * indicators. Changing RequiresCurrentPassword or IsStrictMode rebuilds the prompt text. Validate
 * first checks that the new and confirm passwords match when confirmation is shown, then hands the
 * new password and the hosting window to a validator set by the caller.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Util;

namespace Editors
{
   /// <summary>
   /// Interaction logic for PasswordBockWithConfirm.xaml
   /// </summary>
   internal sealed partial class PasswordPromptControl : UserControl
   {
      #region Filed

      /// <summary>
      /// Returns true to accept the password; when null, Validate accepts any password that passes
      /// the confirmation check.
      /// </summary>
      Func<string, Window, bool> _Validator;

      #endregion

      #region Constructor

      /// <summary>
      /// Initializes a new instance of the <see cref="PasswordPromptControl"/> class.
      /// </summary>
      public PasswordPromptControl()
      {
         InitializeComponent();
      }

      #endregion

      #region Event

      private void newPassword_PasswordChanged(object sender, RoutedEventArgs e)
      {
         TryValidatePassword();
      }

      private void confirmPassword_PasswordChanged(object sender, RoutedEventArgs e)
      {
         TryValidatePassword();
      }

      #endregion

      #region Public

      /// <summary>
      /// 获取确认器。
      /// </summary>
      public Func<string, Window, bool> GetValidator()
      {
         return _Validator;
      }

      /// <summary>
      /// 设置确认器。
      /// </summary>
      public void SetValidator(Func<string, Window, bool> value)
      {
         _Validator = value;
      }

      /// <summary>
      /// 将焦点设置到密码上。
      /// </summary>
      public void FocusInput()
      {
         if (RequiresCurrentPassword)
            currentPassword.Focus();
         else
            newPassword.Focus();
      }

      /// <summary>
      /// 是否需要输入旧密码。
      /// </summary>
      public bool RequiresCurrentPassword
      {
         // The state is read back from the label's visibility rather than stored in a field.
         get { return passwordLabel.Visibility == Visibility.Visible; }
         set
         {
            WpfUtil.SetVisibility(value, passwordLabel, currentPassword);
            // The prompt depends on both this flag and IsStrictMode, so both setters refresh it.
            UpdateNewPasswordText();
         }
      }

      /// <summary>
      /// 设置确认密码是否可见。
      /// </summary>
      public bool ShowConfirmation
      {
         // IsVisible is also false while any ancestor is hidden, so this can read false after
         // being set true; Validate and TryValidatePassword rely on it.
         get { return confirmLabel.IsVisible; }
         set
         {
            WpfUtil.SetVisibility(value, confirmLabel, confirmPassword);
            // The column is 80 wide while confirmation is shown and sizes to its content
            // otherwise.
            confirmColumn.Width = value ? new GridLength(80) : GridLength.Auto;
         }
      }

      bool _IsStrictMode;
      /// <summary>
      /// 密码是否有帮助信息。
      /// </summary>
      public bool IsStrictMode
      {
         get { return _IsStrictMode; }
         set
         {
            _IsStrictMode = value;
            UpdateNewPasswordText();
         }
      }

      /// <summary>
      /// 获取密码。
      /// </summary>
      /// <returns></returns>
      public string GetNewPassword() { return newPassword.Password; }

      /// <summary>
      /// 获取确认密码。
      /// </summary>
      /// <returns></returns>
      public string GetConfirmPassword() { return confirmPassword.Password; }

      /// <summary>
      /// 获取旧密码。
      /// </summary>
      /// <returns></returns>
      public string GetCurrentPassword() { return currentPassword.Password; }

      /// <summary>
      /// 更新新密码文本。
      /// </summary>
      void UpdateNewPasswordText()
      {
         // For example, with RequiresCurrentPassword and IsStrictMode both true, the text becomes
         // "请输入新密码及提示".
         var src = RequiresCurrentPassword ? "请输入新密码" : "请输入密码";
         if (IsStrictMode)
            src += "及提示";
         statusText.Text = src;
      }

      /// <summary>
      /// 验证输入的密码。
      /// </summary>
      /// <returns></returns>
      public bool Validate()
      {
         // A mismatch moves focus back to the new password, shows an error and returns false
         // without calling the validator.
         if (ShowConfirmation && newPassword.Password != confirmPassword.Password)
         {
            newPassword.Focus();
            MessageBoxService.ErrorPopup("两次输入的密码不一致，请重新输入。", this);
            return false;
         }

         // Window.GetWindow returns null when the control is not hosted in a window, and the
         // validator then receives null.
         return GetValidator() == null || GetValidator()(GetNewPassword(), Window.GetWindow(this));
      }

      #endregion

      #region Private

      void TryValidatePassword()
      {
         // The indicators show only when both boxes are non-empty; clearing either box hides both.
         if (ShowConfirmation && GetNewPassword().Length > 0 && GetConfirmPassword().Length > 0)
         {
            var eq = GetNewPassword() == GetConfirmPassword();
            WpfUtil.SetVisibility(eq, matchIndicator);
            WpfUtil.SetVisibility(!eq, mismatchIndicator);
         }
         else
            WpfUtil.SetVisibility(false, matchIndicator, mismatchIndicator);
      }

      #endregion
   }
}
