/*
 * Modal dialog that creates a new data connector repository at a chosen path, protected by a new
 * password, and installs it as the application's connector repository. OK validates the path and
 * the password first. A successful create replaces the repository, clears the default's shared
 * data connectors and closes the dialog. A failure shows the exception message and leaves the
 * dialog open for another try.
 */
using Morph.CSContracts.DataConnectors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
	sealed partial class RepositoryPicker : StyledWindow
	{
		public RepositoryPicker()
		{
			InitializeComponent();
			this.Loaded += RepositoryPicker_Loaded;
		}
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// Only the height follows the content, so the window width stays as laid out.
			SizeToContent = SizeToContent.Height;
		}
		private void RepositoryPicker_Loaded(object sender, EventArgs e)
		{
			this.LoadStyles<Button>(ResourceStrings.Lookup(1419669679), Array.Empty<string>());
		}
		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			if (!Validate())
			{
				return;
			}
			try
			{
				DataConnectorRepository repository = new DataConnectorRepository();
				// Create runs before anything else changes. If it throws, the current repository
				// and the shared connectors stay untouched.
				repository.Create(RepositoryPath(), Password());
				AppServices.SetConnectorRepository(repository);
				AppServices.GetDefault().SharedDataConnectors.Clear();
				DialogResult = true;
			}
			catch (Exception ex)
			{
				MessageService.ShowError(ResourceStrings.Lookup(1419683412) + ex.Message, this);
			}
		}
		private bool Validate()
		{
			// An empty path is rejected before the password is checked, with focus moved to the
			// path box.
			if (string.IsNullOrEmpty(RepositoryPath()))
			{
				pathBox.Focus();
				MessageService.ShowError(ResourceStrings.Lookup(1419642111), this);
				return false;
			}
			if (!passwordView.Validate())
			{
				return false;
			}
			return true;
		}
		public string RepositoryPath()
		{
			return pathBox.TextValue();
		}
		public string Password()
		{
			return passwordView.GetNewPassword();
		}
		/// <summary>
		/// Shows the dialog and returns the path of the created repository, or null if it was cancelled
		/// </summary>
		public static string ShowPicker()
		{
			RepositoryPicker picker = new RepositoryPicker();
			if (picker.ShowDialog() == true)
			{
				// The path is read from the path box after the dialog closes successfully.
				return picker.RepositoryPath();
			}
			return null;
		}
	}
}
