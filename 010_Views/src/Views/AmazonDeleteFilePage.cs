/*
 * Edits a command that deletes a remote file: a remote-path box and a "file not found" option box
 * on this page, plus a shared CommandControl that handles the connection part of the command.
 * ShowProperties copies the command's values into the controls, GetPropertyChanges records each
 * value that differs as an old/new pair, and Apply writes the values back. Each of these steps
 * runs the CommandControl's matching call first, and Initialize must run before any of them so
 * that GetCommand and CommandControl are bound to the command.
 */
using System;
using Morph;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views;

/// <summary>
/// Interaction logic for AmazonS3CommandDeleteFileControl.xaml
/// </summary>
internal sealed partial class AmazonDeleteFilePage : AmazonCommandControlBase
{
    #region constructors and destructors

    public AmazonDeleteFilePage()
    {
        InitializeComponent();

        // The path box takes a typed path or one picked from a file browser, which CommandControl
        // opens starting at the file name already entered.
        RemotePathBox.HideListOption();

        RemotePathBox.ShowInputPicker(Global.GetImageSource("file.png"), "Image",
                                          fileName => CommandControl.ShowFileBrowserDialog(fileName, true));

        RemotePathBox.SetInputPlaceholder("Database-File");

        // Passing null excludes no members, so the box lists every FileNotFoundOption; the
        // FileNotFoundOption property maps the selected index straight to the enum value, so the
        // box order must follow the enum order.
        CbxFileNotRound.SetEnumOptionsExcept<FileNotFoundOption>(null);
    }
    #endregion

    #region methods

    public AmazonCommandDeleteFile GetCommand()
    {
        return (AmazonCommandDeleteFile)base.GetCommand();
    }

    public override void Initialize(AmazonCommandBase amazonCommand, Project project, ActionContainer controller)
    {
        base.Initialize(amazonCommand, project, controller);
        // The command is cast to AmazonS3CommandBase for the CommandControl, so a command of any
        // other type makes this cast throw.
        this.CommandControl.Initialize((AmazonS3CommandBase)amazonCommand, project, controller);
    }

    #endregion

    #region overrides

    public override void ShowProperties()
    {
        this.CommandControl.ShowProperties();

        // A clone is shown so that edits in the box do not touch the command's own path before
        // Apply.
        this.RemoteFilePath = GetCommand().RemoteFilePath.Clone();
        this.FileNotFoundOption = GetCommand().FileNotFoundOption;

        // Runs after CommandControl.ShowProperties, so CanConnect reflects the connection settings
        // just loaded.
        ShowRemoteOption();
    }

    public override void GetPropertyChanges(NamedItemCollection changeList)
    {
        CommandControl.GetPropertyChanges(changeList);

        if (!RemoteFilePath.Equals(GetCommand().RemoteFilePath))
        {
            changeList.AddItem(GetCommand(), "RemoteFilePath", GetCommand().RemoteFilePath, RemoteFilePath);
        }
        if (FileNotFoundOption != GetCommand().FileNotFoundOption)
        {
            changeList.AddItem(GetCommand(), "FileNotFoundOption", GetCommand().FileNotFoundOption, FileNotFoundOption);
        }
    }

    public override void Apply()
    {
        CommandControl.Apply();

        GetCommand().RemoteFilePath = RemoteFilePath;
        GetCommand().FileNotFoundOption = this.FileNotFoundOption;
    }

    public override void Dispose()
    {
        CommandControl.Dispose();
    }

    private void OnRemoteChanged(object sender, EventArgs e)
    {
        ShowRemoteOption();
    }
    #endregion

    #region helpers

    /// <summary>
    /// Switches the path box's input mode according to whether CommandControl can connect; it runs
    /// again each time the remote settings change.
    /// </summary>
    private void ShowRemoteOption()
    {
        this.RemotePathBox.SetInputDateMode(CommandControl.CanConnect);
    }

    private TypifiedText RemoteFilePath
    {
        get
        {
            return this.RemotePathBox.TypifiedText;
        }
        set
        {
            // The value is shown together with the columns returned by GetDatasetInput.
            this.RemotePathBox.SetValueWithColumns(value, GetDatasetInput());
        }
    }

    private FileNotFoundOption FileNotFoundOption
    {
        get
        {
            return (FileNotFoundOption)this.CbxFileNotRound.SelectedIndex;
        }
        set
        {
            this.CbxFileNotRound.SelectedIndex = (int)value;
        }
    }
    #endregion
}
