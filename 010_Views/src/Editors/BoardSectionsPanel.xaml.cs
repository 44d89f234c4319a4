/*
 * This WPF panel shows one board's sections as a stack of BoardSectionView controls and lets the
 * user add, edit, reorder and remove sections and rename the board. Each change is first made to
 * the in-memory board and then saved through RefreshSectionsAsync. A successful save replaces the
 * current board with the returned copy and rebinds every view to it. When the save fails, add,
 * move and remove undo their list change. LoadBoardAsync fetches a board by id and rebuilds the
 * views, and SetExpanded switches every view between edit and display mode and updates which
 * panels are visible.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Metric;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Boards.Text;
using Morph.CSContracts.Boards.SpeedDial;
using Morph.CSContracts.Boards.Table;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed partial class BoardSectionsPanel : UserControl
    {
        /// <summary>
        /// Raised only after a rename has been saved, and it carries the board returned by the
        /// save.
        /// </summary>
        public event ObjectEventHandler<Board> BoardChanged;
        /// <summary>
        /// Raised only by the close button; no section change raises it.
        /// </summary>
        public event EventHandler SectionsChanged;

        /// <summary>
        /// Edit-mode flag that is passed to every view through ApplyEditMode. While it is true,
        /// RefreshBoard returns without reloading.
        /// </summary>
        bool isExpanded;
        /// <summary>
        /// Replaced by the saved copy after each successful save. Any Board reference taken before
        /// a save can therefore differ from the current one, which is why RefreshSectionsAsync
        /// rebinds every view.
        /// </summary>
        Board currentBoard;

        readonly BoardRepository repository = new BoardRepository();

        public BoardSectionsPanel()
        {
            this.InitializeComponent();
            // No board is loaded and isExpanded is false at this point, so the collapsed panel
            // shows and the expanded panel stays hidden.
            UpdateControls();
        }

        public void RebuildSections()
        {
            // Handlers are detached before the views are cleared, so discarded views no longer
            // call back into this panel.
            foreach(var view in SectionsPanel.Children.OfType<BoardSectionView>())
            {
                view.RemovePreviousRequestedHandler(OnPreviousRequested);
                view.RemoveNextRequestedHandler(OnNextRequested);
                view.RemoveEditRequestedHandler(OnEditRequested);
                view.RemoveRemoveRequestedHandler(OnRemoveRequested);
                view.RemoveSectionChangedHandler(OnSectionChanged);
            }

            SectionsPanel.Children.Clear();
            
            // The board is null after UnloadBoard, and then the panel keeps no section views and
            // shows an empty title.
            if (GetCurrentBoard() != null)
            {
                BoardTitle.Text = GetCurrentBoard().DisplayName;
                
                foreach(var section in GetCurrentBoard().Sections)
                    AddSectionView(section);
            }
            else
                BoardTitle.Text = string.Empty;
        }

        /// <summary>
        /// Views are appended in the same order as Sections, so a view's index in
        /// SectionsPanel.Children equals its section's index in Sections. The move and remove
        /// methods rely on this. An UnknownBoardSection is shown but is not made editable.
        /// </summary>
        BoardSectionView AddSectionView(BoardSection section)
        {
            var view = new BoardSectionView(section, GetCurrentBoard());
            view.ApplyEditMode(isExpanded);
            view.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            view.Margin = new Thickness(10, 0, 10, 10);
            view.SetEditable(!(section is UnknownBoardSection));
            view.AddPreviousRequestedHandler(OnPreviousRequested);
            view.AddNextRequestedHandler(OnNextRequested);
            view.AddEditRequestedHandler(OnEditRequested);
            view.AddRemoveRequestedHandler(OnRemoveRequested);
            view.AddSectionChangedHandler(OnSectionChanged);
            SectionsPanel.Children.Add(view);
            return view;
        }

        /// <summary>
        /// Loading null in display mode clears the status message, the board and all views, and it
        /// leaves edit mode.
        /// </summary>
        public async void UnloadBoard()
        {
            await LoadBoardAsync(null, false);
        }

        /// <summary>
        /// In edit mode this does nothing. Otherwise it reloads the current board by id in display
        /// mode, and when no board is loaded it acts like UnloadBoard.
        /// </summary>
        public async void RefreshBoard()
        {
            if (isExpanded)
                return;
                
            await LoadBoardAsync(GetCurrentBoard(), false);
        }

        /// <summary>
        /// The only action taken is RefreshContent on each view.
        /// </summary>
        public void CollapseAllSections()
        {
            foreach(var view in SectionsPanel.Children.OfType<BoardSectionView>())
                view.RefreshContent();
        }

        /// <summary>
        /// Leaving edit mode refreshes every view's section. Entering it refreshes only views that
        /// have no section view yet, and then the mode is applied to each view.
        /// </summary>
        void ApplyExpandedMode()
        {
            foreach(var view in SectionsPanel.Children.OfType<BoardSectionView>())
            {
                if (!isExpanded || !view.HasSectionView())
                    view.RefreshSection();
                
                view.ApplyEditMode(isExpanded);
            }

            UpdateControls();
        }

        /// <summary>
        /// A non-empty status message hides the expanded panel, title, toolbar and title actions
        /// and shows the message instead. The collapsed panel depends only on the mode. The issues
        /// menu item is disabled once the board has an issues section, so the menu adds at most
        /// one.
        /// </summary>
        void UpdateControls()
        {
            WpfUtil.SetVisibility(!HasStatusMessage() && IsExpandedMode(), ExpandedPanel);
            WpfUtil.SetVisibility(!IsExpandedMode(), CollapsedPanel);
            WpfUtil.SetVisibility(!HasStatusMessage(), BoardTitle, ToolbarPanel, TitleActions);
            WpfUtil.SetVisibility(HasStatusMessage(), StatusMessageView);

            foreach(var view in SectionsPanel.Children.OfType<BoardSectionView>())
                view.UpdateButtons();

            WpfUtil.EnableControls(!HasIssuesSection(), AddIssuesMenuItem);
        }

        void OnEditRequested(object sender, EventArgs e)
        {
            // These handlers are attached only in AddSectionView, so the sender is always a
            // BoardSectionView.
            var view = (BoardSectionView)sender;
            EditSection(view);
        }
        
        void OnNextRequested(object sender, EventArgs e)
        {
            var view = (BoardSectionView)sender;
            MoveSectionDown(view);
        }

        void OnPreviousRequested(object sender, EventArgs e)
        {
            var view = (BoardSectionView)sender;
            MoveSectionUp(view);
        }

        void OnRemoveRequested(object sender, EventArgs e)
        {
            var view = (BoardSectionView)sender;
            RemoveSection(view);
        }

        async void OnSectionChanged(object sender, EventArgs e)
        {
            // The whole board is saved, but the result is ignored, so the sender view is refreshed
            // whether or not the save succeeded.
            await RefreshSectionsAsync();

            var view = (BoardSectionView)sender;
            view.RefreshSection();
            view.ApplyEditMode(isExpanded);
        }

        void AddMetricMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddMetricSection();
        }

        void AddSpeedDialMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddSpeedDialSection();
        }

        void AddTableMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddTableSection();
        }

        void AddChartsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddChartsSection();
        }

        void AddTextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddTextSection();
        }

        void AddIssuesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddIssuesSection();
        }

        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseSectionsChanged(EventArgs.Empty);
        }

        void EditButton_Click(object sender, RoutedEventArgs e)
        {
            SetExpanded(true);
        }

        void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshBoard();
        }

        void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            SetExpanded(false);
        }

        void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            RenameBoard();
        }
        
        /// <summary>
        /// Each add method opens the matching editor, treats a null result as cancel, and hands any
        /// new section to AddSectionToBoard.
        /// </summary>
        async void AddTextSection()
        {
            var section = TextLocator.Edit(Window.GetWindow(this));
            
            if (section == null)
                return;
                
            await AddSectionToBoard(section);
        }

        async void AddMetricSection()
        {
            var section = MetricSectionWindow.ShowModal(Window.GetWindow(this));
            
            if (section == null)
                return;
                
            await AddSectionToBoard(section);
        }

        async void AddSpeedDialSection()
        {
            var section = SpeedDialLocator.Edit(Window.GetWindow(this));
            
            if (section == null)
                return;
                
            await AddSectionToBoard(section);
        }

        async void AddTableSection()
        {
            var section = TableSectionEditorWindow.ShowEditor(Window.GetWindow(this));
            
            if (section == null)
                return;
                
            await AddSectionToBoard(section);
        }

        async void AddChartsSection()
        {
            var section = ChartsSectionWindow.EditSection(Window.GetWindow(this));
            
            if (section == null)
                return;
                
            await AddSectionToBoard(section);
        }

        async void AddIssuesSection()
        {
            var section = IssuesSectionWindow.Edit(Window.GetWindow(this));
            
            if (section == null)
                return;
                
            await AddSectionToBoard(section);
        }

        async Task AddSectionToBoard(BoardSection section)
        {
            // The section is added to the board before the save; on failure it is taken out
            // again and gets no view.
            GetCurrentBoard().Sections.Add(section);

            if (!await RefreshSectionsAsync())
            {
                GetCurrentBoard().Sections.Remove(section);
                return;
            }

            // After the save the current board is the returned copy, so the new section is looked
            // up again by Id. SingleOrDefault throws if two sections share that Id, and a missing
            // one shows an error with the Id.
            var added = GetCurrentBoard().Sections.SingleOrDefault(sc => sc.Id == section.Id);

            if (added != null)
            {
                var view = AddSectionView(added);
                view.BringIntoView();
                view.RefreshSection();
                // Entering edit mode here also refreshes any other views that have no section view
                // yet.
                SetExpanded(true);
            }
            else
                DialogHelper.ShowError(string.Format(LocalizedStrings.Get(977394831), section.Id), this);
        }

        /// <summary>
        /// The editor is chosen by the section's runtime type. An UnknownBoardSection or any other
        /// type leaves edited null and returns without saving.
        /// </summary>
        async void EditSection(BoardSectionView view)
        {
            var section = view.GetSection();
            BoardSection edited = null;

            if (section is TextSection textSection)
                edited = TextLocator.Edit(textSection, Window.GetWindow(this));
            else if (section is MetricSection metricSection)
                edited = MetricSectionWindow.ShowModal(metricSection, Window.GetWindow(this));
            else if (section is SpeedDialSection speedDialSection)
                edited = SpeedDialLocator.Edit(speedDialSection, Window.GetWindow(this));
            else if (section is TableSection tableSection)
                edited = TableSectionEditorWindow.ShowEditor(tableSection, Window.GetWindow(this));
            else if (section is ChartsSection chartsSection)
                edited = ChartsSectionWindow.EditSection(chartsSection, Window.GetWindow(this));
            else if (section is IssuesSection issuesSection)
                edited = IssuesSectionWindow.Edit(issuesSection, Window.GetWindow(this));

            // The edited value is only tested for null and is never put into Sections, so the save
            // writes whatever section instances the board already holds.
            if (edited == null)
                return;

            // The save result is ignored here, just as in OnSectionChanged.
            await RefreshSectionsAsync();

            view.RefreshSection();
            view.ApplyEditMode(isExpanded);
        }

        /// <summary>
        /// Returns false and leaves the board and views unchanged when SaveBoardAsync returns null.
        /// On success each view receives the new board and the section with its Id from that board.
        /// A view whose Id is no longer present gets null, and a duplicate Id makes SingleOrDefault
        /// throw.
        /// </summary>
        public async Task<bool> RefreshSectionsAsync()
        {
            var saved = await repository.SaveBoardAsync(GetCurrentBoard(), Window.GetWindow(this));
            
            if (saved == null)
                return false;

            SetCurrentBoard(saved);

            foreach(var view in SectionsPanel.Children.OfType<BoardSectionView>())
            {
                view.SetBoard(GetCurrentBoard());
                view.SetSection(GetCurrentBoard().Sections.SingleOrDefault(sc => sc.Id == view.GetSection().Id));
            }

            return true;
        }

        async void RenameBoard()
        {
            // False means the dialog was cancelled, so nothing is saved.
            if (!BoardNameDialog.Edit(GetCurrentBoard(), Window.GetWindow(this)))
                return;

            if (!await RefreshSectionsAsync())
                return;

            // The title and BoardChanged are updated only after the save succeeds, so a failed
            // save leaves them as they were.
            BoardTitle.Text = GetCurrentBoard().DisplayName;
            UpdateControls();
            RaiseBoardChanged(GetCurrentBoard());
        }

        async void MoveSectionDown(BoardSectionView view)
        {
            // Worked example with Sections [A, B, C] moving A from index 0: RemoveAt(0) gives [B,
            // C] and Insert(1, A) gives [B, A, C]. On a failed save, RemoveAt(1) and Insert(0, A)
            // restore [A, B, C].
            int index = GetCurrentBoard().Sections.IndexOf(view.GetSection());
            GetCurrentBoard().Sections.RemoveAt(index);
            GetCurrentBoard().Sections.Insert(index + 1, view.GetSection());
            
            if (!await RefreshSectionsAsync())
            {
                GetCurrentBoard().Sections.RemoveAt(index + 1);
                GetCurrentBoard().Sections.Insert(index, view.GetSection());
                return;
            }

            // The view moves by the same indices as its section, which keeps the panel and
            // Sections aligned.
            SectionsPanel.Children.RemoveAt(index);
            SectionsPanel.Children.Insert(index + 1, view);
            view.BringIntoView();
            UpdateControls();
        }

        async void MoveSectionUp(BoardSectionView view)
        {
            // Worked example with Sections [A, B, C] moving C from index 2: RemoveAt(2) gives [A,
            // B] and Insert(1, C) gives [A, C, B]. On a failed save the reverse steps restore the
            // old order.
            int index = GetCurrentBoard().Sections.IndexOf(view.GetSection());
            GetCurrentBoard().Sections.RemoveAt(index);
            GetCurrentBoard().Sections.Insert(index - 1, view.GetSection());

            if (!await RefreshSectionsAsync())
            {
                GetCurrentBoard().Sections.RemoveAt(index - 1);
                GetCurrentBoard().Sections.Insert(index, view.GetSection());
                return;
            }

            // The panel's children mirror Sections one to one, so the view at the same index moves
            // only after the save succeeds; a failed save puts the section back in its old place.
            SectionsPanel.Children.RemoveAt(index);
            SectionsPanel.Children.Insert(index - 1, view);
            view.BringIntoView();
            UpdateControls();
        }

        async void RemoveSection(BoardSectionView view)
        {
            // The prompt shows the section's display name in double quotes, and it is opened with
            // a null owner window.
            if (!DialogHelper.Confirm(string.Format(Localizer.Localize(LocalizedStrings.Get(977394754)), StringUtil.InDoubleQuotes(view.GetSection().DisplayName)), (Window)null))
                return;

            // RefreshContent runs before the section leaves the list. It is not undone if the save
            // later fails.
            view.RefreshContent();
            int index = GetCurrentBoard().Sections.IndexOf(view.GetSection());
            GetCurrentBoard().Sections.RemoveAt(index);
            
            if (!await RefreshSectionsAsync())
            {
                // On a failed save the section goes back at its old index, and its view, which is
                // still in the panel, stays matched to it.
                GetCurrentBoard().Sections.Insert(index, view.GetSection());
                return;
            }

            // The view is removed from the panel only after the save succeeds, at the same index
            // its section had.
            SectionsPanel.Children.RemoveAt(index);
            UpdateControls();
        }

        bool HasStatusMessage()
        {
            // Any non-empty status text counts as a message, and UpdateControls uses this to
            // switch the panel to the message view.
            return !(string.IsNullOrEmpty(StatusMessageView.Text));
        }

        bool HasIssuesSection()
        {
            // With no board loaded the result is false, so the issues menu item stays enabled.
            if (GetCurrentBoard() != null)
                return System.Linq.Enumerable.Any<BoardSection>(GetCurrentBoard().Sections, section => (section is IssuesSection));
            else
                return false;
        }

        public bool IsExpandedMode()
        {
            return isExpanded;
        }

        /// <summary>
        /// The mode is reapplied to every view even when the value does not change.
        /// </summary>
        public void SetExpanded(bool expanded)
        {
            isExpanded = expanded;
            ApplyExpandedMode();
        }

        public Board GetCurrentBoard()
        {
            return currentBoard;
        }

        void SetCurrentBoard(Board board)
        {
            currentBoard = board;
        }

        /// <summary>
        /// The passed board is made current before the load. If the load reports an error (Item2),
        /// that board stays current and the error is shown; otherwise the loaded board (Item1)
        /// replaces it. The views are rebuilt in every case.
        /// </summary>
        public async Task LoadBoardAsync(Board board, bool expanded)
        {
            CollapseAllSections();

            if (board != null)
            {
                SetCurrentBoard(board);

                var result = await repository.LoadBoardAsync(board.Id);

                if (result.Item2 != null)
                    StatusMessageView.SetError(result.Item2, null);
                else
                {
                    StatusMessageView.SetError(null, null);
                    SetCurrentBoard(result.Item1);
                }
            }
            else
            {
                StatusMessageView.SetError(null, null);
                SetCurrentBoard(null);
            }

            RebuildSections();

            // Both loading and unloading set the requested mode, which also updates the controls.
            SetExpanded(expanded);
        }

        protected void RaiseBoardChanged(Board board)
        {
            // Raised only when something has subscribed; the panel passes itself as the sender.
            if(BoardChanged != null)
                BoardChanged(this, new ObjectEventArgs<Board>(board));
        }

        protected void RaiseSectionsChanged(EventArgs e)
        {
            // Raised only when something has subscribed, passing the given event args through
            // unchanged.
            if(SectionsChanged != null)
                SectionsChanged(this, e);
        }
    }
}
