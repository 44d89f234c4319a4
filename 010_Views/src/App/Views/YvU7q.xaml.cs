/*
 * Builds a start page with three item sections (recent projects, favorites, examples), a news area
 * and a drop target, and defines ImageTextItem, an item control that places an icon and a text
 * label in a grid. The constructor applies the view modes saved in AppShell settings to the three
 * lists. Each later change in the view mode selector is applied to the visible section, and then
 * all three modes are written back to settings. Dragging one file over the page shows an adorner
 * preview and sets the drag effect; dropping passes the path, after shortcut resolution, to the
 * shell. License and catalog events all route to one method that shows or hides the examples tab.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Morph.CSContracts.Util;

namespace App.Views
{
    //--------------------
    internal sealed partial class StartPageView : UserControl
    //--------------------
    {
        // adornment used to preview dragging of a shortcut
        private DropPreviewAdorner dropPreview = null;

        //--------------------
        public StartPageView()
        //--------------------
        {
            // InitializeComponent must run first: it creates the named XAML elements
            // (viewModeSelector, newsIcon and the section views) that every call below uses.
            InitializeComponent();

            // Registers two quick buttons on the view mode selector by key, each with two images
            // loaded by name; the remaining arguments are null, false or Horizontal.
            viewModeSelector.AddQuickButton("PackageUpdateAvailable", ImageLoader.Load("UpdateAvailable_Toolbar2"), null, ImageLoader.Load("UpdateAvailable_Toolbar2_Desc"), null, null, false, Orientation.Horizontal, null);
            viewModeSelector.AddQuickButton("PackageVersionWarning", ImageLoader.Load("VersionWarning_Toolbar"), null, ImageLoader.Load("VersionWarning_Toolbar_Desc"), null, null, false, Orientation.Horizontal, null);

            // Saved view modes are applied here, before any selection handler runs, so those
            // handlers read restored modes; UpdateNewsIcon(false) then shows the resting icon that
            // matches the EnableNews setting.
            LoadViewModes();
            UpdateNewsIcon(false);

            // Application-wide handlers are registered only at run time, not when the control is
            // hosted by the XAML designer.
            if (!Morph.CSContracts.Util.WpfUtil.IsDesignMode())
            {
                // The license handler and all three catalog handlers (recent files, favorites,
                // examples) end in UpdateExamplesTabVisibility.
                LicenseEvents.AddStateChangedHandler(OnLicenseStateChanged);
                ConnectorCatalog.AddRecentFilesChangedHandler(OnCatalogChanged);
                ConnectorCatalog.AddFavoritesChangedHandler(OnCatalogChanged);
                ConnectorCatalog.AddExamplesChangedHandler(OnCatalogChanged);
            }
        }

        //--------------------
        public async void RefreshAsync()
        //--------------------
        {
            // Tab visibility is updated before the sections are selected, so the examples tab
            // already matches the license state when the page reappears.
            this.UpdateExamplesTabVisibility();

            recentSelector.SelectIndex(0);
            // Section indexes follow SectionSelector_SelectionChanged, where 0 is recent projects
            // and 2 is examples; if the data service reports unavailable, the page opens on
            // examples instead of recent projects.
            sectionSelector.SelectIndex(AppShell.GetDataService().IsAvailable() ? 0 : 2);

            this.LoadNews();

            // Everything above runs synchronously; only the example loading is awaited, and
            // because the method is async void its callers cannot wait for that step.
            await exampleLoader.LoadAsync();
        }

        //--------------------
        public void LoadNews()
        //--------------------
        {
            // News items are loaded on demand through the news feed control; RefreshAsync calls
            // this on every refresh.
            newsFeed.LoadItems();
        }

        //--------------------
        private void OnLicenseStateChanged(object sender, EventArgs e)
        //--------------------
        {
            // A license change can show or hide the examples tab.
            UpdateExamplesTabVisibility();
        }

        //--------------------
        private void OnCatalogChanged(object sender, EventArgs e)
        //--------------------
        {
            // One handler serves the recent files, favorites and examples change events; each of
            // them only re-evaluates examples tab visibility.
            UpdateExamplesTabVisibility();
        }

        //--------------------
        private void NewProject_Click(object sender, RoutedEventArgs e)
        //--------------------
        {
            AppShell.GetInstance().MCOpenNewProject(true);
        }

        //--------------------
        private void OpenProject_Click(object sender, RoutedEventArgs e)
        //--------------------
        {
            AppShell.GetInstance().MCOpenExistingProject();
        }

        //--------------------
        private void OpenExample_Click(object sender, RoutedEventArgs e)
        //--------------------
        {
            AppShell.GetInstance().MCOpenExampleProject();
        }

        //--------------------
        private void UpdateExamplesTabVisibility()
        //--------------------
        {
            // Only the exact state LicenseState.Licensed shows the examples tab; every other state
            // hides it, whatever the catalog contains.
            WpfUtil.SetVisibility(LicenseEvents.GetState() == LicenseState.Licensed, this.examplesTab);
        }

        //--------------------
        public void ShowNewsItem(NewsItem item)
        //--------------------
        {
            // The VisitedNews setting is passed along with the item being shown.
            newsList.ShowItem(item, AppShell.GetSettings().VisitedNews);
        }

        //--------------------
        private void OpenWindow_Click(object sender, RoutedEventArgs e)
        //--------------------
        {
            WindowManager.ShowMainWindow(null);
        }

        //--------------------
        private void RecentSelector_SelectionChanged(object sender, EventArgs e)
        //--------------------
        {
            // Index 0 shows the empty panel and index 1 the items panel; any other index hides
            // both.
            WpfUtil.SetVisibility(recentSelector.GetSelectedIndex() == 0, recentEmptyPanel);
            WpfUtil.SetVisibility(recentSelector.GetSelectedIndex() == 1, recentItemsPanel);
            // The items panel is filled lazily, the first time index 1 is chosen while the panel
            // is empty; later selections reuse its items.
            if (recentSelector.GetSelectedIndex() == 1 && !recentItemsPanel.HasItems())
            {
                recentItemsPanel.Fill(ActionImageProvider.GetImages());
            }
        }

        //--------------------
        public void RefreshFeeds()
        //--------------------
        {
            Refresher.RefreshAll();
        }

        //--------------------
        private void SectionSelector_SelectionChanged(object sender, EventArgs e)
        //--------------------
        {
            // Exactly one of the three section views is visible for indexes 0 to 2; any other
            // index hides all three.
            WpfUtil.SetVisibility(sectionSelector.GetSelectedIndex() == 0, recentProjectsView);
            WpfUtil.SetVisibility(sectionSelector.GetSelectedIndex() == 1, favoritesView);
            WpfUtil.SetVisibility(sectionSelector.GetSelectedIndex() == 2, examplesView);

            // For the chosen section, items load on first display only, while the view is empty.
            // The mode selector is then synced to that view's current mode: a view in the mode
            // whose enum value is 1 selects entry 1.
            if (sectionSelector.GetSelectedIndex() == 0)
            {
                if (!recentProjectsView.HasItems())
                {
                    recentProjectsView.LoadItems();
                }
                viewModeSelector.SelectIndex((int)GetRecentProjectsViewMode());
            }
            else if (sectionSelector.GetSelectedIndex() == 1)
            {
                if (!favoritesView.HasItems())
                {
                    favoritesView.LoadItems();
                }
                viewModeSelector.SelectIndex((int)GetFavoritesViewMode());
            }
            else if (sectionSelector.GetSelectedIndex() == 2)
            {
                if (!examplesView.HasItems())
                {
                    examplesView.LoadItems();
                }
                viewModeSelector.SelectIndex((int)GetExamplesViewMode());
            }
        }

        //--------------------
        private void ViewModeSelector_SelectionChanged(object sender, EventArgs e)
        //--------------------
        {
            ListViewMode mode = (ListViewMode)viewModeSelector.GetSelectedIndex();
            // Only the view of the currently selected section receives the new mode; the other two
            // keep theirs.
            if (sectionSelector.GetSelectedIndex() == 0)
            {
                recentProjectsView.SetViewMode(mode);
            }
            else if (sectionSelector.GetSelectedIndex() == 1)
            {
                favoritesView.SetViewMode(mode);
            }
            else if (sectionSelector.GetSelectedIndex() == 2)
            {
                examplesView.SetViewMode(mode);
            }
            // All three modes are saved, not just the one that changed, so settings always mirror
            // the current state of the views.
            SaveViewModes();
        }

        //--------------------
        public ListViewMode GetRecentProjectsViewMode()
        //--------------------
        {
            // These getter/setter pairs are what LoadViewModes and SaveViewModes use to move modes
            // between settings and the three views.
            return recentProjectsView.GetViewMode();
        }

        //--------------------
        public void SetRecentProjectsViewMode(ListViewMode mode)
        //--------------------
        {
            recentProjectsView.SetViewMode(mode);
        }

        //--------------------
        public ListViewMode GetFavoritesViewMode()
        //--------------------
        {
            return favoritesView.GetViewMode();
        }

        //--------------------
        public void SetFavoritesViewMode(ListViewMode mode)
        //--------------------
        {
            favoritesView.SetViewMode(mode);
        }

        //--------------------
        public ListViewMode GetExamplesViewMode()
        //--------------------
        {
            return examplesView.GetViewMode();
        }

        //--------------------
        public void SetExamplesViewMode(ListViewMode mode)
        //--------------------
        {
            examplesView.SetViewMode(mode);
        }

        //--------------------
        private void RefreshFeeds_Click(object sender, RoutedEventArgs e)
        //--------------------
        {
            RefreshFeeds();
        }

        //--------------------
        private void Help_Click(object sender, RoutedEventArgs e)
        //--------------------
        {
            // Help, settings, documentation, support and about are each opened by a single static
            // AppShell call, with nothing local to track.
            AppShell.ShowHelp();
        }

        //--------------------
        private void Settings_Click(object sender, RoutedEventArgs e)
        //--------------------
        {
            AppShell.ShowSettings();
        }

        //--------------------
        private void Documentation_Click(object sender, RoutedEventArgs e)
        //--------------------
        {
            AppShell.ShowDocumentation();
        }

        //--------------------
        private void Support_Click(object sender, RoutedEventArgs e)
        //--------------------
        {
            AppShell.ShowSupport();
        }

        //--------------------
        private void About_Click(object sender, RoutedEventArgs e)
        //--------------------
        {
            AppShell.ShowAbout();
        }

        //--------------------
        private void ProjectWizard_Click(object sender, RoutedEventArgs e)
        //--------------------
        {
            ProjectWizard.Start();
        }

        //--------------------
        private void UpdateNewsIcon(bool over)
        //--------------------
        {
            // While the pointer is over the icon, the hover image is shown whatever EnableNews
            // holds; otherwise the image reflects that setting, news or no-news.
            if (over)
            {
                newsIcon.Source = ImageLoader.Load("H2_OpenNews");
            }
            else
            {
                newsIcon.Source = AppShell.GetSettings().EnableNews ? ImageLoader.Load("H2_News") : ImageLoader.Load("H2_NoNews");
            }
        }

        //--------------------
        private void OpenNewsSettings()
        //--------------------
        {
            // The icon is refreshed only when the dialog returns true, because only then may
            // EnableNews have changed.
            if (NewsSettingsDialog.ShowNewsSettings())
            {
                UpdateNewsIcon(false);
            }
        }

        //--------------------
        private void NewsIcon_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        //--------------------
        {
            // A left-button release on the icon opens the news settings; KeyDown below gives
            // keyboard users the same action.
            this.OpenNewsSettings();
        }

        //--------------------
        private void NewsIcon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        //--------------------
        {
            UpdateNewsIcon(true);
        }

        //--------------------
        private void NewsIcon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        //--------------------
        {
            UpdateNewsIcon(false);
        }

        //--------------------
        private void NewsIcon_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        //--------------------
        {
            // Only the Return key opens the dialog; other keys are ignored and the event is not
            // marked handled.
            if (e.Key == Key.Return)
            {
                OpenNewsSettings();
            }
        }

        //--------------------
        public void ShowDropPreview(System.Windows.Media.ImageSource image, string text)
        //--------------------
        {
            // Only one adorner exists at a time. While a preview is shown, later calls are ignored
            // until HideDropPreview clears the field, and nothing is added when the image is null
            // and the text is empty.
            if (dropPreview == null)
            {
                if (image != null || !string.IsNullOrEmpty(text))
                {
                    // The adorner is built for this control with the given image and text and
                    // drawn at 0.9 opacity.
                    DropPreviewAdorner adorner = new DropPreviewAdorner(this, image, text, true);
                    adorner.SetOpacity(0.9);
                    dropPreview = adorner;

                    // The adorner is added to the nearest adorner layer found for this control.
                    System.Windows.Documents.AdornerLayer.GetAdornerLayer(this).Add(dropPreview);
                }
            }
        }

        //--------------------
        public void HideDropPreview()
        //--------------------
        {
            if (dropPreview != null)
            {
                // It is removed from the same layer it was added to; the field is reset so the
                // next ShowDropPreview can create a new one.
                System.Windows.Documents.AdornerLayer.GetAdornerLayer(this).Remove(dropPreview);
                dropPreview = null;
            }
        }

        //--------------------
        protected override void OnDragEnter(DragEventArgs e)
        //--------------------
        {
            // A preview appears only for a file drop with exactly one entry; any other drag gets
            // no preview, and the event is not marked handled.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length == 1)
                {
                    string               drivepath;
                    System.Windows.Media.ImageSource icon;
                    // The preview uses the raw dropped path, whereas OnDragOver and OnDrop pass it
                    // through ShortcutHelper.ResolveShortcut first; the call returns the text and
                    // icon through out parameters.
                    ActionFactory.GetMorphIconAndTextFromFilePath(files[0], out drivepath, out icon);
                    ShowDropPreview(icon, drivepath);

                    e.Handled = true;
                }
            }
        }

        //--------------------
        protected override void OnDragLeave(DragEventArgs e)
        //--------------------
        {
            HideDropPreview();
            e.Handled = true;
        }

        //--------------------
        protected override void OnDragOver(DragEventArgs e)
        //--------------------
        {
            // Effects starts at None, so every rejected case (wrong format, several files, an
            // unsupported path, or neither Move nor Copy allowed) leaves the no-drop effect.
            e.Effects = DragDropEffects.None;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // we accept only single files
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length == 1)
                {
                    string path = ShortcutHelper.ResolveShortcut(files[0]);
                    // The resolved path is accepted only if it is a directory path or a file
                    // accepted by ActionFactory.IsMorphDriveFile.
                    if (FileSystemUtil.IsDirectoryPath(path) || ActionFactory.IsMorphDriveFile(path))
                    {
                        // check if Move drop effect is allowed
                        bool move = (e.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move;
                        // check if Copy drop effect is allowed
                        bool copy = (e.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy;

                        // use Move drop by default
                        if (move)
                        {
                            // For example, a source that allows Copy|Move gets Move, and a source
                            // that allows only Copy gets Copy.
                            e.Effects = DragDropEffects.Move;
                        }
                        else if (copy)
                        {
                            e.Effects = DragDropEffects.Copy;
                        }
                    }
                }
            }
            // The event is marked handled on every path, including rejections.
            e.Handled = true;
        }

        //--------------------
        protected override void OnDrop(DragEventArgs e)
        //--------------------
        {
            // The preview is removed first, whatever was dropped.
            HideDropPreview();

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // we accept only single files
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Only the single-file check is repeated here; the resolved path goes to the shell
                // without the directory or drive file test from OnDragOver.
                if (files.Length == 1)
                {
                    // Message handling on the shell is set to suppressed before the path is
                    // executed.
                    AppShell.GetInstance().MCSuppressMessageHandling(true);

                    // resolve shortcut
                    string path = ShortcutHelper.ResolveShortcut(files[0]);

                    // The second argument is passed as null.
                    AppShell.GetInstance().MCExecuteFromCommandLineOrFileOpen(path, null);
                }
            }
            e.Handled = true;
        }

        //--------------------
        private void LoadViewModes()
        //--------------------
        {
            // Each view gets the mode held in settings when the page is constructed.
            SetRecentProjectsViewMode(AppShell.GetSettings().RecentProjectsViewMode);
            SetFavoritesViewMode(AppShell.GetSettings().FavoritesViewMode);
            SetExamplesViewMode(AppShell.GetSettings().ExamplesViewMode);
        }

        //--------------------
        private void SaveViewModes()
        //--------------------
        {
            // These three assignments mirror LoadViewModes, writing each view's current mode back
            // to AppShell settings.
            AppShell.GetSettings().RecentProjectsViewMode = GetRecentProjectsViewMode();
            AppShell.GetSettings().FavoritesViewMode      = GetFavoritesViewMode();
            AppShell.GetSettings().ExamplesViewMode       = GetExamplesViewMode();
        }
    }

    //--------------------
    class ImageTextItem : ItemBase
    //--------------------
    {
        // Declare the use of the custom properties backing dependency property.
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ImageTextItem),
                                         new UIPropertyMetadata(null, OnTextChanged));

        /// <summary>
        /// The icon is created once in the constructor through the virtual CreateIcon, so a
        /// subclass can supply a different image element.
        /// </summary>
        private readonly System.Windows.Controls.Image iconImage;
        /// <summary>
        /// dropIcon is null while no drop overlay is shown; ShowDropIcon sets it and HideDropIcon
        /// clears it.
        /// </summary>
        private          System.Windows.Controls.Image dropIcon;
        private readonly System.Windows.Controls.TextBlock label;
        private readonly System.Windows.Controls.Grid      grid;
        /// <summary>
        /// iconMargin and labelMargin hold the last values set through their properties, while
        /// orientation and isReversed decide how UpdateLayoutParts arranges the grid.
        /// </summary>
        private          int                               iconMargin;
        private          int                               labelMargin;
        private          bool                              isReversed;
        private          System.Windows.Controls.Orientation   orientation;

        //--------------------
        public ImageTextItem()
        //--------------------
        {
            // Stretching the content makes the grid fill the whole item, so the star column or row
            // takes up the spare space.
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            VerticalContentAlignment   = System.Windows.VerticalAlignment.Stretch;

            grid = new Grid();
            // The grid is the item's content but stays empty until the ItemOrientation assignment
            // at the end of the constructor places the icon and label.
            Content = grid;

            iconImage = CreateIcon();
            iconImage.Stretch = System.Windows.Media.Stretch.Fill;

            label = ControlFactory.CreateTextBlock(String.Empty, null, System.Windows.HorizontalAlignment.Stretch,
                                            System.Windows.VerticalAlignment.Center, true, true, false, null);
            // Sets a margin of 5 on both the left and right of the label.
            LabelMargin = 5;

            // Template and focus style are fetched by resource key; FindResource throws when a key
            // cannot be resolved, so these resources must be reachable from this element.
            Template             = (System.Windows.Controls.ControlTemplate)FindResource("qVvsz");
            FocusVisualStyle     = (System.Windows.Style)FindResource(StringLookup.Get(-1811263686));
            IsEnabledChanged    += OnEnabledChanged;

            // Setting ItemOrientation last runs UpdateLayoutParts, which adds the icon and label
            // to the grid.
            ItemOrientation = System.Windows.Controls.Orientation.Horizontal;
        }

        //--------------------
        private void OnEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        //--------------------
        {
            // A disabled item dims its icon to 0.3 opacity and swaps the label's foreground
            // between two brushes looked up as resources.
            iconImage.Opacity   = IsEnabled ? 1 : 0.3;
            label.Foreground = IsEnabled ? (System.Windows.Media.Brush)FindResource(StringLookup.Get(-1811201643)) 
                                         : (System.Windows.Media.Brush)FindResource(StringLookup.Get(-1811201939));
        }

        //--------------------
        protected virtual System.Windows.Controls.Image CreateIcon()
        //--------------------
        {
            // The default icon is 16 by 16, aligned left and centered vertically.
            return ControlFactory.CreateImage(null, 16, 16, null, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null);
        }

        //--------------------
        public System.Windows.Media.ImageSource Image
        //--------------------
        {
            get { return iconImage.Source; }
            set { iconImage.Source = value; }
        }

        //--------------------
        public double IconWidth
        //--------------------
        {
            get { return iconImage.Width; }
            set { iconImage.Width = value; }
        }

        //--------------------
        public double IconHeight
        //--------------------
        {
            get { return iconImage.Height; }
            set { iconImage.Height = value; }
        }

        //--------------------
        public int IconMargin
        //--------------------
        {
            get { return iconMargin; }
            set { iconMargin = value;
                  // The margin goes on the left in horizontal orientation and on the top
                  // otherwise, using the orientation at the time of the call. Vertical layout
                  // later resets the icon margin to 2 on all sides, so set IconMargin after
                  // ItemOrientation.
                  iconImage.Margin = ItemOrientation == System.Windows.Controls.Orientation.Horizontal ? new Thickness(iconMargin, 0, 0, 0) : new Thickness(0, iconMargin, 0, 0);
            }
        }

        //--------------------
        public int LabelMargin
        //--------------------
        {
            get { return labelMargin; }
            set { labelMargin        = value;
                  // The same value is applied to both sides: LabelMargin = 5 gives Thickness(5, 0,
                  // 5, 0).
                  label.Margin = new Thickness(labelMargin,0,labelMargin,0);
                }
        }

        //--------------------
        public System.Windows.Controls.Orientation ItemOrientation
        //--------------------
        {
            get { return orientation; }
            // Each assignment rebuilds the grid, even when the value does not change; IsReversed
            // behaves the same way.
            set { orientation = value; UpdateLayoutParts(); }
        }

        //--------------------
        public bool IsReversed
        //--------------------
        {
            get { return isReversed; }
            set { isReversed = value; UpdateLayoutParts(); }
        }

        //--------------------
        public void SetLabelText(string text)
        //--------------------
        {
            label.Text = text;
        }

        //--------------------
        public double LabelFontSize
        //--------------------
        {
            get { return label.FontSize; }
            set { label.FontSize = value; }
        }

        //--------------------
        private void UpdateLayoutParts()
        //--------------------
        {
            // The grid is rebuilt from scratch each time, and clearing Children also removes a
            // drop icon added by ShowDropIcon.
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            grid.Children.Clear();

            if (orientation == System.Windows.Controls.Orientation.Horizontal)
            {
                // horizontal
                iconImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                iconImage.VerticalAlignment   = System.Windows.VerticalAlignment.Center;
                label.TextAlignment       = System.Windows.TextAlignment.Left;
                
                if (isReversed)
                {
                    // Reversed horizontal: the label fills star column 0 and the icon sits in auto
                    // column 1 on the right; the first index given to AddToGrid is the column.
                    WpfUtil.AddGridColumns(grid, new System.Windows.GridLength(1, GridUnitType.Star), System.Windows.GridLength.Auto);
                    WpfUtil.AddToGrid(iconImage, grid, 1, 0, 1, 1);
                    WpfUtil.AddToGrid(label, grid, 0, 0, 1, 1);
                }
                else
                {
                    // Normal horizontal: the icon is in auto column 0 and the label fills star
                    // column 1.
                    WpfUtil.AddGridColumns(grid, System.Windows.GridLength.Auto, new System.Windows.GridLength(1, GridUnitType.Star));
                    WpfUtil.AddToGrid(iconImage, grid, 0, 0, 1, 1); // grid content
                    WpfUtil.AddToGrid(label, grid, 1, 0, 1, 1);
                }
            }
            else
            {
                // vertical
                iconImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                iconImage.VerticalAlignment   = System.Windows.VerticalAlignment.Top;
                // In vertical layout this fixed margin of 2 replaces any IconMargin value.
                iconImage.Margin              = new Thickness(2);
                label.TextAlignment       = System.Windows.TextAlignment.Center;

                if (isReversed)
                {
                    // Reversed vertical: the label fills star row 0 above the icon in auto row 1;
                    // the second index given to AddToGrid is the row.
                    WpfUtil.AddGridRows(grid, new System.Windows.GridLength(1, GridUnitType.Star), System.Windows.GridLength.Auto);
                    WpfUtil.AddToGrid(iconImage, grid, 0, 1, 1, 1);
                    WpfUtil.AddToGrid(label, grid, 0, 0, 1, 1);
                }
                else
                {
                    WpfUtil.AddGridRows(grid, System.Windows.GridLength.Auto, new System.Windows.GridLength(1, GridUnitType.Star));
                    WpfUtil.AddToGrid(iconImage, grid, 0, 0, 1, 1); // grid content
                    WpfUtil.AddToGrid(label, grid, 0, 1, 1, 1);
                }
            }
        }

        //--------------------
        public void ShowDropIcon(System.Windows.Media.ImageSource image)
        //--------------------
        {
            // Nothing changes when the same image is already shown. The image must not be null,
            // because its Height is read below.
            if (dropIcon == null || dropIcon.Source != image)
            {
                // The overlay is offset from the icon: with IconHeight 16 and a 16-high image,
                // heightDiff is 0, giving a top margin of 5; with the icon at X = 5 in the grid,
                // the left margin is 0.
                double heightDiff = IconHeight - image.Height;
                double imageX = iconImage.TranslatePoint(new System.Windows.Point(0,0), this.grid).X;  

                Thickness margin = new Thickness(imageX - 5, heightDiff + 5, 0, 0); // mixed margin

                if (dropIcon == null)
                {
                    // A new overlay is 16 by 16 and goes into cell 0,0, the icon's cell in the
                    // non-reversed layouts, where it is drawn over the icon.
                    dropIcon = ControlFactory.CreateImage(image, 16, 16, margin, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null);
                    WpfUtil.AddToGrid(dropIcon, grid, 0, 0, 1, 1);
                }
                else
                {
                    if (dropIcon.Source != image)
                    {
                        // An existing overlay is reused: only its source and margin are replaced.
                        dropIcon.Source = image;
                        dropIcon.Margin = margin;
                    }
                }
            }
        }

        //--------------------
        public void HideDropIcon()
        //--------------------
        {
            if (dropIcon != null)
            {
                // Removes the overlay from the grid and clears the field, so the next ShowDropIcon
                // creates a new one.
                grid.Children.Remove(dropIcon);
                dropIcon = null;
            }
        }

        //--------------------
        public string Text
        //--------------------
        {
            // Text is kept in the dependency property, and OnTextChanged copies it to the label;
            // SetLabelText writes to the label directly, so the label can differ from Text.
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        //--------------------
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        //--------------------
        {
            // This event fires after the Text property has been set. Set the value for the
            // child label control to this value.
            ((ImageTextItem)d).SetLabelText(e.NewValue as string);
        }
    }
}
