using Morph.CSContracts.Commands;
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;

#nullable disable
namespace Views
{
  internal sealed class FileSearchControl : PropertyEditorBase, IComponentConnector
  {
    private ServerFileBrowser _fileBrowser;
    internal ParameterEditor2 TargetPathTextBox;
    internal ParameterEditor2 SearchFileNamesTextBox;
    internal ParameterEditor2 SearchFileExtensionTextBox;
    private bool _contentLoaded;

    public FileSearchControl()
    {
      this.InitializeComponent();
      this.TargetPathTextBox.HideListOption();
      this.SearchFileExtensionTextBox.HideListOption();
      this.SearchFileNamesTextBox.HideListOption();
      this.TargetPathTextBox.ShowInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), (Func<string, string>) (path =>
      {
        if (this._fileBrowser != null)
          return FileBrowserDialog.ShowDialog(this._fileBrowser, path, null, null, null, false, false, true, string.Empty, Window.GetWindow(this));
        return string.Empty;
      }));
    }

    public MorphServerCommandFindFilesRecursively GetSearchCommand()
    {
      return (MorphServerCommandFindFilesRecursively) this.GetCommand();
    }

    public override void ShowProperties()
    {
      this.SetTargetPath(this.GetSearchCommand().TargetFolderPath.Clone());
      this.SetSearchFileNames(this.GetSearchCommand().SearchFileNamesTerms.Clone());
      this.SetSearchFileExtension(this.GetSearchCommand().SearchFileExtensionTerms.Clone());
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
      if (!this.GetTargetPath().Equals(this.GetSearchCommand().TargetFolderPath))
        changes.AddItem((object) this.GetSearchCommand(), ResourceStrings.ResolveString(548556649), (object) this.GetSearchCommand().TargetFolderPath, (object) this.GetTargetPath());
      if (!this.GetSearchFileNames().Equals(this.GetSearchCommand().SearchFileNamesTerms))
        changes.AddItem((object) this.GetSearchCommand(), ResourceStrings.ResolveString(548556562), (object) this.GetSearchCommand().SearchFileNamesTerms, (object) this.GetSearchFileNames());
      if (!this.GetSearchFileExtension().Equals(this.GetSearchCommand().SearchFileExtensionTerms))
        changes.AddItem((object) this.GetSearchCommand(), ResourceStrings.ResolveString(548556599), (object) this.GetSearchCommand().SearchFileExtensionTerms, (object) this.GetSearchFileExtension());
    }

    public override void Apply()
    {
      this.GetSearchCommand().TargetFolderPath = this.GetTargetPath();
      this.GetSearchCommand().SearchFileNamesTerms = this.GetSearchFileNames();
      this.GetSearchCommand().SearchFileExtensionTerms = this.GetSearchFileExtension();
    }

    public override bool RequiresConnection => true;

    public override void SetServerSession(IServerConnection serverSession)
    {
      if (serverSession.IsAlive)
      {
        this._fileBrowser = new ServerFileBrowser(serverSession, true, null);
        this.TargetPathTextBox.SetInputDateMode(true);
      }
      else
      {
        this._fileBrowser = null;
        this.TargetPathTextBox.SetInputDateMode(false);
      }
    }

    private TypifiedText GetTargetPath() => this.TargetPathTextBox.TypifiedText;

    private void SetTargetPath(TypifiedText value)
    {
      this.TargetPathTextBox.SetValueWithColumns(value, this.GetFirstInput());
    }

    private TypifiedText GetSearchFileNames() => this.SearchFileNamesTextBox.TypifiedText;

    private void SetSearchFileNames(TypifiedText value)
    {
      this.SearchFileNamesTextBox.SetValueWithColumns(value, this.GetFirstInput());
    }

    private TypifiedText GetSearchFileExtension() => this.SearchFileExtensionTextBox.TypifiedText;

    private void SetSearchFileExtension(TypifiedText value)
    {
      this.SearchFileExtensionTextBox.SetValueWithColumns(value, this.GetFirstInput());
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      Application.LoadComponent((object) this, new Uri(ResourceStrings.ResolveString(548556504), UriKind.Relative));
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          this.TargetPathTextBox = (ParameterEditor2) target;
          break;
        case 2:
          this.SearchFileNamesTextBox = (ParameterEditor2) target;
          break;
        case 3:
          this.SearchFileExtensionTextBox = (ParameterEditor2) target;
          break;
        default:
          this._contentLoaded = true;
          break;
      }
    }
  }
}
