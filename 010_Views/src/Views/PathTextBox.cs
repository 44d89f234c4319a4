using Morph.Wpf.Common.Utils;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Views;

/// <summary>
/// Text box for a file path that can be typed or picked with a dialog, and resolved against a
/// document path when it is relative.
/// </summary>
internal sealed class PathTextBox : TextBox
{
    private Border browseBorder;
    private Border indicatorBorder;
    private string fileFilter = ResourceStrings.ResolveString(548665861);
    private string documentPath = string.Empty;

    public PathTextBox()
    {
        Template = (ControlTemplate)FindResource(ResourceStrings.ResolveString(548575888));
    }

    public string GetFileFilter()
    {
        return fileFilter;
    }

    public void SetFileFilter(string value)
    {
        fileFilter = value;
    }

    /// <summary>
    /// If the Path is relative then this property specifies the file path (including name) which the Path property is relative
    /// to.
    /// </summary>
    public string GetDocumentPath()
    {
        return documentPath;
    }

    /// <summary>
    /// If the Path is relative then this property specifies the file path (including name) which the Path property is relative
    /// to.
    /// </summary>
    public void SetDocumentPath(string value)
    {
        documentPath = value;
    }

    public override void OnApplyTemplate()
    {
        browseBorder = (Border)GetTemplateChild(ResourceStrings.ResolveString(548575929));
        if (browseBorder != null)
        {
            browseBorder.MouseLeftButtonUp += OnBrowseBorderClick;
            browseBorder.ToolTip = ResourceStrings.ResolveString(548575256);
        }
        indicatorBorder = (Border)GetTemplateChild(ResourceStrings.ResolveString(548575811));
        if (indicatorBorder != null)
        {
            WpfUtil.SetVisibility(false, indicatorBorder);
        }

        base.OnApplyTemplate();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.F4 && !IsReadOnly)
        {
            Browse();
        }
        else if (e.Key == Key.Enter)
        {
            OnPathChanged(EventArgs.Empty);
        }

        base.OnKeyDown(e);
    }

    /// <summary>
    /// Shows the dialog box to select a file. If a file is selected, the path is set and PathChanged is raised.
    /// </summary>    
    public void Browse()
    {
        try
        {
            string path = GetPathText();

            // A relative path is only resolved when a document path is set, the text has no
            // invalid characters and neither path is UNC; otherwise the text is handed to the
            // dialog unchanged.
            if (!string.IsNullOrEmpty(GetDocumentPath()) && IsValidPath(path) && !Path.IsPathRooted(path)
                && Morph.CSContracts.Util.FileSystemUtil.PathIsUNC(path) == false
                && Morph.CSContracts.Util.FileSystemUtil.PathIsUNC(GetDocumentPath()) == false)
            {
                if (!path.StartsWith(ResourceStrings.ResolveString(548575564)))
                {
                    // Path.Combine keeps the relative part as it is, so the Uri is what collapses
                    // any parent segments into an absolute path.
                    Uri absoluteUri = new(Path.Combine(Path.GetDirectoryName(GetDocumentPath()), path));

                    // Special chars found in the file name/path cannot be directly added to the Text property in the correct
                    // form. They must be UnescapeDataString'ed to avoid their escaped representations (ie %20 instead of a
                    // space) being left in the path string.
                    path = Uri.UnescapeDataString(absoluteUri.AbsolutePath);
                    // Uri.AbsolutePath uses forward slashes, so they are turned back into Windows
                    // separators before the path is shown or passed on.
                    path = path.Replace(oldChar: '/', newChar: '\\');
                }
            }

            // A null result means the dialog was cancelled, and in that case the text and
            // PathChanged are left untouched.
            string selectedPath = FileDialogService.ShowFolderBrowser(GetFileFilter(), path, Window.GetWindow(this));

            if (selectedPath != null)
            {
                SetPathText(selectedPath);
                OnPathChanged(EventArgs.Empty);
            }
        }
        catch (Exception ex)
        {
            // Any failure while resolving or browsing is reported to the user instead of being
            // thrown out of a key or mouse handler.
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548604150) + ex.Message, this);
        }
    }

    public void RefreshTemplateVisibility()
    {
        // Applying the template first makes sure the named parts exist before they are looked up,
        // since this can be called before the control is loaded.
        _ = ApplyTemplate();

        var browse = GetTemplateChild(ResourceStrings.ResolveString(548575929)) as Border;
        if (browse != null)
        {
            WpfUtil.SetVisibility(visible: false, browse);
        }

        var indicator = GetTemplateChild(ResourceStrings.ResolveString(548575811)) as Border;
        if (indicator != null)
        {
            WpfUtil.SetVisibility(visible: false, indicator);
        }
    }

    public string GetPathText()
    {
        // Leading and trailing spaces are dropped, so the path checks and the dialog never see
        // them.
        return Text.Trim();
    }

    public void SetPathText(string value)
    {
        Text = value;
    }

    private bool IsValidPath(string path)
    {
        // Only invalid path characters are checked here; the existence of the file and the rules
        // for file names are not.
        return path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
    }

    /// <summary>
    /// Validates the path. If the path is empty, if required, a message is displayed. True is returned, if the path is valid.
    /// False, otherwise.
    /// </summary>
    public bool ValidatePath(bool required, Action onInvalid)
    {
        // The empty check runs first, so an empty optional path falls through to the character
        // check, which an empty string passes.
        if (required && string.IsNullOrEmpty(GetPathText()))
        {
            if (onInvalid != null)
            {
                // The callback runs before focus and the error dialog, so the caller can make the
                // box visible, for example by switching to its page, before it is focused.
                onInvalid();
            }

            _ = Focus();

            MessageDialogs.ShowError(ResourceStrings.ResolveString(548575289), this);
            return false;
        }
        else if (!IsValidPath(GetPathText()))
        {
            if (onInvalid != null)
            {
                onInvalid();
            }

            _ = Focus();

            MessageDialogs.ShowError(ResourceStrings.ResolveString(548577243), this);
            return false;
        }
        else
        {
            return true;
        }
    }

    public event EventHandler PathChanged;

    protected void OnPathChanged(EventArgs e)
    {
        PathChanged?.Invoke(this, e);
    }

    private void OnBrowseBorderClick(object sender, MouseButtonEventArgs e)
    {
        Browse();
    }

    public bool GetReadOnly()
    {
        return IsReadOnly;
    }

    public void SetReadOnly(bool readOnly)
    {
        IsReadOnly = readOnly;
        // The template parts are cached in OnApplyTemplate, which is why the template is applied
        // before they are shown or hidden.
        _ = ApplyTemplate();
        if (browseBorder != null)
        {
            WpfUtil.SetVisibility(!readOnly, browseBorder);
        }

        if (indicatorBorder != null)
        {
            WpfUtil.SetVisibility(!readOnly, indicatorBorder);
        }
    }

    /// <summary>
    /// Sets the fill color of the template's background border.
    /// </summary>
    public void SetBackgroundBrush(Brush brush)
    {
        _ = ApplyTemplate();

        var background = GetTemplateChild(ResourceStrings.ResolveString(548572697)) as Border;
        if (background != null)
        {
            background.Background = brush;
        }
    }
}
