namespace Views
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;

	internal sealed class UnzipCommandEditor : CommandEditorBase, System.Windows.Markup.IComponentConnector {
		
		internal Morph.Controls.TypifiedFilePathControl filePathControl;

		internal Morph.Controls.TypifiedFolderPathControl folderPathControl;

		internal FolderCreateCheckBox createFolderCheckBox;

		internal RadioGroup existsActionComboBox;

		private bool _contentLoaded;

		public UnzipCommandEditor() {
			this.InitializeComponent();
		}

		public Morph.CSContracts.Commands.FileCommandUnzip GetCommand() {
			return ((Morph.CSContracts.Commands.FileCommandUnzip)(this.GetContainedObject()));
		}

		public override void LoadFromCommand() {
			this.SetFilePath(this.GetCommand().FilePath.Clone());
			this.SetFolderPath(this.GetCommand().FolderPath.Clone());
			this.SetCreateFolderIfDoesntExist(this.GetCommand().CreateFolderIfDoesntExist);
			this.SetFileExistsAction(this.GetCommand().FileExistsAction);
		}

		public override void UpdateUncommittedChanges(ChangeList u) {
			if ((this.GetFilePath().Equals(this.GetCommand().FilePath) == false)) {
				u.ModBase(this.GetCommand(), "FilePath", this.GetCommand().FilePath, this.GetFilePath());
			}
			
			if ((this.GetFolderPath().Equals(this.GetCommand().FolderPath) == false)) {
				u.ModBase(this.GetCommand(), "FolderPath", this.GetCommand().FolderPath, this.GetFolderPath());
			}
			
			if ((this.GetCreateFolderIfDoesntExist() != this.GetCommand().CreateFolderIfDoesntExist)) {
				u.ModBase(this.GetCommand(), "CreateFolderIfDoesntExist", (object)this.GetCommand().CreateFolderIfDoesntExist, (object)this.GetCreateFolderIfDoesntExist());
			}
			
			if ((this.GetFileExistsAction() != this.GetCommand().FileExistsAction)) {
				u.ModBase(this.GetCommand(), "FileExistsAction", (object)this.GetCommand().FileExistsAction, (object)this.GetFileExistsAction());
			}
		}

		public override void ApplyToCommand() {
			this.GetCommand().FilePath = this.GetFilePath();
			this.GetCommand().FolderPath = this.GetFolderPath();
			this.GetCommand().CreateFolderIfDoesntExist = this.GetCreateFolderIfDoesntExist();
			this.GetCommand().FileExistsAction = this.GetFileExistsAction();
		}

		public override bool ValidateInput() {
			if (this.filePathControl.Validate("FilePath") == false) {
				return false;
			}
			
			if (this.folderPathControl.Validate("FolderPath") == false) {
				return false;
			}
			
			return true;
		}

		public override bool ValidateRelativePath() {
			return this.filePathControl.ValidateRelativePath();
		}

		private Morph.CSContracts.TypifiedPath GetFilePath() {
			return this.filePathControl.TypifiedPath;
		}

		private void SetFilePath(Morph.CSContracts.TypifiedPath value) {
			this.filePathControl.TypifiedPath = value;
		}

		private Morph.CSContracts.TypifiedPath GetFolderPath() {
			return this.folderPathControl.TypifiedPath;
		}

		private void SetFolderPath(Morph.CSContracts.TypifiedPath value) {
			this.folderPathControl.TypifiedPath = value;
		}

		private bool GetCreateFolderIfDoesntExist() {
			return this.createFolderCheckBox.IsChecked.Value;
		}

		private void SetCreateFolderIfDoesntExist(bool value) {
			this.createFolderCheckBox.IsChecked = new System.Nullable<bool>(value);
		}

		private Morph.CSContracts.FileExistsAction GetFileExistsAction() {
			return ((Morph.CSContracts.FileExistsAction)(this.existsActionComboBox.SelectedIndex));
		}

		private void SetFileExistsAction(Morph.CSContracts.FileExistsAction value) {
			this.existsActionComboBox.SelectedIndex = ((int)(value));
		}

		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent() {
			if (_contentLoaded) {
				return;
			}
			_contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/Morph.CSContracts;component/generated_schemas/gen_filecommandunzip.xaml", System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		internal System.Delegate CreateMarkupDelegate(System.Type delegateType, string handler) {
			return System.Delegate.CreateDelegate(delegateType, this, handler);
		}
		
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
			switch (connectionId)
			{
			case 1:
			this.filePathControl = ((Morph.Controls.TypifiedFilePathControl)(target));
			return;
			case 2:
			this.folderPathControl = ((Morph.Controls.TypifiedFolderPathControl)(target));
			return;
			case 3:
			this.createFolderCheckBox = ((FolderCreateCheckBox)(target));
			return;
			case 4:
			this.existsActionComboBox = ((RadioGroup)(target));
			return;
			}
			this._contentLoaded = true;
		}
	}
}
