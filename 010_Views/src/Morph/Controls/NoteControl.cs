using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace Morph.Controls;

/// <summary>
/// A reusable note component that displays a note with a left colored indicator border,
/// supports clickable "click to edit" and "edit" text to allow editing the note,
/// and displays the note text with wrapping for longer notes.
/// The colored border on the left of the notes will be darker when there is a note.
/// Does not save the date or who entered it.
/// </summary>
internal partial class NoteControl : UserControl
{
    /// <summary>
    /// The note contents.
    /// </summary>
    private string _note;

    #region |    Constructor    |

    /// <summary>
    /// Creates a new instance of the <see cref="NoteControl" /> class.
    /// </summary>
    public NoteControl()
    {
        InitializeComponent();
        // The constructor sets a default cap of 60 device-independent pixels; taller notes scroll
        // inside the scroll host.
        MaxTextHeight = 60;
    }

    #endregion

    #region Events

    /// <summary>
    /// Occurs when the note changes.
    /// </summary>
    public event NoteChangedEventHandler? NoteChanged;

    #endregion

    #region |    Event Handlers     |            

    /// <summary>
    /// Handles mouse entering the add note panel.
    /// Highlight left border bar when mouse is over add note panel.
    /// </summary>
    /// <param name="sender">The sender object (the panel).</param>
    /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
    private void pnlCreate_MouseEnter(object sender, MouseEventArgs e)
    {
        // The darker brush is shown while hovering; pnlCreate is only visible when there is no
        // note, so leaving always restores the lighter brush.
        rectLeft.Fill = (Brush)FindResource(ResourceStrings.ResolveString(548574911));
    }

    /// <summary>
    /// Handles mouse leaving the add note panel.
    /// Unhighlight left border bar when mouse is no longer over add note panel.
    /// </summary>
    /// <param name="sender">The sender object (the panel).</param>
    /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
    private void pnlCreate_MouseLeave(object sender, MouseEventArgs e)
    {
        rectLeft.Fill = (Brush)FindResource(ResourceStrings.ResolveString(548574886));
    }

    /// <summary>
    /// Handles the click event on the "create" "click to add note" clickable labels wrapped in hyperlinks
    /// Show the edit dialog for the user to add the note contents.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void lnkCreate_Click(object sender, RoutedEventArgs e)
    {
        EditNote();
    }

    /// <summary>
    /// Handles the click event on the "edit" "edit" clickable labels wrapped in hyperlinks
    /// Show the edit dialog for the user to edit the note contents.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void lnkEdit_Click(object sender, RoutedEventArgs e)
    {
        EditNote();
    }

    /// <summary>
    /// Handles the click event on a "remove" clickable label.
    /// Remove the note, even though the text box and edit dialog permit you to have no note
    /// through deleteing everything, this provides an explicit and easy to undersatnd method
    /// to delete the note, but then allows undo by editing and in the new note edit dialog entering
    /// the old note again.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void lnkRemove_Click(object sender, RoutedEventArgs e)
    {
        // The previous value is captured before the setter runs, because the setter overwrites
        // _note and the event needs both old and new values.
        var oldNote = _note;

        // Assigning through the property rather than the field keeps the text, panel visibility
        // and bar colour in step; the setter returns early when the note is already empty.
        Note = string.Empty;

        // Focus moves to the create link only if a note existed, since otherwise pnlCreate was
        // already shown and nothing changed on screen.
        if (!string.IsNullOrEmpty(oldNote)) lnkCreate2.FocusLink();

        // The event is raised even when the note was already empty, so handlers can see an old and
        // new value that are equal.
        OnNoteChanged(new ValueChangingEventArgs(null, oldNote, _note));
    }

    #endregion

    #region |    Public Methods    | 

    /// <summary>
    /// Show the <see cref="InputDialog"/> so the user can make changes to the note contents.
    /// Called when the note is clicked.
    /// </summary>
    public bool EditNote()
    {
        // Two copies are needed because editNote is passed by ref and replaced by the dialog,
        // while oldNote stays as the comparison baseline.
        var oldNote = _note;
        var editNote = _note;

        if (InputDialog.ShowDialog(ref editNote, "Edit Note", 1000, false, true, null, null, Window.GetWindow(this))) // Show an edit box so the user can make changes to the note contents.
        {
            // Trimming means a note of only whitespace becomes empty and the control falls back to
            // the create UI.
            Note = editNote.Trim();

            // If the note just went from blank to containing stuff (and we've been initalized) then bring the "edit" link forward.
            if (IsVisible && string.IsNullOrEmpty(oldNote) && !string.IsNullOrEmpty(Note)) lnkEdit2.FocusLink();

            // The comparison is made after trimming, so adding only leading or trailing spaces
            // counts as no change and returns false.
            if (Note != oldNote) // Only trigger this event if the note has actually be changed.
            {
                OnNoteChanged(new ValueChangingEventArgs(null, oldNote, Note));
                return true; // success
            }
        }

        return false; // Didn't change anything
    }

    #endregion

    #region |    Properties    | 

    /// <summary>
    /// Gets or sets the note.
    /// </summary>
    public string Note
    {
        get => _note;
        set
        { 
            // Skipping an identical value avoids redundant resource lookups and visibility
            // updates; note that a null and an empty note are not equal here, so moving between
            // them still refreshes the UI.
            if (_note == value) return;
            _note = value;
            tbNote.Text = _note; // Updates the note text that the user can see.
            // If there is no note, then show the "click to add a note" UI, else show the edit UI.
            WpfUtil.SetVisibility(string.IsNullOrEmpty(_note), pnlCreate);
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(_note), pnlEdit, bdrNote);
            // The bar uses the same two brush keys as the mouse enter and leave handlers, so
            // hovering over the create panel previews the darker colour shown when a note exists.
            rectLeft.Fill = string.IsNullOrEmpty(_note) ? (Brush)FindResource(ResourceStrings.ResolveString(548574886)) : (Brush)FindResource(ResourceStrings.ResolveString(548574911));
        }
    }

    /// <summary>
    /// The maximum height of the textbox displaying the note.
    /// The scroll viewer scrolls.
    /// </summary>
    public double MaxTextHeight
    {
        get => scrollViewer.MaxHeight;
        set => scrollViewer.MaxHeight = value;
    }
     
    #endregion

    #region Helper Methods

    /// <summary>
    /// Raises the <see cref="NoteChanged" /> event.
    /// </summary>
    /// <param name="e">The <see cref="ValueChangingEventArgs" /> instance containing the event data.</param>
    protected virtual void OnNoteChanged(ValueChangingEventArgs e) => NoteChanged?.Invoke(this, e);

    #endregion
}
