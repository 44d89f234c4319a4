/*
 * Code-behind for a WPF password dialog that can show a current-password field and a confirmation
 * field, and that checks the entered passwords. Validate runs its checks in a fixed order: the
 * current password against the stored hash, then the confirmation match, then the required rule,
 * then the optional custom validator. The first check that fails moves focus to the box involved
 * and returns false. Setting ShowCurrentPassword or IsRequired rebuilds the status text from both
 * flags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Util;

namespace Views
{
	internal sealed partial class PasswordDialogView
	{
		private System.Func<string, bool> passwordValidator;
		private bool isRequired = false;
		private string expectedHash;

		public PasswordDialogView()
		{
			this.InitializeComponent();
		}

		public System.Func<string, bool> GetPasswordValidator()
		{
			return passwordValidator;
		}

		public void SetPasswordValidator(System.Func<string, bool> v)
		{
			this.passwordValidator = v;
		}

		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			UpdateMatchIndicator();
		}

		private void UpdateMatchIndicator()
		{
			if (IsConfirmShown())
			{
				// The indicator appears only when both boxes hold the same non-empty text, so two
				// empty boxes keep it hidden.
				WpfUtil.SetVisibility((this.NewPasswordInput.Password == this.ConfirmPasswordInput.Password) && this.NewPasswordInput.Password.Length > 0, new UIElement[] { this.MatchIndicatorPanel });
			}
		}

		public bool ShowCurrentPassword
		{
			get { return this.CurrentPasswordLabel.Visibility == Visibility.Visible; }
			set
			{
				WpfUtil.SetVisibility(value, new UIElement[] { this.CurrentPasswordLabel, this.CurrentPasswordInput });
				UpdateStatusText();
			}
		}

		public bool IsConfirmShown()
		{
			// IsVisible also needs the element to be part of a displayed tree, whereas
			// ShowCurrentPassword reads the Visibility property directly.
			return this.ConfirmLabel.IsVisible;
		}

		public void SetConfirmShown(bool v)
		{
			WpfUtil.SetVisibility(v, new UIElement[] { this.ConfirmLabel, this.ConfirmPasswordInput });
		}

		public bool IsRequired
		{
			get { return this.isRequired; }
			set
			{
				this.isRequired = value;
				UpdateStatusText();
			}
		}

		public string GetNewPassword()
		{
			return this.NewPasswordInput.Password;
		}

		public string GetExpectedHash()
		{
			return this.expectedHash;
		}

		public void SetExpectedHash(string v)
		{
			this.expectedHash = v;
		}

		private void UpdateStatusText()
		{
			// The base text depends on whether the current-password field is shown, and a required
			// dialog gets an extra suffix.
			string text = ShowCurrentPassword ? StringTable.Lookup(1419651889) : StringTable.Lookup(1419651872);
			if (this.IsRequired)
				text += StringTable.Lookup(1419652038);
			StatusLabel.Text = text;
		}

		public bool Validate()
		{
			if (ShowCurrentPassword)
			{
				bool pwdVerified = true;
				// With a stored hash, the entered current password is hashed and compared to it;
				// with no hash, the current-password box must be left empty to pass.
				if (!string.IsNullOrEmpty(GetExpectedHash()))
					pwdVerified = StringUtil.GetPasswordHash(CurrentPasswordInput.Password) == GetExpectedHash();
				else
					pwdVerified = string.IsNullOrEmpty(CurrentPasswordInput.Password);

				if (!pwdVerified)
				{
					this.CurrentPasswordInput.Focus();
					MessageService.ShowError(StringTable.Lookup(1419652052), null);
					return false;
				}
			}

			if (IsConfirmShown())
			{
				if (this.NewPasswordInput.Password != this.ConfirmPasswordInput.Password)
				{
					this.NewPasswordInput.Focus();
					MessageService.ShowError(StringTable.Lookup(1419652091), null);
					return false;
				}
			}

			// No message is shown for this case, and the dialog only moves focus to the
			// new-password box.
			if (this.IsRequired && string.IsNullOrEmpty(GetNewPassword()))
			{
				this.NewPasswordInput.Focus();
				return false;
			}

			// Runs only after the current-password, confirmation and required checks pass; with no
			// custom validator set, any new password is accepted, an empty one only when not required.
			return GetPasswordValidator() == null || GetPasswordValidator()(GetNewPassword());
		}
	}
}
