/*
 * A path input with a source selector. Before LoadItems runs, index 0 is the custom-path option.
 * LoadItems prepends a default entry once, making index 0 the default, index 1 custom and later
 * entries other sources. The path box is hidden for the default source and is editable only for
 * the custom source. Custom and other-source paths are remembered separately and swapped into the
 * box when the selection changes.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Interaction logic for PathPickerControl.xaml
/// </summary>
sealed partial class PathPickerControl : UserControl
{
    private bool _initialized = false;

    private string _textFilePath = string.Empty;
    private string _copyFilePath = string.Empty;

    public PathPickerControl()
    {
        InitializeComponent();

        UpdateMode();
    }

    internal void LoadItems()
    {
        // Running twice would prepend a second default option.
        if (_initialized) return;

        _initialized = true;

        SourceSelector.SetOptions([ResourceStrings.ResolveString(548658171), .. SourceSelector.GetOptions()]);
        SourceSelector.SelectedIndex = 0;
        SourceSelector.ApplyAllProperties(0);
        UpdateMode();
    }

    private void SourceSelector_SelectionChanged(object sender, StringEventArgs e)
    {
        if (IsCustomSourceSelected())
        {
            SetPathText(_textFilePath);
        }
        else if (!IsDefaultSourceSelected())
        {
            SetPathText(_copyFilePath);
        }

        UpdateMode();
    }

    private void PathBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (IsCustomSourceSelected())
        {
            _textFilePath = GetPathText();
        }
        else if (!IsDefaultSourceSelected())
        {
            _copyFilePath = GetPathText();
        }
    }

    private void BrowseButton_Click(object sender, RoutedEventArgs e)
    {
        BrowsePath();
    }

    internal bool IsDefaultSourceSelected()
    {
        return _initialized && SourceSelector.SelectedIndex == 0;
    }

    internal bool IsCustomSourceSelected()
    {
        // Example: before LoadItems index 0 means custom; after it index 0 means default and index
        // 1 means custom.
        return SourceSelector.SelectedIndex == (_initialized ? 1 : 0);
    }

    internal string GetPathText()
    {
        return PathBox.Text.Trim();
    }

    internal void SetPathText(string path)
    {
        PathBox.Text = path;
    }

    private void UpdateMode()
    {
        WpfUtil.SetVisibility(!IsDefaultSourceSelected(), PathBox, BrowseButton);
        // Non-custom sources can only be filled through the browse button.
        PathBox.IsReadOnly = !IsCustomSourceSelected();
    }

    private async void BrowsePath()
    {
        string path;

        if (IsCustomSourceSelected())
        {
            // Custom paths use a local open-file dialog and resolve shortcuts to their targets;
            // other sources use the server file browser instead.
            path = FileDialogService.ShowOpenFile(ResourceStrings.ResolveString(548667144), ResourceStrings.ResolveString(548609004), ResourceStrings.ResolveString(548652078), GetPathText(), true, Window.GetWindow(this));
            if (!string.IsNullOrEmpty(path))
            {
                path = ShortcutHelper.ResolveShortcut(path);
            }
        }
        else
        {
            path = await FileBrowserLauncher.BrowseServerFileAsync(GetPathText(), Window.GetWindow(this));
        }

        if (!string.IsNullOrEmpty(path))
        {
            SetPathText(path);
        }
    }

    public bool IsValid()
    {
        // The default source needs no path, so it is valid without checking the box.
        return IsDefaultSourceSelected() || PathBox.ValidateInput(ResourceStrings.ResolveString(548649332), false, null, false);
    }
}
