using System;
using Morph.CSContracts;

namespace Views;

/// <summary>
/// View for an upload file command.
/// </summary>
internal sealed class UploadFileCommandPage : AmazonCommandControlBase, System.Windows.Markup.IComponentConnector {
    
    internal Morph.Commands.AmazonS3CommandControl CommandControl;
    internal Morph.Controls.TypifiedFilePathControl FilePathControl;
    internal ParameterEditor2 RemoteFolderControl;
    internal RadioButtonGroup ExistsOptionSelector;
    private bool contentLoaded;
    
    public UploadFileCommandPage() {
        InitializeComponent();

        RemoteFolderControl.HideListOption();
        RemoteFolderControl.ShowInputPicker(ResourceLoader.GetImage(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), path => CommandControl.ShowFileBrowserDialog(path, false));
        RemoteFolderControl.SetInputPlaceholder(ResourceStrings.ResolveString(548544428));

        ExistsOptionSelector.SetEnumOptionsExcept<Morph.CSContracts.FileExistsOption>(null);
    }

    /// <summary>
    /// Gets the AmazonCommandUploadFile object bound to this control.
    /// </summary>
    ///
    public Morph.CSContracts.Commands.AmazonCommandUploadFile GetUploadCommand() {
        return ((Morph.CSContracts.Commands.AmazonCommandUploadFile)(GetCommand()));
    }

    /// <inheritdoc/>
    ///
    public override void Initialize(Morph.CSContracts.Commands.AmazonCommandBase command, Morph.CSContracts.Project project, Morph.Actions.ActionContainer container) {
        base.Initialize(command, project, container);
        CommandControl.Initialize(((Morph.CSContracts.Commands.AmazonS3CommandBase)(command)), project, container);
    }

    /// <inheritdoc/>
    ///
    public override void ShowProperties() {
        CommandControl.ShowProperties();
        SetLocalFilePath(GetUploadCommand().LocalFilePath.Clone());
        SetRemoteFolderPath(GetUploadCommand().RemoteFolderPath.Clone());
        SetFileExistsOption(GetUploadCommand().FileExistsOption);
        UpdateRemoteFolderInputMode();
    }

    /// <inheritdoc/>
    ///
    public override void GetPropertyChanges(NamedItemCollection changes) {
        CommandControl.GetPropertyChanges(changes);
        if ((false == GetLocalFilePath().Equals(GetUploadCommand().LocalFilePath))) {
            changes.AddItem(GetUploadCommand(), ResourceStrings.ResolveString(548544178), GetUploadCommand().LocalFilePath, GetLocalFilePath());
        }

        if ((false == GetRemoteFolderPath().Equals(GetUploadCommand().RemoteFolderPath))) {
            changes.AddItem(GetUploadCommand(), ResourceStrings.ResolveString(548542528), GetUploadCommand().RemoteFolderPath, GetRemoteFolderPath());
        }

        if ((GetFileExistsOption() != GetUploadCommand().FileExistsOption)) {
            changes.AddItem(GetUploadCommand(), ResourceStrings.ResolveString(548602873), GetUploadCommand().FileExistsOption, GetFileExistsOption());
        }
    }

    /// <inheritdoc/>
    ///
    public override void Apply() {
        CommandControl.Apply();

        GetUploadCommand().LocalFilePath = GetLocalFilePath();
        GetUploadCommand().RemoteFolderPath = GetRemoteFolderPath();
        GetUploadCommand().FileExistsOption = GetFileExistsOption();
    }

    /// <inheritdoc/>
    ///
    public override void Dispose() {
        CommandControl.Dispose();
    }

    private void dje_zWNKKSWG53CEYJL2_ejd(object sender, System.EventArgs e) {
        UpdateRemoteFolderInputMode();
    }
    
    private void UpdateRemoteFolderInputMode() {
        RemoteFolderControl.SetInputDateMode(CommandControl.CanConnect);
    }
    
    /// <summary>
    /// Gets a TypifiedPath value for the file path in the GUI.
    /// </summary>
    /// 
    private Morph.CSContracts.TypifiedPath GetLocalFilePath() {
        return FilePathControl.TypifiedPath;
    }
    
    /// <summary>
    /// Sets the TypifiedPath value for the file path in the GUI.
    /// </summary>
    private void SetLocalFilePath(Morph.CSContracts.TypifiedPath path) {
        FilePathControl.SetTypifiedPathWithColumnNames(path, GetDatasetInput());
    }

    /// <summary>
    /// Gets a TypifiedText value for the remote folder path in the GUI.
    /// </summary>
    /// 
    private Morph.CSContracts.TypifiedText GetRemoteFolderPath() {
        return RemoteFolderControl.TypifiedText;
    }
    
    /// <summary>
    /// Sets the TypifiedText value for the remote folder path in the GUI.
    /// </summary>
    private void SetRemoteFolderPath(Morph.CSContracts.TypifiedText path) {
        RemoteFolderControl.SetValueWithColumns(path, GetDatasetInput());
    }
    
    /// <summary>
    /// Gets the FileExistsOption value selected in the GUI.
    /// </summary>
    ///
    private Morph.CSContracts.FileExistsOption GetFileExistsOption() {
        return (Morph.CSContracts.FileExistsOption)(ExistsOptionSelector.SelectedIndex);
    }
    
    /// <summary>
    /// Sets the FileExistsOption value selected in the GUI.
    /// </summary>
    private void SetFileExistsOption(Morph.CSContracts.FileExistsOption option) {
        ExistsOptionSelector.SelectedIndex = (int)option;
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    public void InitializeComponent() {
        if (contentLoaded) {
            return;
        }
        contentLoaded = true;
        System.Uri resourceLocater = new System.Uri(ResourceStrings.ResolveString(548544094), System.UriKind.Relative);
        
        System.Windows.Application.LoadComponent(this, resourceLocater);
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
        return System.Delegate.CreateDelegate(delegateType, this, handler);
    }
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
        switch (connectionId)
        {
        case 1:
            this.CommandControl = ((Morph.Commands.AmazonS3CommandControl)(target));
            this.CommandControl.PropertyChanged += new System.EventHandler(this.dje_zWNKKSWG53CEYJL2_ejd);
            return;
        case 2:
            this.FilePathControl = ((Morph.Controls.TypifiedFilePathControl)(target));
            return;
        case 3:
            this.RemoteFolderControl = ((ParameterEditor2)(target));
            return;
        case 4:
            this.ExistsOptionSelector = ((RadioButtonGroup)(target));
            return;
        }
        this.contentLoaded = true;
    }
}
