/*
 * Edits an Amazon S3 upload-folder command: ctlCommon handles the settings shared by S3 commands,
 * and this control adds the local and remote folder paths, recursion and a file filter. Initialize
 * must run first, since CastedCommand and ctlCommon both depend on the command passed to it.
 * ShowProperties, GetPropertyChanges and Apply each call ctlCommon first and then handle this
 * control's own fields, so the shared and specific settings are loaded, compared and saved
 * together. The filter condition counts only while the filter check box is checked.
 */
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System.Windows.Controls;
using System.Windows;
using System;
using Morph.Actions;

namespace Morph.Commands {
	/// <summary>
	/// Interaction logic for AmazonCommandUploadFolderControl.xaml
	/// </summary>
	internal partial class AmazonCommandUploadFolderControl : AmazonCommandControlBase {
		public AmazonCommandUploadFolderControl() {
			this.InitializeComponent();

			this.ctlRemoteFolderPath.HideListOption();
			// The picker button opens the browser through ctlCommon with false as its second
			// argument.
			this.ctlRemoteFolderPath.ShowInputPicker(Global.GetImageSource(ImageNames.Control), "SelectFolder", new Func<string, string>(this.ShowFileBrowserDialog));
			this.ctlRemoteFolderPath.SetInputPlaceholder("HelpText");
		}

		public AmazonCommandUploadFolder CastedCommand {
			// A direct cast, so a command of another type passed to Initialize throws on first
			// use.
			get { return (AmazonCommandUploadFolder)this.GetCommand(); }
		}

		public override void Initialize(AmazonCommandBase command, Morph.CSContracts.Project proj, Morph.Actions.ActionContainer container) {
			base.Initialize(command, proj, container);
			this.ctlCommon.Initialize((AmazonS3CommandBase)command, proj, container);
		}

		public override void ShowProperties() {
			this.ctlCommon.ShowProperties();

			this.LocalFolderPath = this.CastedCommand.LocalFolderPath.Clone();
			this.RemoteFolderPath = this.CastedCommand.RemoteFolderPath.Clone();
			this.UploadSubfoldersRecursively = this.CastedCommand.UploadSubfoldersRecursively;
			this.UseFileFilter = this.CastedCommand.UseFileFilter;
			// With the filter off, the text box is cleared rather than showing the stored
			// condition.
			if (this.UseFileFilter) {
				this.FileFilterCondition = this.CastedCommand.FileFilterCondition;
			} else {
				this.FileFilterCondition = string.Empty;
			}

			this.SetAvailabilityOfControls();
		}

		public override void GetPropertyChanges(NamedItemCollection propertyChanges) {
			this.ctlCommon.GetPropertyChanges(propertyChanges);
			// Paths are compared with Equals rather than by reference.
			if (!this.LocalFolderPath.Equals(this.CastedCommand.LocalFolderPath)) {
				propertyChanges.AddItem(this.CastedCommand, "LocalFolderPath", this.CastedCommand.LocalFolderPath, this.LocalFolderPath);
			}
			if (!this.RemoteFolderPath.Equals(this.CastedCommand.RemoteFolderPath)) {
				propertyChanges.AddItem(this.CastedCommand, "RemoteFolderPath", this.CastedCommand.RemoteFolderPath, this.RemoteFolderPath);
			}
			if (this.UploadSubfoldersRecursively != this.CastedCommand.UploadSubfoldersRecursively) {
				propertyChanges.AddItem(this.CastedCommand, "UploadSubfoldersRecursively", this.CastedCommand.UploadSubfoldersRecursively, this.UploadSubfoldersRecursively);
			}
			if (this.UseFileFilter != this.CastedCommand.UseFileFilter) {
				propertyChanges.AddItem(this.CastedCommand, "UseFileFilter", this.CastedCommand.UseFileFilter, this.UseFileFilter);
			}
			// The condition is compared only while the filter is on; with the filter off, Apply
			// stores an empty string.
			if (this.UseFileFilter && this.FileFilterCondition != this.CastedCommand.FileFilterCondition) {
				propertyChanges.AddItem(this.CastedCommand, "FileFilterCondition", this.CastedCommand.FileFilterCondition, this.FileFilterCondition);
			}
		}

		public override void Apply() {
			this.ctlCommon.Apply();

			this.CastedCommand.LocalFolderPath = this.LocalFolderPath;
			this.CastedCommand.RemoteFolderPath = this.RemoteFolderPath;
			this.CastedCommand.UploadSubfoldersRecursively = this.UploadSubfoldersRecursively;
			this.CastedCommand.UseFileFilter = this.UseFileFilter;
			// Clearing the stored condition when the filter is off keeps an unused condition from
			// staying on the command.
			if (this.UseFileFilter) {
				this.CastedCommand.FileFilterCondition = this.FileFilterCondition;
			} else {
				this.CastedCommand.FileFilterCondition = string.Empty;
			}
		}

		public override void Dispose() {
			this.ctlCommon.Dispose();
		}

		/// <summary>
		/// The remote path input depends on ctlCommon.CanConnect, so any change to the shared
		/// settings runs the availability check again.
		/// </summary>
		private void ctlCommon_PropertyChanged(object sender, System.EventArgs e) {
			this.SetAvailabilityOfControls();
		}

		private void chkUseFileFilter_CheckedUnchecked(object sender, System.Windows.RoutedEventArgs e) {
			this.SetAvailabilityOfControls();
		}

		private void SetAvailabilityOfControls() {
			// The input mode follows whether the shared settings allow a connection.
			this.ctlRemoteFolderPath.SetInputDateMode(this.ctlCommon.CanConnect);

			// The filter text box and its label are enabled only while the filter check box is
			// checked.
			WpfUtil.EnableControls(this.UseFileFilter, this.txtFileFilterCondition, this.tbFileFilterCondition);

			// Enabling or disabling controls can change the required height, so the editor container is
			// resized.
			this.GetActionContainer().Resize();
		}

		private string ShowFileBrowserDialog(string path) {
			return this.ctlCommon.ShowFileBrowserDialog(path, false);
		}

		#region Control Properties

		private TypifiedPath LocalFolderPath {
			get { return this.ctlLocalFolderPath.TypifiedPath; }
			// The dataset input supplies the column names the path control can offer.
			set { this.ctlLocalFolderPath.SetTypifiedPathWithColumnNames(value, this.GetDatasetInput()); }
		}

		private TypifiedText RemoteFolderPath {
			get { return this.ctlRemoteFolderPath.TypifiedText; }
			set { this.ctlRemoteFolderPath.SetValueWithColumns(value, this.GetDatasetInput()); }
		}

		private bool UploadSubfoldersRecursively {
			get { return this.chkUploadSubfoldersRecursively.IsChecked.Value; }
			set { this.chkUploadSubfoldersRecursively.IsChecked = value; }
		}

		private bool UseFileFilter {
			get { return this.chkUseFileFilter.IsChecked.Value; }
			set { this.chkUseFileFilter.IsChecked = value; }
		}

		private string FileFilterCondition {
			get { return this.txtFileFilterCondition.Text; }
			set { this.txtFileFilterCondition.Text = value; }
		}

		#endregion
	}
}
