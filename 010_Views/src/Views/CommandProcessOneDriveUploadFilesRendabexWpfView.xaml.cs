using System.Windows.Controls;

using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;

namespace Views
{
	/// <summary>
	/// Interaction logic for CommandProcessOneDriveUploadFilesRendabexWpfView.xaml
	/// </summary>
	internal sealed partial class OneDriveUploadView
	{
		/// <summary>
		/// Editor for the upload step: the column holding local file paths and the remote folder as
		/// typified text.
		/// </summary>
		public OneDriveUploadView(OneDriveCommandUploadFiles action) : base(action)
		{
			InitializeComponent();
			this.TypifiedTextControl.Initialize();
			// The test button checks the entered folder text through TestOneDriveFolderPath,
			// called with both flags false.
			this.TypifiedTextControl.SetImageSource(Global.GetImageSource("IconOneDriveGood"), "Test", (s) =>
			{
				return TestOneDriveFolderPath(s, false, false);
			});
		}

		public OneDriveCommandUploadFiles GetUploadCommand()
		{
			// The cast holds only while the action passed to the constructor is an
			// OneDriveCommandUploadFiles.
			return (OneDriveCommandUploadFiles)this.GetAction();
		}

		public override void ShowProperties()
		{
			// show the warning if the first input is not hooked into the pipeline
			WpfUtil.SetVisibility(!this.Action.IsFirstInputCalculated, this.FirstInputNotHookedInWarning);
			// adjust the column selector
			this.ColumnSelectorFileList.Initialize(MetaDataset.GetKnownColumnNames(this.Action.FirstInput, this.GetUploadCommand().FileListColumnName), this.GetUploadCommand().FileListColumnName, false);
			// show the settings
			ShowRemoteFolderPath(this.GetUploadCommand().RemoteFolderPath.Clone());
			// update the sample text control
			this.RefreshView();
		}

		/// <summary>
		/// Records only the fields that differ from the command, so an unchanged editor adds
		/// nothing to the change list.
		/// </summary>
		public override void GetPropertyChanges(PropertyChangeList changeRecorder)
		{
			// detect change in the column with the file list
			if (SelectedFileListColumnName != this.GetUploadCommand().FileListColumnName)
			{
				changeRecorder.RecordChange(this.GetUploadCommand(), nameof(OneDriveCommandUploadFiles.FileListColumnName), this.GetUploadCommand().FileListColumnName, SelectedFileListColumnName);
			}

			// detect change in the remote folder path
			if (!SelectedRemoteFolderPath.Equals(this.GetUploadCommand().RemoteFolderPath))
			{
				changeRecorder.RecordChange(this.GetUploadCommand(), nameof(OneDriveCommandUploadFiles.RemoteFolderPath), this.GetUploadCommand().RemoteFolderPath, SelectedRemoteFolderPath);
			}
		}

		public override void Apply()
		{
			// write back the column name with the local paths and remote path
			this.GetUploadCommand().FileListColumnName = SelectedFileListColumnName;
			// Stores the typified text held by the control; ShowProperties loaded a clone, so
			// edits never touched the command before this point.
			this.GetUploadCommand().RemoteFolderPath = SelectedRemoteFolderPath;
		}

		public override void RefreshView()
		{
			this.TypifiedTextControl.UpdateSampleText(this.RenderExample());
		}

		/// <summary>
		/// The column selector's current choice, compared against the command's column name in
		/// GetPropertyChanges.
		/// </summary>
		private string SelectedFileListColumnName => this.ColumnSelectorFileList.SelectedValue;

		private TypifiedText SelectedRemoteFolderPath => this.TypifiedTextControl.TypifiedText;

		private void ShowRemoteFolderPath(TypifiedText typifiedText)
		{
			this.TypifiedTextControl.SetTypifiedText(typifiedText, GetDisplayText());
		}
	}
}
