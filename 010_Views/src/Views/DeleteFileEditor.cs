using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views;

internal sealed class DeleteFileEditor:PropertiesPanelBase,IComponentConnector
{
	internal TypifiedFilePathControl FilePathControl;

	internal RadioButtonGroup NotFoundOptionBox;

	private bool contentLoaded;

	public DeleteFileEditor(FileCommandDeleteFile command):base(command)
	{InitializeComponent();NotFoundOptionBox.SetEnumOptionsExcept<FileNotFoundOption>(null);}

	public FileCommandDeleteFile GetDeleteCommand()
	{return (FileCommandDeleteFile)GetCommand();}

	public override void ShowProperties()
	{SetFilePath(GetDeleteCommand().FilePath.Clone());SetFileNotFoundOption(GetDeleteCommand().FileNotFoundOption);}

	public override void GetPropertyChanges(NamedItemCollection propertyChangesAudit)
	{if(!GetFilePath().Equals(GetDeleteCommand().FilePath))
	{propertyChangesAudit.AddItem(GetDeleteCommand(),ResourceStrings.ResolveString(548603789),GetDeleteCommand().FilePath,GetFilePath());}

	if(GetFileNotFoundOption()!=GetDeleteCommand().FileNotFoundOption)
	{propertyChangesAudit.AddItem(GetDeleteCommand(),ResourceStrings.ResolveString(548542621),GetDeleteCommand().FileNotFoundOption,GetFileNotFoundOption());}
	}

	public override void Apply()
	{GetDeleteCommand().FilePath=GetFilePath();GetDeleteCommand().FileNotFoundOption=GetFileNotFoundOption();}

	private TypifiedPath GetFilePath()
	{return FilePathControl.TypifiedPath;}

	private void SetFilePath(TypifiedPath path)
	{FilePathControl.SetTypifiedPathWithColumnNames(path,GetFirstInput());}

	private FileNotFoundOption GetFileNotFoundOption()
	{return (FileNotFoundOption)NotFoundOptionBox.SelectedIndex;}

	private void SetFileNotFoundOption(FileNotFoundOption option)
	{NotFoundOptionBox.SelectedIndex=(int)option;}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks","10.0.14.0")]
	public void InitializeComponent()
	{if(contentLoaded)
	{return;}

	contentLoaded=true;Uri resourceLocator=new Uri(ResourceStrings.ResolveString(548562801),UriKind.Relative);Application.LoadComponent(this,resourceLocator);}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks","10.0.14.0")]
	internal Delegate CreateHandler(Type delegateType,string handler)
	{return Delegate.CreateDelegate(delegateType,this,handler);}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks","10.0.14.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int connectionId,object target)
	{switch(connectionId)
	{case 1:
	FilePathControl=(TypifiedFilePathControl)target;break;case 2:
	NotFoundOptionBox=(RadioButtonGroup)target;break;default:
	contentLoaded=true;break;}}
}
