/*
 * Lets the user enter or pick a file or folder path, with a template that supplies a clickable
 * text border and an icon border. Clicking the text border, or pressing F4 while editable, opens a
 * folder browser dialog. A relative path is first resolved against the base path's directory so
 * the dialog starts there. Choosing a path or pressing Delete raises the changed notice to
 * handlers added through AddChangeHandler. Methods that touch template parts call ApplyTemplate
 * first so the parts exist.
 */
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#nullable enable


namespace App.Controls;

internal sealed class PathTextBox : TextBox
{
    private Border? textBorder;
    private Border? iconBorder;
    private EventHandler? changed;
    /// <summary>
    /// Passed to the folder browser dialog in Browse.
    /// </summary>
    private string browseFilter = "Select a file or folder";
    /// <summary>
    /// When non-empty, Browse resolves a relative typed path against this path's directory; when
    /// empty, the typed text goes to the dialog unchanged.
    /// </summary>
    private string basePath = string.Empty;

    public PathTextBox()
    {
        // FindResource throws if the key cannot be found from this control, so the template
        // resource must be in scope at construction.
        Template = (ControlTemplate)FindResource("_300_TextBoxWithDragDropTemplate");
    }
    public string GetBrowseFilter()
    {
        return browseFilter;
    }

    public void SetBrowseFilter(string value)
    {
        browseFilter = value;
    }

    public string GetBasePath()
    {
        return basePath;
    }

    public void SetBasePath(string value)
    {
        basePath = value;
    }

    public override void OnApplyTemplate()
    {
        // The fields stay null if the template lacks these parts. The icon border starts hidden
        // and is shown only by SetReadOnly(false).
        textBorder = (Border?)GetTemplateChild("_328_textBorder");
        if (textBorder != null)
        {
            textBorder.MouseLeftButtonUp += TextBorder_MouseLeftButtonUp;
            textBorder.ToolTip = "Left click here to choose a new source file path.";
        }
        iconBorder = (Border?)GetTemplateChild("_329_iconBorder");
        if (iconBorder != null)
        {
            WpfUtil.SetVisibility(false, iconBorder);
        }
        base.OnApplyTemplate();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {

        // F4 opens the browser only when editable, and the key still reaches the base handler
        // afterwards.
        if (e.Key == Key.F4 && !IsReadOnly)
        {
            Browse();
        }
        else if (e.Key == Key.Delete)
        {
            // Delete raises the change notice after the base handler has removed the text.
            base.OnKeyDown(e);
            OnChanged(EventArgs.Empty);
            return;
        }
        base.OnKeyDown(e);
    }

    public void Browse()
    {
        try
        {
            string selectedPath1 = GetPathText(); //can be a file, directory, or empty
            var fileOnlyFilter = !string.IsNullOrEmpty(GetBasePath());
            // Resolution runs only with a base path and a relative, non-UNC path made of valid
            // characters that does not start with a backslash.
            if (fileOnlyFilter
                && (
                    IsValidPath(selectedPath1)
                    )
                && !Path.IsPathRooted(selectedPath1)
                && !FileSystemUtil.PathIsUNC(selectedPath1)
                && !FileSystemUtil.PathIsUNC(GetBasePath())
                && !selectedPath1.StartsWith("\\")
                )
            {
                // Uri collapses dot segments. For example, base C:\proj\a.cfg with text ..\data
                // gives C:\proj\..\data, then C:\data once unescaped and turned back to
                // backslashes.
                Uri uri = new(Path.Combine(Path.GetDirectoryName(GetBasePath()), selectedPath1));
                selectedPath1 = Uri.UnescapeDataString(uri.AbsolutePath);
                selectedPath1 = selectedPath1.Replace('/', '\\');
            }
            string? selectedPath2 = Morph.Wpf.Common.Services.FileDialog.ShowFolderBrowserDialog(GetBrowseFilter(), selectedPath1, Window.GetWindow(this));
            // Only a non-null result replaces the text and raises the changed notice.
            if (selectedPath2 != null)
            {
                SetPathText(selectedPath2);
                OnChanged(EventArgs.Empty);
            }
        }
        catch (Exception ex)
        {
            // Any exception from path resolution or the dialog is shown as an error instead of
            // propagating.
            MessageDialogs.ShowError("Error selecting source folder. " + ex.Message, this);
        }
    }

    public void HideTemplateBorders()
    {
        ApplyTemplate();
        // Looks the parts up afresh rather than relying on the fields.
        Border? border = (Border?)GetTemplateChild("_328_textBorder");
        if (border != null)
        {
            WpfUtil.SetVisibility(false, border);
        }

        Border? border2 = (Border?)GetTemplateChild("_329_iconBorder");
        if (border2 != null)
        {
            WpfUtil.SetVisibility(false, border2);
        }
    }

    public string GetPathText()
    {
        // Browse and ValidateInput see the trimmed text, while Text itself keeps any surrounding
        // spaces.
        return Text.Trim();
    }

    public void SetPathText(string value)
    {
        Text = value;
    }


    private bool IsValidPath(string path)
    {
        // This checks characters only, so empty text passes; ValidateInput tests emptiness
        // separately.
        return path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
    }

    public bool ValidateInput(bool required, Action? onInvalid)
    {
        // Stops at the first failed check, calling onInvalid before focusing and showing the
        // message.
        if (required && string.IsNullOrEmpty(GetPathText()))
        {
            onInvalid?.Invoke();
            Focus();
            MessageDialogs.ShowError("Please enter a file path.", this);
            return false;
        }

        if (!IsValidPath(GetPathText()))
        {
            onInvalid?.Invoke();
            Focus();
            MessageDialogs.ShowError("Please enter a valid file path.", this);
            return false;
        }
        return true;
    }

    public bool GetIsReadOnly()
    {
        return IsReadOnly;
    }

    public void SetReadOnly(bool value)
    {
        IsReadOnly = value;
        // Borders show only while editable, so read-only mode hides the click target and the icon.
        ApplyTemplate();
        if (textBorder != null)
        {
            WpfUtil.SetVisibility(!value, textBorder);
        }

        if (iconBorder != null)
        {
            WpfUtil.SetVisibility(!value, iconBorder);
        }
    }

    public void SetBackground(Brush value)
    {
        ApplyTemplate();
        // Nothing happens if the template has no Border by this name.
        if (GetTemplateChild("_1023_filePathBorder") is Border border)
        {
            border.Background = value;
        }
    }

    public void AddChangeHandler(EventHandler handler)
    {
        EventHandler? eventHandler;
        // Lock-free add: combine with the current list, then retry if another thread replaced the
        // field between the read and CompareExchange.
        EventHandler? eventHandler2 = changed;
        do
        {
            eventHandler = eventHandler2;
            var eventHandler3 = (EventHandler)Delegate.Combine(eventHandler, handler);
            eventHandler2 = System.Threading.Interlocked.CompareExchange(ref changed, eventHandler3, eventHandler);
        }
        while (eventHandler2 != eventHandler);
    }

    public void RemoveChangeHandler(EventHandler handler)
    {
        EventHandler? eventHandler;
        EventHandler? eventHandler2 = changed;
        do
        {
            eventHandler = eventHandler2;
            // Removing the last handler leaves null, which OnChanged treats as nothing to call.
            var eventHandler3 = (EventHandler?)Delegate.Remove(eventHandler, handler);
            eventHandler2 = System.Threading.Interlocked.CompareExchange(ref changed, eventHandler3, eventHandler);
        }
        while (eventHandler2 != eventHandler);
    }

    protected void OnChanged(EventArgs e)
    {
        // The field is read once, so a concurrent removal cannot null it between the check and the
        // call.
        changed?.Invoke(this, e);
    }

    private void TextBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Unlike F4, this path does not check IsReadOnly; read-only mode hides this border
        // instead.
        Browse();
    }
}
