using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Commands;


namespace Views;

internal sealed class OneDriveDeleteFolderEditor : OneDriveControlBase, IComponentConnector
{
    internal ParameterEditor2 FolderPathInput;
    internal RadioButtonGroup FolderNotFoundInput;
    private bool _contentLoaded;

    public OneDriveDeleteFolderEditor(OneDriveCommandDeleteFolder obj) : base(obj)
    {
        InitializeComponent();

        FolderPathInput.HideListOption();
        FolderPathInput.ShowInputPicker(Morph.Global.GetImageSource(ResHelper.ICO_FOLDER_16),
            "browse onedrive ...", oneDriveStringProvider);

        FolderNotFoundInput.SetEnumOptionsExcept<FolderNotFoundOption>(null);

    }

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <returns>The command.</returns>
    public new OneDriveCommandDeleteFolder GetCommand() => (OneDriveCommandDeleteFolder) base.GetCommand();

    #region METHODS

    /// <summary>
    /// Shows the properties.
    /// </summary>
    public override void ShowProperties()
    {
        SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
        SetFolderNotFoundOption(GetCommand().FolderNotFoundOption);

        OnFileBrowserSet();
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
        if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
        {
            changes.AddItem(GetCommand(),
                "RemoteFolderPath",
                GetCommand().RemoteFolderPath,
                GetRemoteFolderPath());
        }

        if (GetFolderNotFoundOption() != GetCommand().FolderNotFoundOption)
        {
            changes.AddItem(GetCommand(),
                "FolderNotFoundOption",
                GetCommand().FolderNotFoundOption,
                GetFolderNotFoundOption());
        }
    }

    public override void Apply()
    {
        GetCommand().RemoteFolderPath = GetRemoteFolderPath();
        GetCommand().FolderNotFoundOption = GetFolderNotFoundOption();
    }

    public override void OnFileBrowserSet()
    {
        FolderPathInput.SetInputDateMode(HasFileBrowser());
    }

    private string oneDriveStringProvider(string stringValue)
    {
        return BrowseForPath(stringValue, false, false);
    }

    #endregion

    #region PROPERTIES

    private TypifiedText GetRemoteFolderPath()
    {
        return FolderPathInput.TypifiedText;
    }

    private void SetRemoteFolderPath(TypifiedText value)
    {
        FolderPathInput.SetValueWithColumns(value, GetFirstInput());
    }

    private FolderNotFoundOption GetFolderNotFoundOption()
    {
        return (FolderNotFoundOption) FolderNotFoundInput.SelectedIndex;
    }

    private void SetFolderNotFoundOption(FolderNotFoundOption value)
    {
        FolderNotFoundInput.SelectedIndex = (int) value;
    }

    #endregion


    #region InitializeComponent
    /// <summary>
    /// InitializeComponent
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void InitializeComponent()
    {
        if (_contentLoaded)
        {
            return;
        }
        _contentLoaded = true;
        System.Uri resourceLocater = new System.Uri("/Morph.Wpf.Common;V6.2.0.10;component/controls/commands/onedrivecommanddeletefolderc" +
                "ontrol.xaml", System.UriKind.Relative);

#line 1 "..\..\Controls\Commands\OneDriveCommandDeleteFolderControl.xaml"
        System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal System.Delegate CreateHandler(System.Type delegateType, string handler)
    {
        return System.Delegate.CreateDelegate(delegateType, this, handler);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
            case 1:
                this.FolderPathInput = ((ParameterEditor2)(target));
                return;
            case 2:
                this.FolderNotFoundInput = ((RadioButtonGroup)(target));
                return;
        }
        this._contentLoaded = true;
    }
	#endregion

}
