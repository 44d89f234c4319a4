/*
 * Shows recently used project files as clickable items, either as a horizontal list or as a grid,
 * and opens a project when its button or image is clicked. LoadProjects turns a list of paths into
 * items. It reuses cached items whose file time and favorite flag are unchanged, and reads the
 * thumbnail and note of the rest from disk. The control's Content switches between the scrolling
 * item host and a plain message text when there are no paths. The image hover handlers share one
 * tooltip to show a project's note.
 */
namespace Editors;

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

internal sealed partial class RecentProjectsView : UserControl
{
    /// <summary>
    /// Keyed by the lower-cased path, so paths that differ only in case share one entry. The tuple
    /// holds the last write time seen, the favorite flag seen and the item built for them.
    /// </summary>
    private Dictionary<string, Tuple<DateTime?, bool, RecentProjectItem>> projectCache = new Dictionary<string, Tuple<DateTime?, bool, RecentProjectItem>>();

    private Brush textBrush;

    private ImageSource projectIcon;

    private ImageSource favoriteIcon;

    private ImageSource missingThumbnail;

    /// <summary>
    /// Shown instead of the list when LoadProjects gets a null or empty list. SetEmptyMessage
    /// changes it, and the next empty load copies it into emptyMessageText.
    /// </summary>
    private string emptyMessage = Localizer.Localize("No projects exist in this folder");

    private TextBlock emptyMessageText;

    private ItemLayout itemLayout;

    private DataTemplate itemTemplate;

    private ToolTip noteToolTip;

    private TextBlock noteText;

    private ContextMenu itemContextMenu;

    /// <summary>
    /// Set to true at the end of every LoadProjects call, whether or not any paths were given;
    /// nothing here sets it back to false.
    /// </summary>
    private bool listReady;

    public RecentProjectsView()
    {
        InitializeComponent();
        emptyMessageText = ControlFactory.CreateTextBlock(GetEmptyMessage(), new Thickness(25.0, 10.0, 10.0, 10.0),
            HorizontalAlignment.Left, VerticalAlignment.Top, true, false, false, null, null);
        textBrush = (Brush)FindResource(StringTable.Get(977445702));
        projectIcon = Global.GetImageSource(StringTable.Get(977441936));
        favoriteIcon = Global.GetImageSource(StringTable.Get(977337154));
        missingThumbnail = Global.GetImageSource(StringTable.Get(977337143));
        // Starts in list layout. This has to come after InitializeComponent, since SetLayout
        // writes to itemsControl and scrollHost.
        SetLayout(ItemLayout.List);
        noteText = ControlFactory.CreateTextBlock(GetEmptyMessage(), new Thickness(0.0),
            HorizontalAlignment.Stretch, VerticalAlignment.Stretch, true, true, false, null, null);
        noteText.MaxHeight = 200.0;
        noteText.MaxWidth = 330.0;
        // One tooltip and one text block are shared by all item images; the mouse handlers attach
        // it to the hovered image and detach it again.
        noteToolTip = new ToolTip
        {
            Placement = PlacementMode.Mouse,
            Content = noteText
        };
    }

    public ContextMenu ItemContextMenu
    {
        get
        {
            return itemContextMenu;
        }
        set
        {
            itemContextMenu = value;
        }
    }

    public string GetEmptyMessage()
    {
        return emptyMessage;
    }

    public void SetEmptyMessage(string message)
    {
        emptyMessage = message;
    }

    public bool IsListReady()
    {
        return listReady;
    }

    private void SetListReady(bool ready)
    {
        listReady = ready;
    }

    public void LoadProjects(List<string> paths)
    {
        if (!CollectionUtil.IsListNullOrEmpty(paths))
        {
            List<RecentProjectItem> list = new List<RecentProjectItem>();
            foreach (string path in paths)
            {
                DateTime? dateTime = null;
                // An invalid path makes FileInfo throw, and the time then stays null, which still
                // compares equal to a cached null time.
                try
                {
                    FileInfo fileInfo = new FileInfo(path);
                    dateTime = fileInfo.LastWriteTime;
                }
                catch
                {
                }

                bool isFavorite = Global.FavoriteProjectsManager.IsFavorite(path);
                string key = path.ToLower();
                if (projectCache.ContainsKey(key))
                {
                    // An item is reused only when both the write time and the favorite flag match.
                    // For example, marking a project as favorite forces a new item with the
                    // favorite icon and a fresh thumbnail read.
                    if (projectCache[key].Item1 == dateTime && projectCache[key].Item2 == isFavorite)
                    {
                        list.Add(projectCache[key].Item3);
                        continue;
                    }
                }

                var item = new RecentProjectItem(isFavorite ? favoriteIcon : projectIcon, Path.GetFileNameWithoutExtension(path), path, isFavorite);
                item.PrepareTitle(300.0, FontFamily, FontSize, textBrush);
                list.Add(item);
                LoadThumbnailAndNote(path, item);
                // Replaces any stale entry for the same key, so the cache keeps one item per path.
                projectCache[key] = new Tuple<DateTime?, bool, RecentProjectItem>(dateTime, isFavorite, item);
            }

            itemsControl.ItemsSource = list;
            // Swaps the control's content to the scrolling host, since an earlier empty load may
            // have left the message text there.
            Content = scrollHost;
        }
        else
        {
            emptyMessageText.Text = GetEmptyMessage();
            Content = emptyMessageText;
        }

        SetListReady(true);
    }

    public ItemLayout GetLayout()
    {
        return itemLayout;
    }

    public void SetLayout(ItemLayout layout)
    {
        itemLayout = layout;
        // A custom template from SetItemTemplate is used only in the single-cell grid layout;
        // every other case falls back to the named resources.
        if (itemLayout == ItemLayout.GridSingleCell && GetItemTemplate() != null)
        {
            itemsControl.ItemTemplate = GetItemTemplate();
        }
        else
        {
            itemsControl.ItemTemplate = (DataTemplate)FindResource((itemLayout == ItemLayout.List) ? "ListItemTemplate" : "GridItemTemplate");
        }

        itemsControl.ItemsPanel = (ItemsPanelTemplate)FindResource((itemLayout == ItemLayout.List) ? "HorizontalItemsPanelTemplate" : "VerticalItemsPanelTemplate");
        // List layout scrolls only horizontally and single-cell grid only vertically; any other
        // grid layout has both scroll bars disabled.
        scrollHost.HorizontalScrollBarVisibility = ((itemLayout == ItemLayout.List) ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled);
        scrollHost.VerticalScrollBarVisibility = ((itemLayout == ItemLayout.GridSingleCell) ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled);
    }

    public DataTemplate GetItemTemplate()
    {
        return itemTemplate;
    }

    public void SetItemTemplate(DataTemplate template)
    {
        itemTemplate = template;
        // In other layouts the template is only stored, and SetLayout applies it if the layout
        // later becomes the single-cell grid. A null template restores the grid resource.
        if (itemLayout == ItemLayout.GridSingleCell)
        {
            if (itemTemplate != null)
            {
                itemsControl.ItemTemplate = itemTemplate;
            }
            else
            {
                itemsControl.ItemTemplate = (DataTemplate)FindResource("GridItemTemplate");
            }
        }
    }

    private void OnProjectButtonClick(object sender, RoutedEventArgs e)
    {
        OpenProject(GetProjectPath(sender));
    }

    private void OnImageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        OpenProject(GetProjectPath(sender));
        e.Handled = true;
    }

    private void OnImageMouseEnter(object sender, MouseEventArgs e)
    {
        Image image = (Image)sender;
        RecentProjectItem tag = (RecentProjectItem)image.Tag;
        // The ToolTip check avoids rewriting the shared text while the tooltip is already attached
        // to this image.
        if (!string.IsNullOrEmpty(tag.Note) && image.ToolTip == null)
        {
            noteText.Text = tag.Note;
            image.ToolTip = noteToolTip;
        }
    }

    private void OnImageMouseLeave(object sender, MouseEventArgs e)
    {
        ((Image)sender).ToolTip = null;
    }

    /// <summary>
    /// Any exception, or a file that no longer exists, leaves the item with the missing-thumbnail
    /// image; the note is set only when the project file is read.
    /// </summary>
    private void LoadThumbnailAndNote(string path, RecentProjectItem item)
    {
        try
        {
            if (File.Exists(path))
            {
                Project project = new Project();
                project.ReadNoteAndThumbnail(path);
                object thumbnail = project.Thumbnail;
                item.Thumbnail = ((thumbnail != null) ? project.Thumbnail : missingThumbnail);
                item.Note = project.StartModule?.Note;
            }
            else
            {
                item.Thumbnail = missingThumbnail;
            }
        }
        catch
        {
            item.Thumbnail = missingThumbnail;
        }
    }

    public string GetProjectPath(object element)
    {
        // The click handlers rely on each item element carrying its RecentProjectItem in Tag.
        return ((RecentProjectItem)((FrameworkElement)element).Tag).FullPath;
    }

    public void OpenProject(string path)
    {
        Global.WorkflowAppControl.LoadProject(path, true);
    }
}
