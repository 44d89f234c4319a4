/*
 * Lists recently opened project files with icon, name, path, note and complexity, or shows an
 * empty-message text block when there are none. LoadFiles builds one item per path. It reuses a
 * cached item when the file's last write time and favourite flag are unchanged, and reads the note
 * and complexity from the project file only for new or changed entries. Clicking an item or its
 * button opens the project through the application's workflow control, using the item stored in
 * the clicked element's Tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using RecentFileItem = SearchResultItem;

namespace Views
{
    internal sealed partial class RecentFilesView : UserControl
    {
        private readonly Brush _textBrush;
        private readonly ImageSource _projectImage;
        private readonly ImageSource _favoriteImage;
        private readonly TextBlock _emptyMessageBlock;
        /// <summary>
        /// Keyed by lower-cased path. The tuple holds the last write time seen, the favourite flag
        /// and the item built for them.
        /// </summary>
        private readonly Dictionary<string, Tuple<DateTime?, bool, RecentFileItem>> _cache = new Dictionary<string, Tuple<DateTime?, bool, RecentFileItem>>();
        private ContextMenu _itemContextMenu;
        /// <summary>
        /// The message is localized once at construction, and SetEmptyMessage takes effect at the
        /// next LoadFiles.
        /// </summary>
        private string _emptyMessage = Localizer.Localize(ResourceStrings.Get(-1197523240));
        private bool _loaded;

        public RecentFilesView()
        {
            InitializeComponent();
            // Created with the message current at construction. LoadFiles rewrites its text each
            // time it is shown.
            _emptyMessageBlock = ControlFactory.CreateTextBlock(GetEmptyMessage(), new Thickness(25, 10, 10, 10), HorizontalAlignment.Left, VerticalAlignment.Top, true, false, false, null, null);
            _textBrush = (Brush)FindResource(ResourceStrings.Get(-1197693845));
            _projectImage = Morph.Global.GetImageSource(ResourceStrings.Get(-1197689595));
            _favoriteImage = Morph.Global.GetImageSource(ResourceStrings.Get(-1197523270));
        }

        public ContextMenu ItemContextMenu
        {
            get => _itemContextMenu;
            set => _itemContextMenu = value;
        }

        public string GetEmptyMessage()
        {
            return _emptyMessage;
        }

        public void SetEmptyMessage(string value)
        {
            _emptyMessage = value;
        }

        public bool GetLoaded()
        {
            return _loaded;
        }

        private void SetLoaded(bool value)
        {
            _loaded = value;
        }

        public void LoadFiles(List<string> files)
        {
            // A null or empty list switches Content to the message block. Either way, the view is
            // marked as loaded at the end.
            if (!CollectionUtil.IsListNullOrEmpty(files))
            {
                var items = new List<RecentFileItem>();
                foreach (var file in files)
                {
                    DateTime? lastWriteTime = null;
                    // If reading the file info throws, lastWriteTime stays null and is compared as
                    // null against the cache.
                    try
                    {
                        var fileInfo = new FileInfo(file);
                        lastWriteTime = fileInfo.LastWriteTime;
                    }
                    catch
                    {
                    }

                    var isFavorite = Morph.Global.FavoriteProjectsManager.IsFavorite(file);
                    // Lower-casing makes the cache ignore letter case, so two spellings of one
                    // path that differ only in case share an entry.
                    var key = file.ToLower();
                    if (_cache.ContainsKey(key))
                    {
                        // Example: a file cached with write time T and favourite false is reused
                        // only if it still has T and is still not a favourite. Marking it as a
                        // favourite rebuilds the item with the favourite icon.
                        if (_cache[key].Item1 == lastWriteTime && _cache[key].Item2 == isFavorite)
                        {
                            items.Add(_cache[key].Item3);
                            continue;
                        }
                    }

                    var item = new RecentFileItem(isFavorite ? _favoriteImage : _projectImage, Path.GetFileNameWithoutExtension(file), file, isFavorite);
                    // 300 is the width passed to UpdateLocation for the item layout.
                    item.UpdateLocation(300, FontFamily, FontSize, _textBrush);
                    items.Add(item);
                    // Runs after the item is added to the list but before it is cached.
                    LoadProjectInfo(file, item);
                    _cache[key] = new Tuple<DateTime?, bool, RecentFileItem>(lastWriteTime, isFavorite, item);
                }

                itemsList.ItemsSource = items;
                // scrollHost comes from markup and replaces the message block if that was showing.
                Content = scrollHost;
            }
            else
            {
                _emptyMessageBlock.Text = GetEmptyMessage();
                Content = _emptyMessageBlock;
            }

            SetLoaded(true);
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            OpenProject(GetFullPath(sender));
        }

        private void OnItemButtonClick(object sender, RoutedEventArgs e)
        {
            OpenProject(GetFullPath(sender));
        }

        private void LoadProjectInfo(string path, RecentFileItem item)
        {
            try
            {
                // Only an existing file is opened to read its note and complexity. A missing file
                // or any exception leaves an empty note, and SetComplexity is not called.
                if (File.Exists(path))
                {
                    var project = new Project();
                    project.ReadNoteAndComplexity(path);
                    // A project without a start module gets a null note.
                    item.Note = project.StartModule?.Note;
                    item.SetComplexity(project.ComplexityLevel);
                }
                else
                {
                    item.Note = string.Empty;
                }
            }
            catch
            {
                item.Note = string.Empty;
            }
        }

        public void OpenProject(string path)
        {
            Morph.Global.WorkflowAppControl.LoadProject(path, true);
        }

        public string GetFullPath(object sender)
        {
            // The sender must be a FrameworkElement whose Tag is a RecentFileItem. Anything else
            // makes the casts throw.
            return ((RecentFileItem)((FrameworkElement)sender).Tag).FullPath;
        }

        public DataTemplate GetItemTemplate()
        {
            return itemsList.ItemTemplate;
        }

        public void SetItemTemplate(DataTemplate template)
        {
            itemsList.ItemTemplate = template;
        }
    }
}
