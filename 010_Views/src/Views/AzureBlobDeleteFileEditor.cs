using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views;

internal sealed class AzureBlobDeleteFileEditor : BlobCommandEditorBase, System.Windows.Markup.IComponentConnector
{
	internal ParameterEditor2 remotePathBox;

	internal RadioButtonGroup fileNotFoundOptionGroup;

	private bool contentLoaded;

	public AzureBlobDeleteFileEditor(AzureBlobStorageCommandDeleteFile azBlobStorageCommand)
		: base(azBlobStorageCommand)
	{
		InitializeComponent();
		remotePathBox.HideListOption();
		remotePathBox.ShowAsyncInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548615025), BrowseFileAsync);
		fileNotFoundOptionGroup.SetEnumOptionsExcept((FileNotFoundOption[])null);
	}

	public AzureBlobStorageCommandDeleteFile GetDeleteCommand()
	{
		return (AzureBlobStorageCommandDeleteFile)GetCommand();
	}

	public override void ShowProperties()
	{
		SetRemoteFilePath(GetDeleteCommand().RemoteFilePath.Clone());
		SetFileNotFoundOption(GetDeleteCommand().FileNotFoundOption);
		OnFileBrowserChanged();
	}

	public override void GetPropertyChanges(NamedItemCollection changesObj)
	{
		if (!GetRemoteFilePath().Equals(GetDeleteCommand().RemoteFilePath))
		{
			changesObj.AddItem(GetDeleteCommand(), ResourceStrings.ResolveString(548542706), GetDeleteCommand().RemoteFilePath, GetRemoteFilePath());
		}
		if (GetFileNotFoundOption() != GetDeleteCommand().FileNotFoundOption)
		{
			changesObj.AddItem(GetDeleteCommand(), ResourceStrings.ResolveString(548542621), GetDeleteCommand().FileNotFoundOption, GetFileNotFoundOption());
		}
	}

	public override void Apply()
	{
		GetDeleteCommand().RemoteFilePath = GetRemoteFilePath();
		GetDeleteCommand().FileNotFoundOption = GetFileNotFoundOption();
	}

	public override void OnFileBrowserChanged()
	{
		remotePathBox.SetInputDateMode(HasFileBrowser());
	}

	private Morph.CSContracts.TypifiedText GetRemoteFilePath()
	{
		return remotePathBox.TypifiedText;
	}

	private void SetRemoteFilePath(Morph.CSContracts.TypifiedText value)
	{
		remotePathBox.SetValueWithColumns(value, GetFirstInput());
	}

	private FileNotFoundOption GetFileNotFoundOption()
	{
		return (FileNotFoundOption)fileNotFoundOptionGroup.SelectedIndex;
	}

	private void SetFileNotFoundOption(FileNotFoundOption option)
	{
		fileNotFoundOptionGroup.SelectedIndex = (int)option;
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	public void InitializeComponent()
	{
		if (!contentLoaded)
		{
			contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548541417), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}
	}
	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	internal Delegate CreateHandlerDelegate(Type type, string invokeMethodName)
	{
		return Delegate.CreateDelegate(type, this, invokeMethodName);
	}
	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void System.Windows.Markup.IComponentConnector.Connect(int b, object d)
	{
		switch (b)
		{
		case 1:
			remotePathBox = (ParameterEditor2)d;
			break;
		case 2:
			fileNotFoundOptionGroup = (RadioButtonGroup)d;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}
}
