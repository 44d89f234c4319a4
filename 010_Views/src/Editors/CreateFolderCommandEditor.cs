using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Editors {
	internal sealed class CreateFolderCommandEditor : FileCommandEditorBase, System.Windows.Markup.IComponentConnector {
		internal TypifiedTextBox folderNameBox;
		internal Morph.Controls.TypifiedFolderPathControl parentPathBox;
		internal ExistsOptionBox existsOptionBox;

		public CreateFolderCommandEditor(FileCommandCreateFolder e) : base(e) {
			InitializeComponent();
			folderNameBox.FocusInput();
		}

		public FileCommandCreateFolder GetCommand() {
			return (FileCommandCreateFolder) GetBaseCommand();
		}

		public override void LoadValuesFromCommand() {
			SetFolderName(GetCommand().FolderName.Clone());
			SetParentPath(GetCommand().ParentFolderPath.Clone());
			SetExistsOption(GetCommand().FolderExistsOption);
		}

		public override void ReportChanges(ChangeRecorder e) {
			if (!GetFolderName().Equals(GetCommand().FolderName)) { e.RecordChange(GetCommand(), StringTable.Get(1647312206), GetCommand().FolderName, GetFolderName()); }
			if (!GetParentPath().Equals(GetCommand().ParentFolderPath)) { e.RecordChange(GetCommand(), StringTable.Get(1647256406), GetCommand().ParentFolderPath, GetParentPath()); }
			if (GetExistsOption() != GetCommand().FolderExistsOption) { e.RecordChange(GetCommand(), StringTable.Get(1647256447), GetCommand().FolderExistsOption, GetExistsOption()); }
		}

		public override void ApplyValuesToCommand() {
			GetCommand().FolderName = GetFolderName();
			GetCommand().ParentFolderPath = GetParentPath();
			GetCommand().FolderExistsOption = GetExistsOption();
		}

		public override bool ValidateInputs() {
			if (!parentPathBox.Validate(StringTable.Get(1647256454), null)) {
				return false;
			}

			return true;
		}

		private TypifiedText GetFolderName() {
			return folderNameBox.TypifiedText;
		}
		private void SetFolderName(TypifiedText e) {
			folderNameBox.SetTypifiedText(e, GetColumnNames());
		}

		private TypifiedPath GetParentPath() {
			return parentPathBox.TypifiedPath;
		}
		private void SetParentPath(TypifiedPath e) {
			parentPathBox.SetTypfiedPathWithColumnNames(e, GetColumnNames());
		}

		private FailDoNothingOption GetExistsOption() {
			return (FailDoNothingOption) existsOptionBox.SelectedIndex;
		}
		private void SetExistsOption(FailDoNothingOption e) {
			existsOptionBox.SelectedIndex = (int) e;
		}

		private bool contentLoaded;

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent() {
			if (contentLoaded) {
				return;
			}

			contentLoaded = true;
			var resourceLocater = new Uri(
				StringTable.Get(1647256493),
				UriKind.Relative);

			Application.LoadComponent(this, resourceLocater);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate CreateEventHandler(Type e, string s) {
			return Delegate.CreateDelegate(e, this, s);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int e, object s) {
			switch (e) {
				case 1:
					this.folderNameBox = (TypifiedTextBox) s;
					return;
				case 2:
					this.parentPathBox = (Morph.Controls.TypifiedFolderPathControl) s;
					return;
				case 3:
					this.existsOptionBox = (ExistsOptionBox) s;
					return;
				default:
					contentLoaded = true;
					return;
			}
		}
	}
}
