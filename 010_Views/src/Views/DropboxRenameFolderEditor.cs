using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
	internal sealed class DropboxRenameFolderEditor : DropboxCommandControlBase, global::System.Windows.Markup.IComponentConnector
	{
		internal global::Views.ParameterEditor2 FolderPathBox;

		internal global::Views.ParameterEditor2 NewNameBox;

		private bool _contentLoaded;

		public DropboxRenameFolderEditor(DropboxCommandRenameFolder command)
			: base(command)
		{
			InitializeComponent();
			FolderPathBox.HideListOption();
			FolderPathBox.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), (string p) => ShowFileDialog(p, false, false));
			NewNameBox.HideListOption();
		}

		public new DropboxCommandRenameFolder GetCommand()
		{
			return (DropboxCommandRenameFolder)base.GetCommand();
		}

		public override void ShowProperties()
		{
			SetFolderPath(GetCommand().FolderPath.Clone());
			SetNewName(GetCommand().NewName.Clone());
			OnFileBrowserSet();
		}

		public override void GetPropertyChanges(NamedItemCollection changes)
		{
			if (!GetFolderPath().Equals(GetCommand().FolderPath))
			{
				changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548607414), GetCommand().FolderPath, GetFolderPath());
			}
			if (!GetNewName().Equals(GetCommand().NewName))
			{
				changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548563561), GetCommand().NewName, GetNewName());
			}
		}

		public override void Apply()
		{
			GetCommand().FolderPath = GetFolderPath();
			GetCommand().NewName = GetNewName();
		}

		public override void OnFileBrowserSet()
		{
			FolderPathBox.SetInputDateMode(HasFileBrowser());
		}

		private TypifiedText GetFolderPath()
		{
			return FolderPathBox.TypifiedText;
		}

		private void SetFolderPath(TypifiedText value)
		{
			FolderPathBox.SetValueWithColumns(value, GetFirstInput());
		}

		private TypifiedText GetNewName()
		{
			return NewNameBox.TypifiedText;
		}

		private void SetNewName(TypifiedText value)
		{
			NewNameBox.SetValueWithColumns(value, GetFirstInput());
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548564303), UriKind.Relative);
				Application.LoadComponent((object)this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		internal Delegate CreateHandler(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				FolderPathBox = (global::Views.ParameterEditor2)target;
				break;
			case 2:
				NewNameBox = (global::Views.ParameterEditor2)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
