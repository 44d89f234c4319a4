/*
 * Shows recent project files as SearchResultItem rows with a filled or empty star, a note and a
 * complexity level, or shows a text block when the list is empty. LoadProjects builds a row for
 * each path. It reuses a cached row, keyed by the lower-cased path, when the file's last-write
 * time and favorite flag have not changed, so only new or changed files are reread. Clicking a
 * row's hyperlink or button takes the item from the sender's Tag and loads that project through
 * the global workflow control. Content switches between ProjectListHost and the empty-message
 * block.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// Interaction logic for RecentProjectsList.xaml
    /// </summary>
    internal sealed partial class RecentProjectsList : UserControl
    {

        #region Fields

        /// <summary>
        /// Resolved once in the constructor and passed to each newly built row.
        /// </summary>
        private readonly Brush menuForeground;

        private readonly ImageSource favoritesImageSource;

        private readonly ImageSource normalStarImageSource;

        /// <summary>
        /// Created once; LoadProjects refreshes its text with the current empty message before each
        /// display.
        /// </summary>
        private readonly TextBlock noProjectsTextBlock;


        /// <summary>
        /// Row cache: last-write time (null if it could not be read), favorite flag and built row.
        /// Paths that drop out of a later list keep their entry but are not displayed.
        /// </summary>
        private readonly Dictionary<string /* Full path */, Tuple<DateTime?, bool /* IsFavorite */ , SearchResultItem>> uiFavoriteVisual = new();

        /// <summary>
        /// Default empty-list text; SetEmptyMessage replaces it, and the change is shown on the
        /// next LoadProjects with an empty list.
        /// </summary>
        private string noneLabel = Localizer.Localize("Nothing / no favorites yet, click the star icon.");

        private bool isPopulated;

        #endregion

        #region Constructor

        public RecentProjectsList()
        {
            this.InitializeComponent();

            this.noProjectsTextBlock = ControlFactory.CreateTextBlock(GetEmptyMessage(), new Thickness(25, 10, 10, 10), HorizontalAlignment.Left, VerticalAlignment.Top, true, false, false, null, null);

            this.menuForeground = (Brush)FindResource("SolidColorBrushMenuForeground");
            this.favoritesImageSource = Global.GetImageSource("star.png");
            this.normalStarImageSource = Global.GetImageSource("star_empty.png");
        }

        #endregion

        #region Properties

        public ContextMenu ItemContextMenu { get; set; }

        #endregion

        #region Methods



        public string GetEmptyMessage() => this.noneLabel;

        public void SetEmptyMessage(string noneLabel) => this.noneLabel = noneLabel;


        public bool IsPopulated() => this.isPopulated;

        private void SetPopulated(bool value) => this.isPopulated = value;


        /// <summary>
        /// Uses passed list of projects to display project information on UI
        /// </summary>
        /// <param name="projects">List of projects</param>
        public void LoadProjects(List<string> projects)
        {
             // A null or empty list shows the empty-message block instead of the list host.
             if(!CollectionUtil.IsListNullOrEmpty(projects) )
            {
                var goalVisual = new List<SearchResultItem>();
                foreach (string path in projects)
                {
                    DateTime? changeDateTime = null;

                    // For a missing file FileInfo returns a fixed placeholder time rather than
                    // throwing; only an invalid path leaves changeDateTime null.
                    try
                    {
                        FileInfo fileInfo = new FileInfo(path);
                        changeDateTime = fileInfo.LastWriteTime;
                    }
                    catch { }

                    var currentIsFav = Global.FavoriteProjectsManager.IsFavoriteProject(path);


                    // Lower-casing makes "C:\A.prj" and "c:\a.prj" share one cache entry.
                    var key = path.ToLower();
                    // Example: a project saved since the previous load has a new write time, fails
                    // this check, and gets a rebuilt row.
                    if (uiFavoriteVisual.ContainsKey(key) &&
                        uiFavoriteVisual[key].Item1 == changeDateTime &&
                        uiFavoriteVisual[key].Item2 == currentIsFav)
                    {
                        // file unchanged -> no need to recalc UI
                        goalVisual.Add(uiFavoriteVisual[key].Item3);
                        continue;
                    }

                    // A favorite gets the filled-star image and a non-favorite the empty star.
                    SearchResultItem newControl = new SearchResultItem(currentIsFav ? favoritesImageSource : normalStarImageSource,
                                                                       Path.GetFileNameWithoutExtension(path),
                                                                       path,
                                                                       currentIsFav);


                    // Lays the row out at width 300 using this control's font and the menu
                    // foreground brush.
                    newControl.UpdateLocation(300, FontFamily, FontSize, menuForeground);
                    goalVisual.Add(newControl);
                    // Only rebuilt rows read the file again, so the note and complexity refresh
                    // only when the write time or favorite flag changed.
                    ReadNoteAndComplexity(path, newControl);
                    uiFavoriteVisual[key] = Tuple.Create<DateTime?, bool, SearchResultItem>(changeDateTime, currentIsFav, newControl);
                }
                // A new list is assigned on every call; row order follows the order of the given
                // paths.
                ProjectItems.ItemsSource = goalVisual;
                Content = this.ProjectListHost;
            }
            else
            {                
                this.noProjectsTextBlock.Text = GetEmptyMessage();
                Content = noProjectsTextBlock;
            }
            // Marked populated even when the empty message is shown.
            SetPopulated(true);
        }

        private void hyperlinkProject_Click(object sender, RoutedEventArgs e) => OpenProject(GetProjectPath(sender));

        private void buttonProject_Click(object sender, RoutedEventArgs e) => OpenProject(GetProjectPath(sender));

        /// <summary>
        /// Reads the note and the complexity level of the project file into the item. Clears the note if the file is missing or cannot be read.
        /// </summary>
        /// <param name="path">Full name of the project file.</param>
        private void ReadNoteAndComplexity(string path, SearchResultItem control)
        {
            // Any exception while reading leaves an empty note; complexity is not reset in that
            // case.
            try
            {
                if (File.Exists(path))
                {
                    var p = new Project();
                    p.ReadNoteAndComplexity(path);

                    // Note becomes null when the project has no start module.
                    control.Note = p.StartModule?.Note;
                    control.SetComplexity(p.ComplexityLevel);

                }
                else
                {
                    control.Note = String.Empty;
                }
            }
            catch
            {
                control.Note = String.Empty;
            }
           
        }

       

        public void OpenProject(string path)
        {
            Global.WorkflowAppControl.LoadProject(path, true);
        }

        public string GetProjectPath(object sender)
        {
            // The sender's Tag must hold the row's SearchResultItem, or the cast throws.
            SearchResultItem s = (SearchResultItem)((FrameworkElement)sender).Tag;
            return s.FullPath;
        }

        public DataTemplate GetItemTemplate()
        {
            return this.ProjectItems.ItemTemplate;
        }

        public void SetItemTemplate(DataTemplate dataTemplate)
        {
            this.ProjectItems.ItemTemplate = dataTemplate;
        }

        #endregion
    }
}
