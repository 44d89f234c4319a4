using System;
using System.IO;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Morph.Controls;

/// <summary>
/// Edits a folder <see cref="TypifiedPath"/> (see <see cref="TypifiedPathControlBase"/>); the browse button opens the
/// folder dialog. A folder picked inside the project's folder is stored relative to ProjectFilePath.
/// </summary>
public class TypifiedFolderPathControl : TypifiedPathControlBase
    {
    #region -- Cons

    public TypifiedFolderPathControl() : base(0)
        {
        }

    #endregion

    #region -- TypifiedPathControlBase

    protected override bool IsFolder => true;

    protected override string InvalidPathMessage => "Please enter a valid folder name.";

    protected override void Browse()
        {
        // A relative folder opens the dialog at its place below the project's folder.
        string initialPath = _txtPath.Text.Trim();
        if (initialPath.Length > 0 && !Path.IsPathRooted(initialPath) && !initialPath.StartsWith("//") && !string.IsNullOrEmpty(ProjectFilePath)) {
            try {
                initialPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ProjectFilePath), initialPath));
                }
            catch (Exception) {
                // The dialog opens at its default place.
                }
            }
        string folder = FileDialogHelper.ShowFolderBrowserDialog("Select folder", initialPath, Window.GetWindow(this));
        if (!string.IsNullOrEmpty(folder)) {
            _txtPath.Text = RelativePathHelper.ConvertToRelativePathIfInProjectDirectory(folder, ProjectFilePath); // raises ValueChanged
            }
        }

    #endregion
    }
