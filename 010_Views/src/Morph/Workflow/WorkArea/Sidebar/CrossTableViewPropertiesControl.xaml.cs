/*
 * Sidebar panel that edits the core properties of one analysis cross table belonging to a
 * workspace table control. The constructor stores the table's analysis cross table and starts
 * watching the core-properties child control. ShowProperties keeps a clone of the current core in
 * _prevCrossTableCore and gives the child a second clone, so pending edits are found by comparing
 * the child against that snapshot. Back, Remove, Revert and Apply run through a ShortcutManager
 * whose enabled and visible states are recomputed from that comparison. Apply writes the edited
 * core back, pushes an undo entry, refreshes the table and report views and then takes a new
 * snapshot.
 */
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Views;

namespace Morph.Workflow.WorkArea.Sidebar
{
    internal partial class CrossTableViewPropertiesControl : WorkAreaPanelBase
    {
        public CrossTableViewPropertiesControl(Morph.Workflow.Workspace.WorkspaceTableControl tableControl)
        {
            InitializeComponent();

            this.TableControl = tableControl;
            // The analysis table is fetched once here, and the later methods use this stored
            // instance rather than asking the view again.
            this.AnalysisCrossTable = this.TableControl.CrossTableView.GetAnalysisTable();
            this.InitializeHeader();
            // The watcher routes change notifications from the core-properties control to
            // HandleCorePropertyChanged; ShowProperties detaches it and attaches it again around
            // reinitialisation.
            _propertyChangedHandler = new AppControlWatcher(new Morph.CrossTables.CrossTableCorePropertiesControl[] { this.ctlCoreProperties }, this.HandleCorePropertyChanged, Array.Empty<string>());
        }

        #region Fields

        /// <summary>
        /// Baseline taken by ShowProperties: GetPropertyChanges compares against it, and it becomes
        /// the old value in the undo entry that Apply pushes.
        /// </summary>
        private Morph.CSContracts.CrossTables.CrossTableCore _prevCrossTableCore;
        /// <summary>
        /// True only while ShowProperties reinitialises the child control, so
        /// HandleCorePropertyChanged skips command updates during that window.
        /// </summary>
        private bool _isShowingProperties;
        private readonly AppControlWatcher _propertyChangedHandler;

        public const string BackCommandName = "Back";
        public const string RemoveCommandName = "Remove";
        public const string RevertCommandName = "Revert";
        public const string ApplyCommandName = "Apply";
        /// <summary>
        /// Commands are registered when the control loads and reset when it unloads, so a reloaded
        /// control registers them again.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager();
        #endregion

        #region Properties

        public Morph.Workflow.Workspace.WorkspaceTableControl TableControl
        {
            get;
            private set;
        }

        public Morph.CSContracts.Analysis.AnalysisCrossTable AnalysisCrossTable
        {
            get;
            private set;
        }
        #endregion

        #region Public methods

        #region Event handler

        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Resize();
        }

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            this.UseLayoutRounding = false;

            this.InitializeCommands();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            this.CommandManager?.Reset();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        private void InitializeCommands()
        {
            this.CommandManager.Reset();

            this.CommandManager.Register(CrossTableViewPropertiesControl.BackCommandName, this.btnBack, null);
            this.CommandManager.Register(CrossTableViewPropertiesControl.RemoveCommandName, this.btnRemove, null);
            this.CommandManager.Register(CrossTableViewPropertiesControl.RevertCommandName, this.btnRevert, null);
            // Apply is the only command with a keyboard gesture, Ctrl+Enter.
            this.CommandManager.Register(CrossTableViewPropertiesControl.ApplyCommandName, this.btnApply, new KeyGesture(Key.Enter, ModifierKeys.Control));

            this.CommandManager.SetHostElement(this);
            // The handler names show the mapping: the diagram-requested callback decides enabled
            // state, the dependency-requested callback decides visibility, and the triggered
            // callback runs the command.
            this.CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
            this.CommandManager.AddDependencyRequestedHandler(this.commandManager_CommandIsVisible);
            this.CommandManager.AddTriggeredHandler(this.commandManager_CommandExecuted);

            // Evaluate all commands once so the buttons match the current state straight after
            // registration.
            this.UpdateCommands();
        }

        /// <summary>
        /// Updates the commands.
        /// </summary>
        public void UpdateCommands()
        {
            this.CommandManager.RequestAll();
        }

        /// <summary>
        /// Revert and Apply are enabled only when GetPropertyChanges reports a difference from the
        /// snapshot, while Back and Remove stay enabled. The change set is built for every command,
        /// including those that do not use it.
        /// </summary>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            var propertyChanges = this.GetPropertyChanges();

            var commandId = e.GetMessage();
            switch (commandId)
            {
                case CrossTableViewPropertiesControl.RevertCommandName:
                case CrossTableViewPropertiesControl.ApplyCommandName:
                    e.SetIsHandled(propertyChanges.HasItems());
                    break;
                default:
                    e.SetIsHandled(true);
                    break;
            }
        }

        /// <summary>
        /// Only Revert is hidden when nothing has changed. Apply stays visible and is disabled
        /// through the can-execute handler.
        /// </summary>
        private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
        {
            switch (e.GetMessage())
            {
                case CrossTableViewPropertiesControl.RevertCommandName:
                    e.SetProceed(this.GetPropertyChanges().HasItems());
                    break;
                default:
                    e.SetProceed(true);
                    break;
            }
        }

        /// <summary>
        /// Command names outside the four constants fall through the switch and do nothing.
        /// </summary>
        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            var commandId = e.GetName();
            switch (commandId)
            {
                case CrossTableViewPropertiesControl.BackCommandName:
                    this.GoBack();
                    break;
                case CrossTableViewPropertiesControl.RemoveCommandName:
                    this.Remove();
                    break;
                case CrossTableViewPropertiesControl.RevertCommandName:
                    this.Revert();
                    break;
                case CrossTableViewPropertiesControl.ApplyCommandName:
                    this.Apply();
                    break;
            }
        }
        #endregion

        private void InitializeHeader()
        {
            this.imgImage.Source = AnalysisObjectListControl.GetObjectIcon(this.AnalysisCrossTable);
            this.tbMiniHelp.Text = "Create a new cross table from the viewed data.";

            this.UpdateTitle();
        }

        public void UpdateTitle()
        {
            this.tbTitle.Text = "Cross table: " + this.AnalysisCrossTable.Name;
        }

        /// <summary>
        /// Sizes the scroll viewer to its content's desired height plus 2, capped at the height
        /// left after the title, note, back button and command grid. Example: ActualHeight 600 with
        /// those parts taking 40+80+30+50 gives a cap of 400. Content wanting 250 gets 252, and
        /// content wanting 500 gets 400.
        /// </summary>
        public void Resize()
        {
            try
            {
                // Before the first layout ActualHeight is 0, and the sizing is skipped until a
                // later SizeChanged.
                if (this.ActualHeight > 0)
                {
                    if (this.scrollViewer.Content is FrameworkElement contentPanel)
                    {

                        // Forces a layout pass so DesiredSize reflects the current content, for
                        // example after a note change.
                        contentPanel.UpdateLayout();

                        double maxAvailableHeight = this.ActualHeight - this.gridTitle.ActualHeightWithMargins() - this.ctlNote.ActualHeightWithMargins()
                            - this.btnBack.ActualHeightWithMargins()
                            - this.gridCommands.ActualHeightWithMargins();

                        double scrollPanelHeight = contentPanel.DesiredSize.Height + 2;
                        // If the fixed parts are taller than the control, the cap would be
                        // negative, so it is clamped to 0.
                        if (maxAvailableHeight < 0)
                        {
                            maxAvailableHeight = 0;
                        }
                        if (scrollPanelHeight > maxAvailableHeight)
                        {
                            scrollPanelHeight = maxAvailableHeight;
                        }
                        this.scrollViewer.Height = scrollPanelHeight;
                    }
                }
            }
            catch (Exception e)
            {
                // Layout errors are logged and not rethrown, so callers such as the SizeChanged
                // and note handlers continue.
                Morph.CSContracts.Logging.Loggers.Ui.Error(e, "Error when updating UI.");
            }
        }

        public override void Refresh()
        {
            this.ShowProperties();
            this.ctlNote.Note = this.AnalysisCrossTable.Note;
        }

        public void ShowProperties()
        {
            // The flag is raised before detaching, so any notification that still arrives during
            // initialisation does not recompute the commands.
            _isShowingProperties = true;

            _propertyChangedHandler?.Detach();

            this.lblPrevalidation.Text =
                "Please select a numeric variable of the type " + this.GetModule().TypeName + ".";
            // The prevalidation hint is visible only when the module's Tables collection is empty.
            WpfUtil.SetVisibility(this.GetModule().Tables.Count == 0, this.lblPrevalidation);

            // Two separate Clone calls give the snapshot and the child's working copy as distinct
            // objects. The live Core is replaced only in Apply.
            _prevCrossTableCore = this.AnalysisCrossTable.Core.Clone();

            this.ctlCoreProperties.Initialize(this.AnalysisCrossTable.Core.Clone(), this.TableControl.Table.Output);
            this.ctlCoreProperties.ShowProperties();

            _isShowingProperties = false;
            _propertyChangedHandler?.Attach();

            // Recompute the commands against the new baseline once the watcher is active again.
            this.UpdateCommands();
        }

        public void SelectTabByLegendTag(ColumnBinding tag)
        {
            this.ctlCoreProperties.SelectTabByLegendTag(tag);
        }

        private void Remove()
        {
            this.TableControl.RemoveAnalysisObject(this.AnalysisCrossTable);
        }

        private void ctlNote_NoteChanged(object sender, ValueChangingEventArgs e)
        {
            // Note edits take effect at once with their own undo entry holding the old and new
            // text, unlike core edits, which wait for Apply. The note's height affects the space
            // left for the scroll viewer, hence the Resize.
            UndoRedoManager.Push(new ObjectDescriptionItem(this.AnalysisCrossTable, this.AnalysisCrossTable.Note, this.ctlNote.Note));

            this.AnalysisCrossTable.Note = this.ctlNote.Note;
            this.Resize();
        }

        private void HandleCorePropertyChanged(EventArgs e)
        {
            if (!_isShowingProperties)
            {
                this.UpdateCommands();
            }
        }

        private void GoBack()
        {
            // Only an explicit false from the sidebar blocks navigation; true or null clears the
            // selection and updates the sidebar content.
            var allowChange = this.GetSideBar().AllowSelectionChange(false);
            if (allowChange != false)
            {
                this.GetSideBar().SetSelectedObject(null);
                this.GetSideBar().UpdateContent(true, true, true);
            }
        }
        #endregion

        /// <summary>
        /// Builds a change set that holds at most one item, the Core property with the snapshot as
        /// old value and the child's current core as new value. An empty set means nothing is
        /// pending.
        /// </summary>
        private NamedItemCollection GetPropertyChanges()
        {
            var propertyChanges = new NamedItemCollection(this.AnalysisCrossTable);
            if (this.ctlCoreProperties.HasPropertyChanges(_prevCrossTableCore))
            {
                propertyChanges.AddItem(this.AnalysisCrossTable, nameof(AnalysisCrossTable.Core), _prevCrossTableCore, this.ctlCoreProperties.CrossTableCore);
            }

            return propertyChanges;
        }

        #region Overrides

        public bool Validate()
        {
            if (!this.ctlCoreProperties.Validate())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false if validation fails, and true without touching anything if there are no
        /// changes.
        /// </summary>
        public override bool Apply()
        {
            if (!this.Validate())
            {
                return false;
            }

            // The change set is captured before the child's Apply, so the undo entry keeps the
            // snapshot as the old value.
            var propertyChanges = this.GetPropertyChanges();
            if (!propertyChanges.HasItems())
            {
                return true;
            }

            // The child applies its edits first, so the core assigned on the next line carries
            // them.
            this.ctlCoreProperties.Apply();
            this.AnalysisCrossTable.Core = this.ctlCoreProperties.CrossTableCore;

            Morph.CSContracts.Logging.Loggers.App.Debug("Applied properties for analysis: '" + AnalysisCrossTable.Name + "'. Table: '" + TableControl.Table.Name +
                 "' old and new property settings: " + CSContracts.Util.StringUtil.JoinStringList(propertyChanges.SelectNames(), "; "));

            UndoRedoManager.Push(new NavigationCommand(propertyChanges, this.AnalysisCrossTable));
            this.TableControl.Refresh();
            this.GetWorkArea().ReportTabControl.RefreshTableAnalysis(this.TableControl.Table, this.AnalysisCrossTable);
            // Taking a new snapshot makes the applied state the baseline, so Revert and Apply find
            // no changes afterwards.
            this.ShowProperties();

            return true;
        }

        /// <summary>
        /// With showProperties false, only the command states are recomputed and the child keeps
        /// its edits.
        /// </summary>
        public override void Revert(bool showProperties = true)
        {
            if (showProperties)
            {
                this.ctlCoreProperties.Revert();
                this.ShowProperties();
            }

            this.UpdateCommands();
        }

        /// <summary>
        /// Returns null when nothing is pending. Otherwise it returns the apply/revert dialog's
        /// result, which callers treat as blocking only when it is false.
        /// </summary>
        public override bool? AllowSelectionChange(bool showPropertiesOnRevert)
        {
            if (this.GetPropertyChanges().HasItems())
            {
                return ApplyRevertDialog.ShowApplyRevertDialog(this, showPropertiesOnRevert);
            }
            else
            {
                return null;
            }
        }

        public override void Dispose()
        {
            this.ctlCoreProperties.Dispose();
        }
        #endregion
    }
}
