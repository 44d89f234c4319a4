using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed partial class AnalysisDetailsPage : DetailControl, IEditablePage
    {
        #region Members

        private AnalysisContext context;  // Object containing the chart frame and its data.

        #endregion

        #region Constructor

        /// <summary>
        /// Create the object that provides viewing and editing of an analysis chart in the right panel.
        /// </summary>
        /// <param name="context"> object containing the chart frame and its data. </param>
        public AnalysisDetailsPage(AnalysisContext context)
        {
            this.InitializeComponent();
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnSizeChanged);
            this.SetContext(context);
        }
        #endregion

        #region Properties

        public AnalysisContext GetContext()
        {
            return this.context;
        }

        private void SetContext(AnalysisContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// The analysis chart to be shown and could be edited.
        /// </summary>
        public Morph.CSContracts.Analysis.AnalysisChart GetAnalysisChart()
        {
            return this.GetContext()?.GetChart();
        }

        /// <summary>
        /// The chart core is the plot part of the chart.
        /// </summary>
        public Morph.CSContracts.Charting.ChartCore GetChartCore()
        {
            return this.GetContext()?.GetChartCore();
        }

        #endregion

        #region Event Handlers

        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            this.ResizeEditor();
        }

        #endregion

        #region Display Methods

        public void UpdateEditor()
        {
            EditorBase editor = null;
            if (this.GetContext().GetSelection().GetSelectedObject() == null)
            {
                editor = new ChartHost(this.GetChartCore());
            }
            else
            {
                Category category = this.GetContext().GetSelection().GetSelectedObject() as Category;
                if (category != null)
                {
                    editor = new CategoryEditorView(category);
                }
                else
                {
                    Series series = this.GetContext().GetSelection().GetSelectedObject() as Series;
                    if (series != null)
                    {
                        editor = new SeriesEditor(series, this.GetChartCore());
                    }
                }
            }
            if (editor != null)
            {
                this.ShowEditor(editor);
            }
        }

        /// <summary>
        /// Access the chart settings control being shown in this panel.
        /// </summary>
        public EditorBase GetEditorView()
        {
            return (EditorBase)this.viewHost.Content;
        }

        /// <summary>
        /// Show the given chart settings control in this panel.
        /// </summary>
        public void ShowEditor(EditorBase editor)
        {
            if (this.GetEditorView() != null)
            {
                // Unhook the outgoing editor first so its events no longer reach this page once
                // another editor replaces it.
                this.GetEditorView().RemoveChangedHandler(new ObjectEventHandler<ButtonState>(this.OnEditorChanged));
                this.GetEditorView().RemoveStateChangedHandler(new System.EventHandler(this.OnStateChanged));
                this.GetEditorView().RemoveLayoutChangedHandler(new System.EventHandler(this.OnLayoutChanged));
                this.GetEditorView().RemoveIconChangedHandler(new System.EventHandler(this.OnIconChanged));
                this.GetEditorView().RemoveEditorRequestedHandler(new ObjectEventHandler<EditorBase>(this.OnEditorRequested));
            }
            // The new editor gets its workspace and selection before LoadValues, since loading
            // reads from them.
            this.viewHost.Content = editor;
            editor.SetWorkspace(this.GetContext().GetWorkspace());
            editor.SetSelection(this.GetContext().GetSelection());
            this.helpText.Text = editor.MiniHelp;
            this.descriptionBox.Text = editor.GetTitle();

            // Button visibility is set before ResizeEditor, because the height sum subtracts the
            // button panel only when the editor shows buttons.
            editor.ShowsButtons().SetVisibility((UIElement)this.buttonPanel);
            (editor is ChartHost).SetVisibility((UIElement)this.noteEditor);

            // Handlers are attached only after LoadValues, so change events raised while loading
            // do not trigger OnEditorChanged or mark the context changed.
            editor.LoadValues();

            editor.AddChangedHandler(new ObjectEventHandler<ButtonState>(this.OnEditorChanged));
            editor.AddStateChangedHandler(new System.EventHandler(this.OnStateChanged));
            editor.AddLayoutChangedHandler(new System.EventHandler(this.OnLayoutChanged));
            editor.AddIconChangedHandler(new System.EventHandler(this.OnIconChanged));
            editor.AddEditorRequestedHandler(new ObjectEventHandler<EditorBase>(this.OnEditorRequested));

            // Resize before updating image, name and buttons so the editor height is based on the
            // header and panels now visible.
            this.ResizeEditor();

            this.UpdateImage();
            this.UpdateName();

            this.UpdateButtons();
        }

        /// <summary>
        /// Update this control to show the latest information.
        /// </summary>
        public override void Refresh()
        {
            this.UpdateEditor();
            this.UpdateNote();
        }

        #endregion

        /// <summary>
        /// Resize the height of the editor to the space that is left.
        /// </summary>
        public void ResizeEditor()
        {
            if (this.ActualHeight > 0 && this.GetEditorView() != null)
            {
                this.GetEditorView().UpdateLayout();

                // The editor gets whatever height the header, title box, note box and, if shown,
                // the button panel leave. For example, 600 - 50 - 30 - 80 - 40 = 400.
                double available = this.ActualHeight - headerGrid.ActualHeightWithMargins() - descriptionBox.ActualHeightWithMargins() - noteEditor.ActualHeightWithMargins() - (this.GetEditorView().ShowsButtons() ? buttonPanel.ActualHeightWithMargins() : 0);
                // The 2 extra units are added to the editor's own desired height. A desired 250
                // gives 252, which fits in 400; a desired 500 is cut to 400.
                double height = this.GetEditorView().DesiredSize.Height + 2;
                // Negative space is clamped to 0 so the host height is never set below zero.
                if (available < 0) { available = 0; } if (height > available) { height = available; }

                this.viewHost.Height = height;
            }
        }

        private void OnEditorChanged(object sender, Morph.CSContracts.ObjectEventArgs<ButtonState> e)
        {
            // The shown editor keeps its pending edit; only the buttons follow its state.
            this.UpdateButtons();
            this.ResizeEditor();
            // Both the context and the page info are flagged, so the work area sees unsaved edits.
            this.GetContext().MarkChanged();
            this.GetPageInfo().IsChanged = true;
        }

        private void OnStateChanged(object sender, System.EventArgs e)
        {
            this.UpdateButtons();
        }

        private void OnIconChanged(object sender, System.EventArgs e)
        {
            this.UpdateImage();
        }

        private void OnLayoutChanged(object sender, System.EventArgs e)
        {
            this.ResizeEditor();
        }

        private void OnEditorRequested(object sender, Morph.CSContracts.ObjectEventArgs<EditorBase> e)
        {
            // Going back to the whole-chart editor clears the selection so it agrees with what
            // UpdateEditor would pick.
            if (e.Object is ChartHost)
            {
                this.GetContext().SelectObject(null);
            }

            this.ShowEditor(e.Object);
        }

        #region Button Handlers

        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool? allowed = this.AllowSelectionChange(false);
            // A null result means nothing was pending and false means the user declined, so only
            // an explicit false keeps the editor open; null and true both go on to close.
            if (!allowed.GetValueOrDefault() & allowed.HasValue) { return; }

            this.CloseEditor();
        }

        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The panel closes only when Apply reports success.
            if (this.Apply()) { this.CloseEditor(); }
        }

        private void UndoButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.GetEditorView().Undo();
        }

        #endregion


        #region Hiding/Display of Buttons

        private void CloseEditor()
        {
            // A true result means the editor handled the close itself, so the work area is not
            // told to refresh.
            if (this.GetEditorView().HandleClose()) { return; }

            // When the editor does not handle the close, the work area's working set is refreshed.
            this.GetWorkArea().WorkingSet_Changed(true, true);
        }

        private void UpdateButtons()
        {
            this.EnableButtons(this.HasPendingChanges());
        }

        private void EnableButtons(bool enabled)
        {
            this.undoButton.IsEnabled = enabled; this.okButton.IsEnabled = enabled;
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Set values by making edits visible to the source code by updating internal collections using defined interfaces.
        /// </summary>
        public override bool Apply()
        {
            if (this.GetEditorView().HasErrors()) { return false; }

            // Having no changes still counts as success, so OK closes the editor without applying
            // anything.
            if (!this.GetEditorView().HasChanges()) { return true; }

            ButtonState update = this.GetEditorView().BuildUpdate();

            // The update is built from the editor's values and passed to the context as one unit.
            this.GetContext().ApplyChanges(update, false);
            // After applying, the selection is cleared so the next UpdateEditor shows the whole
            // chart.
            this.GetContext().SelectObject(null);

            return true;
        }

        /// <summary>
        /// Does this panel contain changes to the data? Allows user to tell work area to close.
        /// </summary>
        public bool HasPendingChanges()
        {
            // With no editor shown, nothing is pending, so the buttons stay disabled.
            return this.GetEditorView() != null && this.GetEditorView().HasChanges();
        }

        /// <summary>
        /// Check if this panel needs to have Apply called to save changes. Allows work area to ask if it can shift the selected panel to another location.
        /// </summary>
        public override bool? AllowSelectionChange(bool canCancel)
        {
            // The user is asked only when something is pending; canCancel is passed on to the
            // dialog.
            if (this.HasPendingChanges()) { return ApplyRevertDialog.ConfirmChanges(this, canCancel); }

            // A null result tells the caller that no question was asked.
            return null;
        }

        /// <summary>
        /// Revert to last valid state before the Apply was called. Disable undo and apply buttons.
        /// </summary>
        public override void Revert(bool reload = true)
        {
            if (this.GetEditorView() != null)
            {
                this.GetEditorView().Undo();

                // With reload false, the fields keep whatever state Undo left them in.
                if (reload) { this.GetEditorView().LoadValues(); }

                // Buttons are disabled directly rather than through HasPendingChanges, since the
                // revert is taken as clearing all pending edits.
                this.EnableButtons(false);
                this.ResizeEditor();
            }
        }

        #endregion

        #region The Note Box
        private void NoteEditor_NoteChanged(object sender, ChangedEventArgs e)
        {
            ((Morph.CSContracts.Analysis.AnalysisObject)this.GetAnalysisChart()).Note = this.noteEditor.Note;
            // Only the page info is flagged here; the context is not marked changed.
            this.GetPageInfo().IsChanged = true;
        }

        #endregion

        /// <summary>
        /// Update to make the displayed icon image match the internal chart.
        /// </summary>
        public void UpdateImage()
        {
            if (this.GetEditorView() != null)
            {
                this.objectImage.Source = this.GetEditorView().GetIcon();
            }
        }

        /// <summary>
        /// Update title and description to make them match the internal chart.
        /// </summary>
        public void UpdateName()
        {
            if (this.GetEditorView() != null)
            {
                // The chart's current name is pushed into the editor before its description is
                // read, so the header text reflects any rename.
                this.GetEditorView().SetName(((Morph.CSContracts.Analysis.AnalysisObject)this.GetAnalysisChart()).Name);
                this.nameText.Text = this.GetEditorView().GetDescription();
            }
        }

        /// <summary>
        /// Update note to make it match the internal chart.
        /// </summary>
        public void UpdateNote()
        {
            // Without a chart, the note box keeps its previous text.
            if ((object)this.GetAnalysisChart() != null)
            {
                this.noteEditor.Note = ((Morph.CSContracts.Analysis.AnalysisObject)this.GetAnalysisChart()).Note;
            }
        }
        public override bool HasLineAtBottom => false;
    }
}
