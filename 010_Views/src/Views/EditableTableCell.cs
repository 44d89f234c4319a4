/*
 * A cell control shows a title with an icon, a context-menu control and action buttons that depend
 * on its state, and lets the title be edited in place. A DockPanel holds the display children.
 * BeginEdit swaps them all out for a TextBox, and CommitEdit or CancelEdit swaps them back.
 * Return, Escape, loss of focus and deselection all route into those two methods. The state set by
 * SetTableState decides which buttons show and what a double-click on the title does, while the
 * selected and highlighted flags pick the brushes. Results reach the owner only through events,
 * and a TitleChanging handler can veto a new title.
 */
#pragma warning disable

using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using Morph.Wpf.Common;
using Morph.Controls;


namespace Views
{
    /// <summary>
    /// EditableTableCell
    /// </summary>
    internal sealed class EditableTableCell : System.Windows.Controls.UserControl       
    {
        #region  Fields 

        /// <summary>
        /// Holds the display children in the order they were added; DockPanel places earlier
        /// children first, so that order sets the layout.
        /// </summary>
        private readonly DockPanel               dockPanel;
        private readonly ContextMenuControl      contextMenuControl;
        private readonly Image                   iconImage;
        private readonly TitleTextBlock          titleLabel;
        private readonly ImageButton             editButton;
        private readonly ImageButton             viewButton;
        private readonly ImageButton             detailsButton;
        /// <summary>
        /// Not in the visual tree until BeginEdit adds it; while an edit is open it is the panel's
        /// only child.
        /// </summary>
        private readonly TextBox                 titleTextBox;

        /// <summary>
        /// True from BeginEdit until CommitEdit succeeds or CancelEdit runs; BeginEdit, CommitEdit
        /// and CancelEdit all check it, so repeat calls do nothing.
        /// </summary>
        private bool                             isEditing;
        private bool                             isSelected;
        private bool                             isHighlighted;
        private bool                             isFlagged;
        /// <summary>
        /// Decides the visible buttons in UpdateButtons and the double-click action; it holds the
        /// enum's default value until SetTableState is called.
        /// </summary>
        private TableState                       tableState;

        /// <summary>
        /// Filled once by LoadBrushes in the constructor; RefreshBrushes only reassigns these
        /// stored brushes and never looks the resources up again.
        /// </summary>
        private Brush                            selectedBackgroundBrush;
        private Brush                            normalBackgroundBrush;
        private Brush                            highlightedBackgroundBrush;
        private Brush                            normalForegroundBrush;
        private Brush                            highlightedForegroundBrush;

        #endregion


        #region    Constructors 

        /// <summary>
        /// Initializes a new instance of the EditableTableCell class.
        /// </summary>
        public EditableTableCell()
        {
            // Has to run before RefreshBrushes at the end of the constructor, which reads these
            // brush fields.
            LoadBrushes();
            
            this.dockPanel = ControlFactory.CreateDockPanel(true, null, null);
            this.Content = this.dockPanel;

            this.contextMenuControl = new ContextMenuControl();
            this.contextMenuControl.SetButtonStyle(2);
            this.contextMenuControl.HorizontalMenuOffset = 0;
            this.contextMenuControl.VerticalMenuOffset = 0;
            this.contextMenuControl.Focusable = false;
            this.contextMenuControl.SetBackground(Brushes.White);
            this.contextMenuControl.SetSelected(true);
            this.contextMenuControl.ToolTip = ResourceStrings.GetString(-1197683604);
            this.dockPanel.Children.Add(this.contextMenuControl);

            // Created collapsed, so the icon shows only after SetIconVisible(true).
            this.iconImage = ControlFactory.CreateImage(ImageLoader.GetImage(ResourceStrings.GetString(-1197572017)), 16, 16, new Thickness(5, 0, 5, 0), HorizontalAlignment.Left, VerticalAlignment.Top, ResourceStrings.GetString(-1197572044));
            this.iconImage.Visibility = Visibility.Collapsed;
            this.dockPanel.Children.Add(this.iconImage);

            // Of the three right-docked buttons, this one is added first, so it ends up at the far
            // right, with view and then edit to its left.
            this.detailsButton = ControlFactory.CreateImageButton(ImageLoader.GetImage(ResourceStrings.GetString(-1197559273)), ResourceStrings.GetString(-1197559273), 20, 20, 16, 16, new Thickness(2), null, 0, false, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, (w, e) => OnDetailsRequested() );
            DockPanel.SetDock(this.detailsButton, Dock.Right);
            this.dockPanel.Children.Add(this.detailsButton);

            this.viewButton = ControlFactory.CreateImageButton(ImageLoader.GetImage(ResourceStrings.GetString(-1197570780)), ResourceStrings.GetString(-1197559295), 20, 20, 16, 16, new Thickness(2), null, 0, false, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, ViewButton_Click);
            DockPanel.SetDock(this.viewButton, Dock.Right);
            this.dockPanel.Children.Add(this.viewButton);

            this.editButton = ControlFactory.CreateImageButton(ImageLoader.GetImage(ResourceStrings.GetString(-1197494509)), ResourceStrings.GetString(-1197494509), 20, 20, 16, 16, new Thickness(2), null, 0, false, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, EditButton_Click);
            DockPanel.SetDock(this.editButton, Dock.Right);
            this.dockPanel.Children.Add(this.editButton);

            // Added last, so under DockPanel's last-child fill it takes the space left between the
            // left-docked items and the right-docked buttons.
            this.titleLabel = ControlFactory.CreateTextLabel(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null);
            this.titleLabel.Padding = new Thickness(4, 0, 4, 0);
            this.dockPanel.Children.Add(this.titleLabel);

            // Built here but not added to the panel; BeginEdit inserts it, and the key and focus
            // handlers wired below end the edit.
            this.titleTextBox = ControlFactory.CreateTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
            this.titleTextBox.BorderThickness = new Thickness( 0 );
            this.titleTextBox.KeyDown += this.TitleTextBox_KeyDown;
            this.titleTextBox.LostFocus += this.TitleTextBox_LostFocus;

            // Applies the colours and button visibility for the default flags and state.
            this.RefreshBrushes();
            this.UpdateButtons();
            
        }
        #endregion

        public bool IsEditing()
        {
            return this.isEditing;
        }

        private void SetEditing(bool b) { this.isEditing = b; }

        /// <summary>
        /// OnMouseDoubleClick handler.
        /// </summary>
        /// <param name="e">e.</param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Handle double clicks only when nothing or the title visual element was hit.
            HitTestResult htr = VisualTreeHelper.HitTest(this, e.GetPosition(this));

            // The cell reacts only when nothing was hit or the title label itself was the visual
            // hit. A hit on a button or the icon leaves the event unhandled here.
            if (htr == null || htr.VisualHit == this.titleLabel)
            {                
                // A Finished cell opens for viewing, or for editing when exactly Control is held.
                // The modifier test is exact, so Control plus Shift still counts as a view
                // request. Any other state asks for details.
                if (this.GetTableState() == TableState.Finished)
                {                    
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        OnEditRequested();
                    else
                        OnViewRequested();
                    
                    e.Handled = true;
                }
                else
                {
                    OnDetailsRequested();
                    e.Handled = true;
                }
            }
            this.UpdateButtons();
               
            // Do not forget to call base class event handler.
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Finished shows edit and view and hides details; any other state does the reverse. The
        /// context-menu control is hidden only in the Error state. Example: Error shows details and
        /// hides the menu control, while Finished shows edit, view and the menu control.
        /// </summary>
        private void UpdateButtons()
        {
            WpfUtil.SetVisibility(this.tableState == TableState.Finished,                  this.editButton, this.viewButton);
            WpfUtil.SetVisibility(this.tableState != TableState.Finished,                  this.detailsButton);
            WpfUtil.SetVisibility(this.tableState != TableState.Error,                     this.contextMenuControl);
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            OnEditRequested();
        }

        private void ViewButton_Click(object sender, RoutedEventArgs e)
        {
            OnViewRequested();
        }

        /// <summary>
        /// Gets or sets the Title property.
        /// </summary>
        public string Title
        {
            // Reads and writes the label directly, so setting it raises no TitleChanging event and
            // does not change the text of an open edit box.
            get { return this.titleLabel.Text; }
            set 
            {
                this.titleLabel.Text = value;
            }
        }

        public bool IsIconVisible()
        {
            return this.iconImage.Visibility == Visibility.Visible;
        }

        public void SetIconVisible(bool b)
        {
            WpfUtil.SetVisibility(b, this.iconImage);
        }

        /// <summary>
        /// Passes the menu through to the context-menu control; this control's own ContextMenu
        /// property is not touched.
        /// </summary>
        public ContextMenu HandleContextMenu
        {
            get { return this.contextMenuControl.Menu; }
            set { this.contextMenuControl.Menu = value; }
        }

        /// <summary>
        /// Begins editing the title.
        /// </summary>
        public void BeginEdit()
        {
            // A second call while editing is ignored, so the text typed so far is not reset.
            if (this.IsEditing())
                return;

            this.SetEditing(true); 

            // Every display child is taken out, so the text box added next is the panel's only
            // child and fills the cell.
            WpfUtil.RemoveControls(this.dockPanel.Children, this.contextMenuControl, this.iconImage, this.detailsButton, this.viewButton, this.editButton, this.titleLabel);
            this.dockPanel.Children.Add(this.titleTextBox);

            // Set text and selection.
            this.titleTextBox.Text = this.Title;
            // Focus comes before SelectAll so that typing replaces the whole title; when focus
            // later leaves, the LostFocus handler ends the edit.
            this.titleTextBox.Focus();
            this.titleTextBox.SelectAll();
        }

        /// <summary>
        /// Closes title editiong field and changes the title.
        /// </summary>
        public bool CommitEdit()
        {
            // Returns false when no edit is open or when a TitleChanging handler cancels. Only the
            // true path restores the display children and raises Committed.
            if (this.IsEditing())
            {
                // If new title was provided then announce the title setting event.
                string text = this.titleTextBox.Text.Trim();

                // The event fires only for non-empty trimmed text that differs from the current
                // title. Example: with title "Sales", the text "  Sales " trims to "Sales" and
                // commits with no event, and blank text commits while keeping "Sales".
                if (this.Title != text && !string.IsNullOrEmpty(text))
                {
                    TitleChangingEventArgs e = new TitleChangingEventArgs(this, this.Title, text);                    
                    this.OnTitleChanging(e);

                    // On a veto the text box stays in place and editing goes on, so the caller
                    // chooses whether to fall back to CancelEdit.
                    if (e.Cancel)
                        return false;
                }

                // Remove text box.                
                this.dockPanel.Children.Remove(this.titleTextBox);
                // The children are listed in the same order the constructor added them.
                WpfUtil.AddControls(this.dockPanel.Children, this.contextMenuControl, this.iconImage, this.detailsButton, this.viewButton, this.editButton, this.titleLabel);

                // Empty text keeps the old title; otherwise the trimmed text is written straight
                // to the label.
                this.titleLabel.Text = string.IsNullOrEmpty(text) ? this.Title : text;

                // Cleared before UpdateButtons and Committed run, so handlers see the cell out of
                // edit mode.
                this.SetEditing(false);

                this.UpdateButtons();
                this.OnCommitted();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Closes title editiong field and restores the title.
        /// </summary>
        public void CancelEdit()
        {
            // Does nothing outside an edit. The typed text is dropped and the label keeps its
            // earlier text.
            if (this.IsEditing())
            {
                // Remove text box.
                this.dockPanel.Children.Remove(this.titleTextBox);
                WpfUtil.AddControls(this.dockPanel.Children, this.contextMenuControl, this.iconImage, this.detailsButton, this.viewButton, this.editButton, this.titleLabel);

                this.SetEditing(false);

                this.UpdateButtons();

                // Raised only after the display children and buttons are restored.
                this.OnEditCancelled();
            }
        }

        /// <summary>
        /// KeyDown event handler.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void TitleTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // On Return the key is marked handled even when a handler vetoes the title and the box
            // stays open. Escape always discards the edit.
            if (e.Key == Key.Return)
            {
                this.CommitEdit();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                this.CancelEdit();
                e.Handled = true;
            }
        }

        /// <summary>
        /// LostFocus event handler.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void TitleTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // If not validated then cancel the edit.
            if (!this.CommitEdit())
                this.CancelEdit();
        }

        /// <summary>
        /// Gets or sets the selected flag.
        /// </summary>
        public bool IsSelected
        {
            get
            { 
                return this.isSelected;
            }

            set
            {
                // The colours update first. Losing selection then ends any open edit: it commits
                // when allowed and otherwise cancels, so a vetoed title is dropped.
                this.isSelected = value;

                this.RefreshBrushes();

                // If not validated then cancel the edit.
                if (!this.isSelected && !this.CommitEdit())
                    this.CancelEdit();               
            }
        }

        /// <summary>
        /// Gets the state of the highlight flag.
        /// </summary>
        /// <returns>State of the highlight flag.</returns>
        public bool IsHighlighted()
        {
            return this.isHighlighted;
        }

        /// <summary>
        /// Sets the highlight flag.
        /// </summary>
        /// <param name="b">highlight flag.</param>
        public void SetHighlighted(bool b)
        {
            // The highlight colours show only while the cell is not selected, because
            // RefreshBrushes checks selection first.
            this.isHighlighted = b;
            this.RefreshBrushes();
        }

        /// <summary>
        /// Gets the flag.
        /// </summary>
        /// <returns>Flag.</returns>
        public bool IsFlagged()
        {
            return this.isFlagged;
        }

        /// <summary>
        /// Sets the flag.
        /// </summary>
        /// <param name="b">Flag.</param>
        public void SetFlagged(bool b)
        {
            this.isFlagged = b;
            // The flag changes only the view button's image, not the colours or which buttons are
            // visible.
            this.viewButton.Image = this.isFlagged ? ImageLoader.GetImage(ResourceStrings.GetString(-1197570654)) : ImageLoader.GetImage(ResourceStrings.GetString(-1197570780));
        }

        /// <summary>
        /// Gets the table state.
        /// </summary>
        /// <returns>Table state.</returns>
        public TableState GetTableState()
        {
            return this.tableState;
        }

        /// <summary>
        /// Sets the table state.
        /// </summary>
        /// <param name="b">Table state.</param>
        public void SetTableState(TableState b)
        {
            // Button visibility is applied at once, while the double-click path reads the state at
            // the moment of the click.
            this.tableState = b;
            this.UpdateButtons();
        }

        /// <summary>
        /// FindResource throws when a key cannot be resolved, so all five brush resources must be
        /// reachable when the cell is created.
        /// </summary>
        private void LoadBrushes()
        {            
            this.selectedBackgroundBrush = (Brush)this.FindResource(ResourceStrings.GetString(-1197498318));
            this.normalBackgroundBrush = (Brush)this.FindResource(ResourceStrings.GetString(-1197498351));
            this.highlightedBackgroundBrush = (Brush)this.FindResource(ResourceStrings.GetString(-1197684973));
            this.normalForegroundBrush = (Brush)this.FindResource(ResourceStrings.GetString(-1197498283));
            this.highlightedForegroundBrush = (Brush)this.FindResource(ResourceStrings.GetString(-1197570994));
        }

        /// <summary>
        /// Refreshes the brushes and colors.
        /// </summary>
        private void RefreshBrushes()
        {
            // Selection takes priority over highlight. Selected uses the selected background with
            // the normal foreground, highlighted uses both highlighted brushes, and otherwise both
            // normal brushes apply. Example: a cell that is both selected and highlighted shows
            // the selected background.
            if (this.isSelected)
            {
                this.Background = this.selectedBackgroundBrush;
                this.titleLabel.Foreground = this.normalForegroundBrush;                
            }
            else if (this.isHighlighted)
            {
                this.Background = this.highlightedBackgroundBrush;
                this.titleLabel.Foreground = this.highlightedForegroundBrush;
            }
            else
            {
                this.Background = this.normalBackgroundBrush;
                this.titleLabel.Foreground = this.normalForegroundBrush;
            }
        }

        /// <summary>
        /// Occurs when a title is being changed.
        /// When event handler sets cancel flag to true then the title is not updated.
        /// </summary>
        public event TitleChangingHandler TitleChanging;

        /// <summary>
        /// Occurs when the title edit is committed.
        /// </summary>
        public event EventHandler Committed;

        /// <summary>
        /// Occurs when the title edit is cancelled.
        /// </summary>
        public event EventHandler EditCancelled;

        /// <summary>
        /// Occurs when editing is required.
        /// </summary>
        public event EventHandler EditRequested;

        /// <summary>
        /// Occurs when viewing is required.
        /// </summary>
        public event EventHandler ViewRequested;

        /// <summary>
        /// Raised by the details button, and by a double-click on the title when the state is not
        /// Finished.
        /// </summary>
        public event EventHandler DetailsRequested;

        /// <summary>
        /// Raises the title changing event.
        /// </summary>
        /// <param name="e">Event args.</param>
        private void OnTitleChanging(TitleChangingEventArgs e) 
        {
            // The handler is copied into a local first, so a subscriber removed between the null
            // check and the call cannot lead to a null invocation; the other raisers below use the
            // same pattern.
            var copy = this.TitleChanging;

            if (copy != null)
                copy(this, e);    
        }

        private void OnCommitted()
        {
            EventHandler copy = this.Committed;

            if (copy != null)
                copy(this, EventArgs.Empty); 
        }

        private void OnEditCancelled()
        {
            EventHandler copy = this.EditCancelled;

            if (copy != null)
                copy(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised by the edit button, and by a Control double-click on a Finished cell.
        /// </summary>
        private void OnEditRequested()
        {
            EventHandler copy = this.EditRequested;

            if (copy != null)
                copy(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised by the view button, and by a plain double-click on a Finished cell.
        /// </summary>
        private void OnViewRequested()
        {
            EventHandler copy = this.ViewRequested;

            if (copy != null)
                copy(this, EventArgs.Empty);
        }

        private void OnDetailsRequested()
        {
            EventHandler copy = this.DetailsRequested;

            if (copy != null)
                copy(this, EventArgs.Empty);
        }
    }
    
}
