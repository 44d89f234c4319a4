/*
 * A WPF title bar for a table, built in code as a dock panel with a menu button, an optional icon,
 * right-docked action buttons and a title label. Clicks and double clicks do no work here; they
 * are turned into request events for the owner to handle. For editing, BeginEdit swaps the label
 * and most buttons for a text box. Enter, Escape, loss of focus or deselection then end the edit
 * through CommitEdit or CancelEdit, and a RenameRequested handler can veto a new name. The table
 * state decides which buttons are visible, and the selected and highlighted flags choose the
 * brushes.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// Title bar of a table with an in-place editable title
    /// and a set of action buttons.
    /// </summary>
    internal sealed class EditableTitleBar : UserControl
    {
        /// <summary>
        /// The order of these children matters to DockPanel layout: right-docked buttons take space
        /// from the right edge in the order they were added, and titleText is always added last,
        /// both here and when an edit ends.
        /// </summary>
        readonly DockPanel panel;
        readonly FacetMenuHost menuButton;
        readonly Image icon;
        readonly EllipsisTextBlock titleText;
        readonly ImageButton openButton;
        readonly ImageButton editButton;
        readonly ImageButton stateButton;
        readonly ImageButton warningButton;
        readonly AnimatedImageButton expandButton;
        readonly TextBox editBox;
        /// <summary>
        /// True from BeginEdit until CommitEdit succeeds or CancelEdit runs; while it is true,
        /// editBox sits in the panel in place of titleText and the other controls.
        /// </summary>
        bool isEditing;
        bool isSelected;
        bool isHighlighted;
        bool isPinned;

        // Save the table's state.
        TableState tableState;

        // Colors
        Brush selectedBackground;
        Brush normalBackground;
        Brush highlightedBackground;
        /// <summary>
        /// Used for the title text both when selected and in the normal state; only highlighting
        /// switches to highlightedForeground.
        /// </summary>
        Brush normalForeground;
        Brush highlightedForeground;

        public EditableTitleBar()
        {
            // Brushes are loaded before anything else so the UpdateColors call at the end of the
            // constructor finds them assigned; FindResource throws if a key cannot be resolved.
            LoadBrushes();

            panel = ControlFactory.CreateDockPanel(true, null, null);
            Content = panel;

            menuButton = new FacetMenuHost();
            menuButton.SetIconMargin(2);
            menuButton.ImageMargin = 0;
            menuButton.TextMargin = 0;
            menuButton.Focusable = false;
            menuButton.SetIconFill(Brushes.White);
            menuButton.SetIconChecked(true);
            menuButton.ToolTip = ResourceStrings.ResolveString(548550424);
            panel.Children.Add(menuButton);

            icon = ControlFactory.CreateImage(ResourceLoader.GetImage(ResourceStrings.ResolveString(548454231)),
                16, 16, new Thickness(5, 0, 5, 0), HorizontalAlignment.Left, VerticalAlignment.Top,
                ResourceStrings.ResolveString(548454220));
            // Starts collapsed; SetIconVisible shows it to the left of the title.
            icon.Visibility = Visibility.Collapsed;
            panel.Children.Add(icon);

            stateButton = ControlFactory.CreateImageButton(
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548466354)),
                ResourceStrings.ResolveString(548466354), 20, 20, 16, 16, new Thickness(2), null, 0,
                false, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, OnStateClick);
            // The buttons are right-docked in the order state, edit, open, warning, expand, so the
            // state button ends up rightmost and the expand button nearest the title.
            DockPanel.SetDock(stateButton, Dock.Right);
            panel.Children.Add(stateButton);

            editButton = ControlFactory.CreateImageButton(
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548447910)),
                ResourceStrings.ResolveString(548466340), 20, 20, 16, 16, new Thickness(2), null, 0,
                false, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, OnEditClick);
            DockPanel.SetDock(editButton, Dock.Right);
            panel.Children.Add(editButton);

            openButton = ControlFactory.CreateImageButton(
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548516510)),
                ResourceStrings.ResolveString(548516510), 20, 20, 16, 16, new Thickness(2), null, 0,
                false, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, OnOpenClick);
            DockPanel.SetDock(openButton, Dock.Right);
            panel.Children.Add(openButton);

            warningButton = ControlFactory.CreateImageButton(
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548466249)),
                null, 20, 20, 16, 16, new Thickness(2), null, 0,
                false, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, OnWarningClick);
            DockPanel.SetDock(warningButton, Dock.Right);
            panel.Children.Add(warningButton);
            // Hidden until ShowWarning supplies a tool tip.
            WpfUtil.SetVisibility(false, warningButton);

            expandButton = new AnimatedImageButton()
            {
                Focusable = false,
                Width = 20,
                Height = 20,
                ImageMargin = 0,
                Margin = new Thickness(2)
            };
            // The click raises ExpandRequested directly, with no separate handler method.
            expandButton.Click += (object sender, RoutedEventArgs e) => RaiseExpandRequested();
            DockPanel.SetDock(expandButton, Dock.Right);
            panel.Children.Add(expandButton);
            // Hidden for now; the UpdateButtons call at the end of the constructor may show it
            // through UpdateExpandButton.
            WpfUtil.SetVisibility(false, expandButton);

            titleText = ControlFactory.CreateTextLabel(string.Empty, null, HorizontalAlignment.Stretch,
                VerticalAlignment.Center, false, true, false, null);
            titleText.Padding = new Thickness(4, 0, 4, 0);
            panel.Children.Add(titleText);

            // Not added to the panel here; BeginEdit inserts it only while editing.
            editBox = ControlFactory.CreateTextBox(null, null, 24, null,
                HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
            editBox.BorderThickness = new Thickness(0);
            // Enter tries to commit and Escape cancels; both are marked handled even when a vetoed
            // rename leaves the box in edit mode.
            editBox.KeyDown += (object sender, KeyEventArgs e) =>
            {
                if (e.Key == Key.Enter)
                {
                    CommitEdit();
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                {
                    CancelEdit();
                    e.Handled = true;
                }
            };
            // Clicking away from the box ends the edit as well, through OnEditBoxLostFocus.
            editBox.LostFocus += OnEditBoxLostFocus;

            UpdateColors();
            // Sets the initial visibility from tableState, which still holds its default value at
            // this point.
            UpdateButtons();
        }

        /// <summary>
        /// Get whether the title is being edited.
        /// </summary>
        public bool IsEditing() => isEditing;

        private void SetEditing(bool editing) => isEditing = editing;

        /// <summary>
        /// Called when MouseDoubleClicked event occurs.
        /// Raises the open, edit or state request.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // The hit test decides whether the title itself was double-clicked; a null hit or a
            // hit on titleText counts, while a double click on a button raises nothing here.
            HitTestResult hit = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            if (hit == null || hit.VisualHit == titleText)
            {
                if (GetTableState() == TableState.Normal)
                {
                    // This compares for equality, so only Ctrl alone opens:
                    // Ctrl+Shift+double-click in the Normal state raises EditRequested.
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        RaiseOpenRequested();
                    else
                        RaiseEditRequested();
                }
                else
                {
                    RaiseStateRequested();
                }
                e.Handled = true;
            }
            // Runs on every double click, even one that raised no request.
            UpdateButtons();
            base.OnMouseDoubleClick(e);
        }

        private void UpdateButtons()
        {
            // In the Normal state the open and edit buttons are shown and the state button is
            // hidden; in any other state it is the reverse. The menu button is hidden only when
            // the state is Minimized.
            WpfUtil.SetVisibility(tableState == TableState.Normal, openButton, editButton);
            WpfUtil.SetVisibility(tableState != TableState.Normal, stateButton);
            WpfUtil.SetVisibility(tableState != TableState.Minimized, menuButton);
            UpdateExpandButton();
        }

        /// <summary>
        /// Show and animate the expand button unless its tip is suppressed.
        /// </summary>
        public void UpdateExpandButton()
        {
            if (!QuickTutorialManager.IsTipSuppressed(ActionItem.ExpandTable))
            {
                // The visibility check keeps repeated calls from restarting an animation that is
                // already running.
                if (expandButton.Visibility != Visibility.Visible)
                {
                    WpfUtil.SetVisibility(true, expandButton);
                    expandButton.StartAnimation();
                }
            }
            else
            {
                HideExpandButton();
            }
        }

        /// <summary>
        /// Stops the animation before hiding the button; UpdateExpandButton uses this when the tip
        /// is suppressed.
        /// </summary>
        public void HideExpandButton()
        {
            expandButton.StopAnimation();
            WpfUtil.SetVisibility(false, expandButton);
        }

        private void OnOpenClick(object sender, RoutedEventArgs e) => RaiseOpenRequested();

        private void OnEditClick(object sender, RoutedEventArgs e) => RaiseEditRequested();

        private void OnStateClick(object sender, RoutedEventArgs e) => RaiseStateRequested();

        private void OnWarningClick(object sender, RoutedEventArgs e) => RaiseWarningRequested();

        /// <summary>
        /// Get/set the title text.
        /// </summary>
        public string Title
        {
            // Reads the label directly, so during an edit it still returns the old title rather
            // than the text in editBox.
            get => titleText.Text;
            set => titleText.Text = value;
        }

        /// <summary>
        /// Get whether the title contains an image to the left.
        /// </summary>
        public bool IsIconVisible() => icon.Visibility == Visibility.Visible;

        /// <summary>
        /// Show/Hide an image to the left of the title.
        /// </summary>
        public void SetIconVisible(bool condition) => WpfUtil.SetVisibility(condition, icon);

        /// <summary>
        /// Get/set the menu of the menu button.
        /// </summary>
        public ContextMenu Menu
        {
            get => menuButton.Menu;
            set => menuButton.Menu = value;
        }

        /// <summary>
        /// Replace the title by a text box to edit it.
        /// </summary>
        public void BeginEdit()
        {
            // A second call while editing does nothing, so the text already typed is kept.
            if (IsEditing())
                return;

            SetEditing(true);
            // The warning and expand buttons stay in the panel; editBox is added after them and
            // takes the remaining space.
            WpfUtil.RemoveControls(panel.Children, menuButton, icon, stateButton, editButton, openButton, titleText);
            panel.Children.Add(editBox);
            editBox.Text = Title;
            editBox.Focus();
            // Focusing and selecting all means the first key typed replaces the whole old title.
            editBox.SelectAll();
        }

        /// <summary>
        /// Apply the edited title. Returns false when not editing
        /// or when the rename was cancelled.
        /// </summary>
        public bool CommitEdit()
        {
            if (IsEditing())
            {
                // Text is trimmed first, so "  Sales " against the title "Sales" counts as
                // unchanged: no RenameRequested is raised and the edit commits.
                string text = editBox.Text.Trim();
                if (Title != text && !string.IsNullOrEmpty(text))
                {
                    ValueChangingEventArgs args = new ValueChangingEventArgs(this, Title, text);
                    RaiseRenameRequested(args);
                    // A veto returns before any controls move, so the control stays in edit mode
                    // with editBox shown.
                    if (args.Cancel)
                        return false;
                }
                // The warning and expand buttons are removed and re-added with the rest so that
                // the original order is restored, with titleText last.
                WpfUtil.RemoveControls(panel.Children, editBox, warningButton, expandButton);
                WpfUtil.AddControls(panel.Children, menuButton, icon, stateButton, editButton, openButton, warningButton, expandButton, titleText);
                // An empty or blank entry keeps the old title.
                titleText.Text = string.IsNullOrEmpty(text) ? Title : text;
                SetEditing(false);
                UpdateButtons();
                // Raised after the layout is restored, and also when the title did not change.
                RaiseEditCommitted();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Leave the edit mode, keeping the title.
        /// </summary>
        public void CancelEdit()
        {
            if (IsEditing())
            {
                WpfUtil.RemoveControls(panel.Children, editBox, warningButton, expandButton);
                // Unlike CommitEdit, this leaves titleText untouched.
                WpfUtil.AddControls(panel.Children, menuButton, icon, stateButton, editButton, openButton, warningButton, expandButton, titleText);
                SetEditing(false);
                UpdateButtons();
                RaiseEditCancelled();
            }
        }

        private void OnEditBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // CommitEdit returns false both when not editing and after a veto; in the second case
            // CancelEdit restores the old title, and in the first it does nothing.
            if (!CommitEdit())
                CancelEdit();
        }

        public bool IsSelected
        {
            get => isSelected;
            // Deselecting ends any edit in the same way as losing focus, which can raise
            // RenameRequested from inside this setter.
            set
            {
                isSelected = value;
                UpdateColors();
                if (!isSelected && !CommitEdit())
                    CancelEdit();
            }
        }

        public bool IsHighlighted() => isHighlighted;

        /// <summary>
        /// The highlight shows only while the bar is not selected, because UpdateColors checks
        /// selection first.
        /// </summary>
        public void SetHighlighted(bool highlighted)
        {
            isHighlighted = highlighted;
            UpdateColors();
        }

        public bool IsPinned() => isPinned;

        /// <summary>
        /// Only the edit button's image changes; clicking it still raises EditRequested.
        /// </summary>
        public void SetPinned(bool pinned)
        {
            isPinned = pinned;
            editButton.Image = isPinned
                ? ResourceLoader.GetImage(ResourceStrings.ResolveString(548447788))
                : ResourceLoader.GetImage(ResourceStrings.ResolveString(548447910));
        }

        public TableState GetTableState() => tableState;

        /// <summary>
        /// Buttons are refreshed at once, so the visibility always follows the latest state.
        /// </summary>
        public void SetTableState(TableState state)
        {
            tableState = state;
            UpdateButtons();
        }

        /// <summary>
        /// Show the warning button with the given tool tip.
        /// </summary>
        public void ShowWarning(string message)
        {
            // The tool tip is set before the button is shown.
            warningButton.ToolTip = message;
            WpfUtil.SetVisibility(true, warningButton);
        }

        /// <summary>
        /// Hide the warning button.
        /// </summary>
        public void HideWarning()
        {
            // The tool tip is cleared as well as the button hidden.
            warningButton.ToolTip = null;
            WpfUtil.SetVisibility(false, warningButton);
        }

        // Colors
        private void LoadBrushes()
        {
            selectedBackground = (Brush)FindResource(ResourceStrings.ResolveString(548504558));
            normalBackground = (Brush)FindResource(ResourceStrings.ResolveString(548504461));
            highlightedBackground = (Brush)FindResource(ResourceStrings.ResolveString(548538847));
            normalForeground = (Brush)FindResource(ResourceStrings.ResolveString(548504521));
            highlightedForeground = (Brush)FindResource(ResourceStrings.ResolveString(548447616));
        }

        // Colors
        private void UpdateColors()
        {
            // Selection takes precedence over highlighting, and neither flag means the normal
            // brushes.
            if (isSelected)
            {
                Background = selectedBackground;
                titleText.Foreground = normalForeground;
            }
            else if (isHighlighted)
            {
                Background = highlightedBackground;
                titleText.Foreground = highlightedForeground;
            }
            else
            {
                Background = normalBackground;
                titleText.Foreground = normalForeground;
            }
        }

        /// <summary>
        /// Occurs before the title is renamed; may be cancelled.
        /// </summary>
        public event NoteChangedEventHandler? RenameRequested;

        /// <summary>
        /// Raised after every successful CommitEdit.
        /// </summary>
        public event EventHandler? EditCommitted;

        public event EventHandler? EditCancelled;

        public event EventHandler? OpenRequested;

        public event EventHandler? EditRequested;

        public event EventHandler? StateRequested;

        public event EventHandler? WarningRequested;

        public event EventHandler? ExpandRequested;

        /// <summary>
        /// Handlers veto a rename by setting Cancel on the arguments; with no subscribers nothing
        /// is raised, and the rename goes through.
        /// </summary>
        protected void RaiseRenameRequested(ValueChangingEventArgs e) => RenameRequested?.Invoke(this, e);

        protected void RaiseEditCommitted() => EditCommitted?.Invoke(this, EventArgs.Empty);

        protected void RaiseEditCancelled() => EditCancelled?.Invoke(this, EventArgs.Empty);

        protected void RaiseOpenRequested() => OpenRequested?.Invoke(this, EventArgs.Empty);

        protected void RaiseEditRequested() => EditRequested?.Invoke(this, EventArgs.Empty);

        protected void RaiseStateRequested() => StateRequested?.Invoke(this, EventArgs.Empty);

        protected void RaiseExpandRequested() => ExpandRequested?.Invoke(this, EventArgs.Empty);

        protected void RaiseWarningRequested() => WarningRequested?.Invoke(this, EventArgs.Empty);
    }
}
