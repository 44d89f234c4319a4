/*
 * Dialog that creates a repository from a name, a folder and an optional password, then closes
 * reporting the new repository's full path. ShowCreateRepositoryDialog shows it modally and
 * returns that path, which btnCreate_Click stores only after validation and a successful
 * CreateRepository call; any other close returns null.
 */
using System;
using System.Collections.Generic;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors
{
	/// <summary>
	/// Interaction logic for CreateRepositoryDialog.xaml
	/// </summary>
	internal partial class CreateRepositoryDialog : DialogWindowBase
	{
		private string RepositoryFullPath { get; set; } = string.Empty;

		public CreateRepositoryDialog()
		{
			InitializeComponent();
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// Lets the window's height follow its content, for example when the password control
			// is shown or hidden.
			this.SizeToContent = System.Windows.SizeToContent.Height;
		}

		private void window_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			this.ApplyStyles<System.Windows.Controls.Button>("btnCreate");
			txtFileName.Focus();
			// The folder defaults to Global.DataPath; the user may change it before creating.
			ctlFolderPath.SetPathText(Global.DataPath);
		}

		private void chkUsePassword_CheckedUnchecked(object sender, System.Windows.RoutedEventArgs e)
		{
			WpfUtil.SetVisibility(UsePassword, ctlPassword);
		}

		private void btnCreate_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!Validate()) return;
			try {
				string repoPath;
				// An unchecked password box sends an empty string, even if a password was typed
				// before unchecking.
				DataConnectorRepositoryManager.CreateRepository(this.FolderPath, this.RepositoryName, null, ((UsePassword) ? Password : string.Empty), out repoPath);
				this.RepositoryFullPath = repoPath;
				DialogResult = true;
			} catch (Exception ex) {
				// DialogResult stays unset on failure, so the dialog remains open for another
				// attempt.
				ExceptionDialog.ShowException(ex, "Error creating repository", this);
			}
		}

		private bool Validate()
		{
			if (!txtFileName.ValidateInput(ResourceStrings.ResolveString(548545309), false, null, false)) return false;
			if (!ctlFolderPath.ValidatePath(true, null)) return false;
			if (UsePassword) {
				// The password control is validated only while the checkbox is checked, matching
				// what btnCreate_Click sends.
				if (!ctlPassword.Validate()) return false;
			}
			return true;
		}

		private string RepositoryName
		{
			get { return txtFileName.Text.Trim(); }
		}

		private string FolderPath
		{
			get { return ctlFolderPath.GetPathText(); }
		}

		private bool UsePassword
		{
			get { return chkUsePassword.IsChecked.Value; }
			set { chkUsePassword.IsChecked = value; }
		}

		private string Password
		{
			get { return ctlPassword.Password; }
		}

		public static string ShowCreateRepositoryDialog()
		{
			CreateRepositoryDialog dlg = new CreateRepositoryDialog();
			// GetValueOrDefault treats a null result like false, so only a successful Create
			// returns a path.
			bool ret = dlg.ShowDialog().GetValueOrDefault();
			return (ret) ? dlg.RepositoryFullPath : null;
		}
	}
}
