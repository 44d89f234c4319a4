/*
 * Edits an upload file command's local path, remote folder and file-exists option. ShowProperties
 * copies the command's values into the controls, passing clones of the path values.
 * GetPropertyChanges compares each control with the command and records every difference with its
 * old and new value. Apply writes all three controls back to the command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Views;

sealed partial class OneDriveUploadPropertiesPage : OneDriveControlBase
{
    public OneDriveUploadPropertiesPage(OneDriveCommandUploadFile command) : base(command)
    {
        InitializeComponent();

        remoteFolderBox.HideListOption();

        // The picker's browse action calls BrowseForPath on the base class with the current path.
        remoteFolderBox.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936),
            path => BrowseForPath(path, false, false));

        existsOptionBox.SetEnumOptionsExcept<FileExistsOption>(null);
    }

    public OneDriveCommandUploadFile GetUploadCommand() => (OneDriveCommandUploadFile)GetCommand();

    public override void ShowProperties()
    {
        SetLocalPath(GetUploadCommand().LocalFilePath.Clone());
        SetRemoteFolder(GetUploadCommand().RemoteFolderPath.Clone());
        SetExistsOption(GetUploadCommand().FileExistsOption);
        // Re-syncs the remote folder box's input mode with whether a file browser is set.
        OnFileBrowserSet();
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
        // Each of the three checks is independent; every differing property adds one entry holding
        // the command's value first and the edited value second.
        if (!GetLocalPath().Equals(GetUploadCommand().LocalFilePath))
        {
            changes.AddItem(GetUploadCommand(), ResourceStrings.ResolveString(548544178), GetUploadCommand().LocalFilePath, GetLocalPath());
        }

        if (!GetRemoteFolder().Equals(GetUploadCommand().RemoteFolderPath))
        {
            changes.AddItem(GetUploadCommand(), ResourceStrings.ResolveString(548542528), GetUploadCommand().RemoteFolderPath, GetRemoteFolder());
        }

        if (GetExistsOption() != GetUploadCommand().FileExistsOption)
        {
            changes.AddItem(GetUploadCommand(), ResourceStrings.ResolveString(548602873), GetUploadCommand().FileExistsOption, GetExistsOption());
        }
    }

    /// <summary>
    /// Writes all three values whether or not they changed.
    /// </summary>
    public override void Apply()
    {
        GetUploadCommand().LocalFilePath = GetLocalPath();
        GetUploadCommand().RemoteFolderPath = GetRemoteFolder();
        GetUploadCommand().FileExistsOption = GetExistsOption();
    }

    public override void OnFileBrowserSet()
    {
        remoteFolderBox.SetInputDateMode(HasFileBrowser());
    }

    private TypifiedPath GetLocalPath() => localPathBox.TypifiedPath;

    private void SetLocalPath(TypifiedPath path) => localPathBox.SetTypifiedPathWithColumnNames(path, GetFirstInput());

    private TypifiedText GetRemoteFolder() => remoteFolderBox.TypifiedText;

    private void SetRemoteFolder(TypifiedText text) => remoteFolderBox.SetValueWithColumns(text, GetFirstInput());

    /// <summary>
    /// The cast maps the selected index straight to the enum value, so the box must list the
    /// options in enum order from zero; index 1 becomes the value 1.
    /// </summary>
    private FileExistsOption GetExistsOption() => (FileExistsOption)existsOptionBox.SelectedIndex;

    private void SetExistsOption(FileExistsOption option) => existsOptionBox.SelectedIndex = (int)option;
}
