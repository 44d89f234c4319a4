using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace AnalysisPanel
{
    /// <summary>
    /// Represents a header of a tab, in a visible tab toolbar, which indicates the name of the tab and other 
    /// metadata. 
    /// </summary>
    internal sealed class TabHeader : UserControl
    {
        private readonly DockPanel dockPanel;
        private readonly Image errorImage;
        private readonly TextBlock titleLabel;
        private readonly ImageButton editButton;
        private readonly ImageButton pinButton;
        private readonly ImageButton alternateButton;
        private readonly TextBox titleBox;
        private bool isEditing;
        private bool isSelected;
        private bool isHighlighted;
        private bool isPinned;
        private TableState objectState;
        private Brush selectedBackground;
        private Brush normalBackground;
        private Brush highlightedBackground;
        private Brush normalForeground;
        private Brush highlightedForeground;

        /// <summary>
        /// Initializes a new instance of this class. 
        /// </summary>
        public TabHeader()
        {
            // Brushes are loaded before any child exists because UpdateBrushes at the end of the
            // constructor reads them; FindResource throws if a key is missing.
            LoadBrushes();

            // The dock panel's last child fills the remaining space, so the title label or the
            // title box must always be added last.
            dockPanel = ControlFactory.NewDockPanel(true, null, null);
            Content = dockPanel;

            // The error image starts collapsed and is only shown through SetLeftIconVisible.
            errorImage = ControlFactory.NewImage(MiscImageCache.Error, 16, 16, new Thickness(5, 0, 5, 0), HorizontalAlignment.Left, VerticalAlignment.Top, "invalidTabErrorImage");
            errorImage.Visibility = Visibility.Collapsed;
            dockPanel.Children.Add(errorImage);

            // The three buttons are docked right in the order added, so the alternate button sits
            // outermost and the edit button nearest the title.
            alternateButton = ControlFactory.NewImageButton(ApplicationImageCache.ChangeTabBackgroundColor, "ChangeBackgroundColorTooltip", 20, 20, 16, 16, new Thickness(2), null, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, OnAlternateButtonClick);
            alternateButton.ImageMargin = 0;
            // The buttons stay unfocusable so that clicking one does not take focus from the title
            // box; a focus change would commit or cancel an edit.
            alternateButton.Focusable = false;
            DockPanel.SetDock(alternateButton, Dock.Right);
            dockPanel.Children.Add(alternateButton);

            pinButton = ControlFactory.NewImageButton(ApplicationImageCache.ToggleTabLock, "LockTooltip", 20, 20, 16, 16, new Thickness(2), null, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, OnPinButtonClick);
            pinButton.ImageMargin = 0;
            pinButton.Focusable = false;
            DockPanel.SetDock(pinButton, Dock.Right);
            dockPanel.Children.Add(pinButton);

            editButton = ControlFactory.NewImageButton(ApplicationImageCache.CloseTab, "CloseTabTooltip", 20, 20, 16, 16, new Thickness(2), null, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, OnEditButtonClick);
            editButton.ImageMargin = 0;
            editButton.Focusable = false;
            DockPanel.SetDock(editButton, Dock.Right);
            dockPanel.Children.Add(editButton);

            titleLabel = ControlFactory.CreateTextBlock(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null, null);
            titleLabel.Padding = new Thickness(4, 0, 4, 0);
            dockPanel.Children.Add(titleLabel);

            // The title box is created here but only enters the panel during an edit; its handlers
            // are attached once, for the header's whole lifetime.
            titleBox = ControlFactory.NewTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
            titleBox.BorderThickness = new Thickness(0);
            titleBox.KeyDown += OnTitleBoxKeyDown;
            titleBox.LostFocus += OnTitleBoxLostFocus;

            // The header starts unselected, unhighlighted and in the default object state, so it
            // shows the normal brushes, and which buttons are visible follows that state.
            UpdateBrushes();
            UpdateButtonsVisibility();
        }


        /// <summary>
        /// Gets a value indicating whether this header is in edit mode.
        /// </summary>
        public bool GetIsEditing()
        {
            return isEditing;
        }

        private void SetIsEditing(bool value)
        {
            isEditing = value;
        }


        /// <summary>
        /// Invoked when the header is double-clicked.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // A null hit, such as a point with no hit-testable visual, is treated as a title hit,
            // so the double-click is still handled.
            var elements = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            if (elements == null || elements.VisualHit == titleLabel)
            {
                // In the normal state Ctrl+double-click asks for an edit and a plain double-click
                // activates; in any other state only the alternate request is raised.
                if (GetObjectState() == TableState.Normal)
                {
                    // This is an exact comparison, so Ctrl with Shift or Alt also held counts as a
                    // plain double-click.
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        OnEditRequested();
                    }
                    else
                    {
                        OnActivated();
                    }
                }
                else
                {
                    OnAlternateRequested();
                }

                e.Handled = true;
            }

            base.OnMouseDoubleClick(e);
        }


        /// <summary>
        /// The edit and pin buttons and the alternate button are mutually exclusive: exactly one
        /// group is visible for any object state.
        /// </summary>
        private void UpdateButtonsVisibility()
        {
            WpfUtil.SetVisibility(objectState == TableState.Normal, editButton, pinButton);
            WpfUtil.SetVisibility(objectState != TableState.Normal, alternateButton);
        }

        /// <summary>
        /// Puts this header in edit mode - places the cursor in a TextBox where the 
        /// user can edit the name of this header.
        /// </summary>
        public void BeginEdit()
        {
            // A repeated call while editing returns here so the children are not removed twice and
            // the typed text is not reset.
            if (GetIsEditing())
            {
                return;
            }

            SetIsEditing(true);

            // Every child is removed so the title box becomes the only, filling child; CommitEdit
            // and CancelEdit re-add them in this order.
            dockPanel.Children.Remove(errorImage);
            dockPanel.Children.Remove(alternateButton);
            dockPanel.Children.Remove(pinButton);
            dockPanel.Children.Remove(editButton);
            dockPanel.Children.Remove(titleLabel);

            dockPanel.Children.Add(titleBox);

            // The box is filled from the label's current text and fully selected, so typing
            // replaces the old name.
            titleBox.Text = Title;
            titleBox.Focus();
            titleBox.SelectAll();
        }

        /// <summary>
        /// Saves the user-entered text (if any), and returns to normal mode (restores this header's initial 
        /// content). 
        /// </summary>
        /// <returns></returns>
        public bool CommitEdit()
        {
            if (GetIsEditing())
            {
                // Surrounding whitespace is trimmed, so a title of only spaces counts as empty and
                // keeps the old name.
                var currTitle = titleBox.Text.Trim();

                // Listeners are asked only for a real, non-empty change; an unchanged or empty
                // title skips the event and still leaves edit mode.
                if (Title != currTitle && !string.IsNullOrEmpty(currTitle))
                {
                    var eventArgs = new ValueChangingEventArgs(this, Title, currTitle);
                    OnTitleChanging(eventArgs);
                    if (eventArgs.Cancel)
                    {
                        // A cancelled rename leaves the header in edit mode with the box still
                        // showing; callers then call CancelEdit to drop the text.
                        return false;
                    }
                }

                dockPanel.Children.Remove(titleBox);

                // The re-add order must match the constructor's order, because docking and the
                // last-child fill depend on it.
                dockPanel.Children.Add(errorImage);
                dockPanel.Children.Add(alternateButton);
                dockPanel.Children.Add(pinButton);
                dockPanel.Children.Add(editButton);
                dockPanel.Children.Add(titleLabel);

                // This keeps the old title when the trimmed text is empty.
                titleLabel.Text = string.IsNullOrEmpty(currTitle) ? Title : currTitle;

                // Edit mode is cleared before TitleCommitted is raised, so handlers see a header
                // that is no longer editing.
                SetIsEditing(false);

                UpdateButtonsVisibility();

                // TitleCommitted is raised even when the title did not change.
                OnTitleCommitted();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns to normal mode, without saving the user-entered text (if any); restores the initial content.
        /// </summary>
        public void CancelEdit()
        {
            if (GetIsEditing())
            {
                dockPanel.Children.Remove(titleBox);

                dockPanel.Children.Add(errorImage);
                dockPanel.Children.Add(alternateButton);
                dockPanel.Children.Add(pinButton);
                dockPanel.Children.Add(editButton);
                dockPanel.Children.Add(titleLabel);

                SetIsEditing(false);

                UpdateButtonsVisibility();
            }
        }

        private void OnTitleBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CommitEdit();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                CancelEdit();
                e.Handled = true;
            }
        }

        private void OnTitleBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // On losing focus a rejected rename is discarded instead of keeping the box open, so a
            // lost focus always ends edit mode.
            if (!CommitEdit())
            {
                // When not editing, CommitEdit returns false and this call does nothing.
                CancelEdit();
            }
        }

        private void OnEditButtonClick(object sender, RoutedEventArgs e)
        {
            OnEditRequested();
        }

        private void OnPinButtonClick(object sender, RoutedEventArgs e)
        {
            OnActivated();
        }

        private void OnAlternateButtonClick(object sender, RoutedEventArgs e)
        {
            OnAlternateRequested();
        }

        /// <summary>
        /// Gets or sets the text of this header.
        /// </summary>
        public string Title
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }

        /// <summary>
        /// Reports if this header is showing an error.
        /// </summary>
        /// <returns></returns>
        public bool IsLeftIconVisible()
        {
            return errorImage.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Switch on/off the error indicator.
        /// </summary>
        /// <param name="isError"></param>
        public void SetLeftIconVisible(bool isError)
        {
            WpfUtil.SetVisibility(isError, errorImage);
        }

        /// <summary>
        /// Gets or sets a value indicating if this tab is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                UpdateBrushes();

                if (!isSelected)
                {
                    // Deselecting ends any edit in progress: the new title is kept if accepted,
                    // otherwise the edit is dropped.
                    if (!CommitEdit())
                    {
                        CancelEdit();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating if this header is highlighted.
        /// </summary>
        public bool GetIsHighlighted()
        {
            return isHighlighted;
        }

        /// <summary>
        /// Sets a value indicating if this header is highlighted.
        /// </summary>
        /// <param name="value"></param>
        public void SetIsHighlighted(bool value)
        {
            isHighlighted = value;
            UpdateBrushes();
        }

        /// <summary>
        /// Gets a value indicating if this tab is pinned.
        /// </summary>
        /// <returns></returns>
        public bool GetIsPinned()
        {
            return isPinned;
        }

        /// <summary>
        /// Sets a value indicating if this tab is pinned.
        /// </summary>
        /// <param name="pinned"></param>
        public void SetIsPinned(bool pinned)
        {
            isPinned = pinned;
            // The button shows the action that is available, so a pinned tab shows the unlock
            // image.
            pinButton.Image = isPinned ? ApplicationImageCache.ToggleTabUnlock : ApplicationImageCache.ToggleTabLock;
        }

        /// <summary>
        /// Gets the model object state of this header.
        /// </summary>
        public TableState GetObjectState()
        {
            return objectState;
        }

        /// <summary>
        /// Sets the model object state of this header.
        /// </summary>
        /// <param name="state"></param>
        public void SetObjectState(TableState state)
        {
            objectState = state;
            UpdateButtonsVisibility();
        }

        /// <summary>
        /// Loads the brushes used by this header.
        /// </summary>
        private void LoadBrushes()
        {
            selectedBackground = (Brush)FindResource("ServerIndicatorColorBrush");
            normalBackground = (Brush)FindResource("TabBackgroundBrush");
            highlightedBackground = (Brush)FindResource("TabLockedBackgroundBrush");
            normalForeground = (Brush)FindResource("TabForegroundBrush");
            highlightedForeground = (Brush)FindResource("TabForegroundBrush");
        }

        private void UpdateBrushes()
        {
            // Selection wins over highlighting; a selected and highlighted tab uses the selected
            // brushes.
            if (isSelected)
            {
                Background = selectedBackground;
                titleLabel.Foreground = normalForeground;
            }
            else if (isHighlighted)
            {
                Background = highlightedBackground;
                titleLabel.Foreground = highlightedForeground;
            }
            else
            {
                Background = normalBackground;
                titleLabel.Foreground = normalForeground;
            }
        }


        /// <summary>
        /// Occurs when the tab's title is being updated.
        /// </summary>
        /// <remarks>
        /// Raised when the user attempts to change the name of this header. If the name is an empty string, 
        /// no event will be raised.
        /// </remarks>
        private event NoteChangedEventHandler TitleChanging;

        /// <summary>
        /// Adds an event handler for TitleChanging event.
        /// </summary>
        /// <param name="handler"></param>
        public void AddTitleChangingHandler(NoteChangedEventHandler handler)
        {
            TitleChanging += handler;
        }

        /// <summary>
        /// Removes an event handler for TitleChanging event.
        /// </summary>
        /// <param name="handler"></param>
        public void RemoveTitleChangingHandler(NoteChangedEventHandler handler)
        {
            TitleChanging -= handler;
        }

        /// <summary>
        /// Raises the TitleChanging event.
        /// </summary>
        /// <param name="eventArgs"></param>
        private void OnTitleChanging(ValueChangingEventArgs eventArgs)
        {
            TitleChanging?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Occurs when a new title has been saved.
        /// </summary>
        private event EventHandler TitleCommitted;

        /// <summary>
        /// Adds an event handler for TitleCommitted event.
        /// </summary>
        /// <param name="handler"></param>
        public void AddTitleCommitted(EventHandler handler)
        {
            TitleCommitted += handler;
        }

        /// <summary>
        /// Removes an event handler for TitleCommitted event.
        /// </summary>
        /// <param name="handler"></param>
        public void RemoveTitleCommitted(EventHandler handler)
        {
            TitleCommitted -= handler;
        }

        /// <summary>
        /// Raises the TitleCommitted event.
        /// </summary>
        private void OnTitleCommitted()
        {
            TitleCommitted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the edit button is clicked or the header is double-clicked with Ctrl pressed.
        /// </summary>
        private event EventHandler EditRequested;

        /// <summary>
        /// Adds an event handler for EditRequested event.
        /// </summary>
        /// <param name="handler"></param>
        public void AddEditRequested(EventHandler handler)
        {
            EditRequested += handler;
        }

        /// <summary>
        /// Removes an event handler for EditRequested event.
        /// </summary>
        /// <param name="handler"></param>
        public void RemoveEditRequested(EventHandler handler)
        {
            EditRequested -= handler;
        }

        /// <summary>
        /// Raises the EditRequested event.
        /// </summary>
        private void OnEditRequested()
        {
            EditRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the pin button is clicked or the header is double-clicked.
        /// </summary>
        private event EventHandler Activated;

        /// <summary>
        /// Adds an event handler for Activated event.
        /// </summary>
        /// <param name="handler"></param>
        public void AddActivated(EventHandler handler)
        {
            Activated += handler;
        }

        /// <summary>
        /// Removes an event handler for Activated event.
        /// </summary>
        /// <param name="handler"></param>
        public void RemoveActivated(EventHandler handler)
        {
            Activated -= handler;
        }

        /// <summary>
        /// Raises the Activated event.
        /// </summary>
        private void OnActivated()
        {
            Activated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the header is activated while its object is not in the normal state.
        /// </summary>
        private event EventHandler AlternateRequested;

        /// <summary>
        /// Adds an event handler for AlternateRequested event.
        /// </summary>
        /// <param name="handler"></param>
        public void AddAlternateRequested(EventHandler handler)
        {
            AlternateRequested += handler;
        }

        /// <summary>
        /// Removes an event handler for AlternateRequested event.
        /// </summary>
        /// <param name="handler"></param>
        public void RemoveAlternateRequested(EventHandler handler)
        {
            AlternateRequested -= handler;
        }

        /// <summary>
        /// Raises the AlternateRequested event.
        /// </summary>
        private void OnAlternateRequested()
        {
            AlternateRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
