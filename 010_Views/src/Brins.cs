/*
 * Keeps a process-wide list of recent strings and provides a base for Dropbox command editor
 * controls. The list is static, so every caller shares one ordered collection with the newest
 * entry last. The control base holds its command and an optional file browser and opens a file or
 * folder picker through that browser. It can also watch its content for changes and pass that
 * content to an action container for property setup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Dropbox;
using Morph.FileBrowser;

internal sealed class RecentStringList
{
    /// <summary>
    /// Shared by all callers, ordered oldest first and newest last.
    /// </summary>
    private static readonly List<string> items = new List<string>();

    public RecentStringList()
    {
    }

    public static void Add(string value)
    {
        // Re-adding an existing value moves it to the end instead of duplicating it, so the count
        // stays the same and no trim happens.
        if (items.Contains(value))
        {
            items.Remove(value);
        }
        items.Add(value);
        // Caps the list at 25 by dropping the oldest entry: adding a new value to 25 items makes
        // 26, then index 0 is removed.
        if (items.Count > 25)
        {
            items.RemoveAt(0);
        }
    }

    public static string Get(int index)
    {
        if (NumberUtil.IsBetween<int>(index, 0, Count() - 1, true, true))
        {
            return items[index];
        }
        // Out-of-range indexes, including any index on an empty list, give an empty string instead
        // of throwing.
        return string.Empty;
    }

    public static bool Remove(string value)
    {
        if (items.Contains(value))
        {
            items.Remove(value);
            return true;
        }
        return false;
    }

    public static void Clear()
    {
        items.Clear();
    }

    public static bool IsValidIndex(int index)
    {
        return Count() > 0 && NumberUtil.IsBetween<int>(index, 0, Count() - 1, true, true);
    }

    public static int Count()
    {
        return items.Count;
    }
}

internal abstract class DropboxCommandControlBase : UserControl
{
    private readonly DropboxCommandBase command;
    private DropboxFileBrowser fileBrowser;
    private AppControlWatcher watcher;
    private ActionContainer actionContainer;

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection changes);

    public abstract void Apply();

    protected DropboxCommandControlBase(DropboxCommandBase command)
    {
        this.command = command;
    }

    public DropboxCommandBase GetCommand()
    {
        return command;
    }

    public MetaDataset GetFirstInput()
    {
        return GetCommand()?.Action?.FirstInput;
    }

    public string ShowFileDialog(string path, bool allowFiles, bool selectFolder)
    {
        try
        {
            // Without a browser no dialog opens and null is returned, so callers must handle a
            // null path.
            if (fileBrowser != null)
            {
                fileBrowser.AllowFiles = allowFiles;
                return FileBrowserDialog.ShowDialog(fileBrowser, path, null, null, null, false, selectFolder, true, string.Empty, null);
            }
            return null;
        }
        catch (Exception ex)
        {
            // Clears any cursor override so the failure does not leave a busy cursor showing, then
            // reports the exception message after a resolved prefix.
            Mouse.OverrideCursor = null;
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548563135) + ex.Message, this);
            return null;
        }
    }

    public bool HasFileBrowser()
    {
        return fileBrowser != null;
    }

    public virtual void SetFileBrowser(DropboxFileBrowser browser)
    {
        fileBrowser = browser;
        // Subclasses react to the new browser through this hook, which runs after the field has
        // been updated.
        OnFileBrowserSet();
    }

    public virtual void OnFileBrowserSet()
    {
    }

    public DropboxCommandAction Action
    {
        get { return GetCommand().Action; }
    }

    public void StartWatching(Action<EventArgs> onChanged)
    {
        watcher = new AppControlWatcher(new object[] { Content }, onChanged, Array.Empty<string>());
        watcher.Attach();
    }

    public void StopWatching()
    {
        watcher?.Detach();
    }

    public ActionContainer GetActionContainer()
    {
        return actionContainer;
    }

    public void SetActionContainer(ActionContainer container)
    {
        actionContainer = container;
        actionContainer?.AutoInitializeProperties(Content);
    }
}
