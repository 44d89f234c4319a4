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
	internal sealed class DropboxCopyFolderEditor : DropboxCommandControlBase, global::System.Windows.Markup.IComponentConnector
	{
		internal global::Views.ParameterEditor2 FolderPathBox;

		internal global::Views.ParameterEditor2 DestinationPathBox;

		internal global::Views.RadioButtonGroup ExistsOptionBox;

		private bool _contentLoaded;

		public DropboxCopyFolderEditor(DropboxCommandCopyFolder command)
			: base(command)
		{
			InitializeComponent();
			FolderPathBox.HideListOption();
			FolderPathBox.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), BrowseFolder);
			DestinationPathBox.HideListOption();
			DestinationPathBox.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548563013), BrowseFolder);
			ExistsOptionBox.SetEnumOptionsExcept<CopyFolderExistsOption>(null);
		}

		public new DropboxCommandCopyFolder GetCommand()
		{
			return (DropboxCommandCopyFolder)base.GetCommand();
		}

		public override void ShowProperties()
		{
			SetFolderPath(GetCommand().FolderPath.Clone());
			SetDestinationPath(GetCommand().DestinationPath.Clone());
			SetExistsOption(GetCommand().CopyFolderExistsOption);
			OnFileBrowserSet();
		}

		public override void GetPropertyChanges(NamedItemCollection changes)
		{
			if (!GetFolderPath().Equals(GetCommand().FolderPath))
			{
				changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548607414), GetCommand().FolderPath, GetFolderPath());
			}
			if (!GetDestinationPath().Equals(GetCommand().DestinationPath))
			{
				changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548563044), GetCommand().DestinationPath, GetDestinationPath());
			}
			if (GetExistsOption() != GetCommand().CopyFolderExistsOption)
			{
				changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548542949), GetCommand().CopyFolderExistsOption, GetExistsOption());
			}
		}

		public override void Apply()
		{
			GetCommand().FolderPath = GetFolderPath();
			GetCommand().DestinationPath = GetDestinationPath();
			GetCommand().CopyFolderExistsOption = GetExistsOption();
		}

		public override void OnFileBrowserSet()
		{
			FolderPathBox.SetInputDateMode(HasFileBrowser());
			DestinationPathBox.SetInputDateMode(HasFileBrowser());
		}

		private string BrowseFolder(string path)
		{
			return ShowFileDialog(path, false, false);
		}

		private TypifiedText GetFolderPath()
		{
			return FolderPathBox.TypifiedText;
		}

		private void SetFolderPath(TypifiedText value)
		{
			FolderPathBox.SetValueWithColumns(value, GetFirstInput());
		}

		private TypifiedText GetDestinationPath()
		{
			return DestinationPathBox.TypifiedText;
		}

		private void SetDestinationPath(TypifiedText value)
		{
			DestinationPathBox.SetValueWithColumns(value, GetFirstInput());
		}

		private CopyFolderExistsOption GetExistsOption()
		{
			return (CopyFolderExistsOption)ExistsOptionBox.SelectedIndex;
		}

		private void SetExistsOption(CopyFolderExistsOption option)
		{
			ExistsOptionBox.SelectedIndex = (int)option;
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548562959), UriKind.Relative);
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
				DestinationPathBox = (global::Views.ParameterEditor2)target;
				break;
			case 3:
				ExistsOptionBox = (global::Views.RadioButtonGroup)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
