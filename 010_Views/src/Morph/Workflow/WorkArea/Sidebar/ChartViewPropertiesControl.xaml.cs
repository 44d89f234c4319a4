/*
 * Runs the sidebar panel that edits one chart's properties. It keeps a snapshot of the chart's
 * core, lets the user edit a separate copy, and commits that copy through Apply. ShowProperties
 * takes both clones, and GetPropertyChanges compares the editor against the snapshot. That
 * comparison decides which commands are enabled, whether Revert is shown, and whether leaving the
 * panel asks to apply or revert. Commands are registered on Loaded and reset on Unloaded. Apply
 * writes the copy back to the chart, notifies the chart view and report, then reloads so the
 * applied state becomes the new snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Morph.Charting;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Logging;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Workspace;
using WorkspaceTableControl = Morph.Workflow.Workspace.WorkspaceTableControl;
using Serilog;
using Line = System.Windows.Shapes.Line;

namespace Morph.Workflow.WorkArea.Sidebar
{
    /// <summary>
    /// Interaction logic for ChartViewPropertiesControl.xaml
    /// </summary>
    internal partial class ChartViewPropertiesControl
    {
        /// <summary>
        /// Baseline core cloned in ShowProperties; GetPropertyChanges compares the editor against
        /// it and passes it as the old value of the change item.
        /// </summary>
        private ChartCore _prevChartCore;
        /// <summary>
        /// True only while ShowProperties repopulates the editor, so both change handlers skip
        /// command refreshes caused by that loading rather than by the user.
        /// </summary>
        private bool _isShowingProperties;

        /// <summary>
        /// Watches ctlCoreProperties and routes its changes to HandleCorePropertyChanged;
        /// ShowProperties detaches it while loading and attaches it again afterwards.
        /// </summary>
        private readonly AppControlWatcher _propertyChangedHandler;

        /// <summary>
        /// These hide same-named inherited constants; the strings are the keys registered with
        /// CommandManager and matched in the three command handlers.
        /// </summary>
        public new const string BackCommandName = "Back";
        public new const string RemoveCommandName = "Remove";
        public new const string RevertCommandName = "Revert";
        public new const string ApplyCommandName = "Apply";

        //================================================================================
        // Constructors
        //================================================================================
        
        public ChartViewPropertiesControl(WorkspaceTableControl tableControl)
        {
            this.InitializeComponent();

            TableControl = tableControl;
            // The chart is captured once here, whereas ChartView below reads through TableControl
            // on every access.
            AnalysisChart = tableControl.ChartView.AnalysisChart;
            _propertyChangedHandler = new AppControlWatcher(new[] {ctlCoreProperties},
                HandleCorePropertyChanged);
            // Runs after AnalysisChart is set because the header reads the chart's icon and name.
            this.InitializeHeader();

        }

        //================================================================================
        // Properties
        //================================================================================

        public new WorkspaceTableControl TableControl { get; private set; }

        public AnalysisChart AnalysisChart { get; private set; }

        public ChartViewControl ChartView
        {
            get
            {
                return TableControl.ChartView;
            }
        }
        
        public ShortcutManager CommandManager = new ShortcutManager();

        //================================================================================
        // Commands
        //================================================================================

        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Resize();
        }
        
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitializeCommands();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            CommandManager?.Reset();
        }

        private void InitializeCommands()
        {
            // Reset runs before the four registrations, matching the Reset in control_Unloaded, so
            // each load starts from the same state.
            this.CommandManager.Reset();
            this.CommandManager.Register(BackCommandName, this.btnBack, null);
            this.CommandManager.Register(RemoveCommandName, this.btnRemove, null);
            this.CommandManager.Register(RevertCommandName, this.btnRevert, null);
            // Apply is the only command with a shortcut, Ctrl+Enter; the others are bound to their
            // buttons alone.
            this.CommandManager.Register(ApplyCommandName, this.btnApply, new KeyGesture(Key.Enter, ModifierKeys.Control));
                        
            this.CommandManager.SetHostElement(this);
            this.CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
            this.CommandManager.AddDependencyRequestedHandler(new CommandIsVisibleHandler(commandManager_CommandIsVisible));
            this.CommandManager.AddTriggeredHandler(new CommandExecutedHandler(commandManager_CommandExecuted));

            // Handlers are attached above, so this first query can evaluate enablement and
            // visibility for every command.
            this.UpdateCommands();
        }

        public new void UpdateCommands()
        {
            this.CommandManager.RequestAll();
        }

        /// <summary>
        /// Apply and Revert are enabled only when a change exists; every other command is always
        /// enabled. The change set is rebuilt on each query.
        /// </summary>
        private void commandManager_CommandCanExecute(
            object sender, StatusEventArgs e)
        {
            NamedItemCollection propertyChanges = this.GetPropertyChanges();

            switch (e.GetMessage())
            {
                case ApplyCommandName:
                case RevertCommandName:
                    e.SetIsHandled(propertyChanges.HasItems());
                    break;
                default:
                    e.SetIsHandled(true);
                    break;
            }
        }
        
        /// <summary>
        /// Revert is hidden, not just disabled, when nothing differs from the baseline.
        /// </summary>
        private void commandManager_CommandIsVisible(
            object sender, MessageEventArgs2 e)
        {
            if (e.GetMessage() == RevertCommandName)
            {
                e.SetProceed(this.GetPropertyChanges().HasItems());
            }
            else
            {
                e.SetProceed(true);
            }
        }

        /// <summary>
        /// Names other than the four registered ones fall through without action.
        /// </summary>
        private void commandManager_CommandExecuted(
            object sender, NamedValueEventArgs e)
        {
            switch (e.GetName())
            {
                case BackCommandName:
                    this.GoBack();
                    break;
                case RemoveCommandName:
                    this.Remove();
                    break;
                case RevertCommandName:
                    this.Revert(true);
                    break;
                case ApplyCommandName:
                    this.Apply();
                    break;
            }
        }

        private void InitializeHeader()
        {
            this.imgImage.Source = AnalysisObjectListControl.GetObjectIcon(this.AnalysisChart);
            this.tbMiniHelp.Text = R.ChartPropertiesMiniHelp.Resource();
            this.UpdateTitle();
        }

        public void UpdateTitle()
        {
            // The chart name is appended directly to the resource text, with no separator added
            // here.
            this.tbTitle.Text = R.ChartPropertiesTitle.Resource() + this.AnalysisChart.Name;
        }

        /// <summary>
        /// Gives the scroll viewer the height left over by the title, note, back button and command
        /// grid, but no more than its content needs.
        /// </summary>
        private void Resize()
        {
            try
            {
                if (this.ActualHeight > 0)
                {
                    if (this.scrollViewer.Content is FrameworkElement contentElement)
                    {

                        contentElement.UpdateLayout();
                        // Example: ActualHeight 600 minus 40, 60, 30 and 50 leaves 420. Content
                        // wanting 300 gets 302; content wanting 500 gets 502, capped to 420. A
                        // negative remainder becomes 0.
                        double height = this.ActualHeight -
                            this.gridTitle.ActualHeightWithMargins() -
                            this.ctlNote.ActualHeightWithMargins() -
                            this.btnBack.ActualHeightWithMargins() -
                            this.gridCommands.ActualHeightWithMargins();
                        double maxHeight = contentElement.DesiredSize.Height + 2;

                        if (height < 0)
                            height = 0;

                        if (maxHeight > height)
                            maxHeight = height;

                        this.scrollViewer.Height = maxHeight;
                    }
                }
            }
            catch (Exception e)
            {
                // Layout failures are logged and swallowed so a resize cannot break the UI.
                Loggers.Ui.Error(e, R.ErrorResizingControl);
            }
        }
                
        public override void Refresh()
        {
            this.ShowProperties();

            if (this.AnalysisChart != null)
            {
                // The note is refreshed separately, since ShowProperties only reloads the core
                // editor.
                this.ctlNote.Note = this.AnalysisChart.Note;
            }
        }

        public void ShowProperties()
        {
            _isShowingProperties = true;

            // Detaching keeps the editor's own initialization from reaching
            // HandleCorePropertyChanged.
            _propertyChangedHandler?.Detach();

            lblPrevalidation.Text = R.TextPreValidation + GetModule().TypeName + R.TextPreValidationPostfix;
            // The prevalidation label is visible only when the module has no tables.
            WpfUtil.SetVisibility(GetModule().Tables.Count == 0, lblPrevalidation);

            // Two independent clones: one is the untouched baseline, the other is edited, so
            // editing changes neither the chart nor the baseline until Apply.
            _prevChartCore = this.AnalysisChart.Core.Clone();
            this.ctlCoreProperties.Initialize(this.AnalysisChart.Core.Clone(), TableControl.Table.Output);
            this.ctlCoreProperties.ShowProperties();

            _propertyChangedHandler.Attach();

            _isShowingProperties = false;

            // Called after the flag is cleared so the commands reflect the freshly loaded,
            // unchanged state.
            this.UpdateCommands();
        }

        /// <summary>
        /// Holds at most one item, the core, labelled R.LabelCore with the baseline as old value
        /// and the editor's core as new value.
        /// </summary>
        private NamedItemCollection GetPropertyChanges()
        {
            NamedItemCollection propertyChanges =
                new NamedItemCollection(this.AnalysisChart);

            if (ctlCoreProperties.HasPropertyChanges(_prevChartCore))
            {
                propertyChanges.AddItem(this.AnalysisChart, R.LabelCore, _prevChartCore, ctlCoreProperties.ChartCore);
            }

            return propertyChanges;
        }

        private void HandleCorePropertyChanged(EventArgs e)
        {
            if (!_isShowingProperties)
            {
                this.UpdateCommands();
            }
        }
        
        /// <summary>
        /// Second path for the same refresh as the watcher; both are silenced by
        /// _isShowingProperties.
        /// </summary>
        private void ctlCoreProperties_PropertyChanged(object sender, EventArgs e)
        {
            if (!_isShowingProperties)
            {
                this.UpdateCommands();
            }
        }

        /// <summary>
        /// Returns true when there is nothing to apply or the apply succeeds, and false only when
        /// validation fails, leaving the edits in place.
        /// </summary>
        public override bool Apply()
        {
            NamedItemCollection propertyChanges = this.GetPropertyChanges();

            if (!propertyChanges.HasItems())
            {
                return true;
            }

            if (!ctlCoreProperties.Validate())
            {
                return false;
            }

            ctlCoreProperties.Apply();
            // The editor's core object itself is assigned to the chart; the ShowProperties call
            // below hands the editor a fresh clone so they stop sharing it.
            AnalysisChart.Core = ctlCoreProperties.ChartCore;

            // To avoid resetting formats and calculated columns, we compare if it has only visual changes to the previous chart core.
            propertyChanges.SetFlag(!propertyChanges.Any(a => a.GetPropertyName() == R.LabelData) &&
                                    _prevChartCore.HasOnlyVisualChanges(ctlCoreProperties.ChartCore));

            // The flagged change set tells the chart view whether only visual settings changed.
            ChartView.HandlePropertiesChanged(
                propertyChanges,
                false,
                false);

            // The report tab is updated with the same table and chart after the view has handled
            // the change.
            GetWorkArea().ReportTabControl.UpdateReport(TableControl.Table, AnalysisChart);

            // Reloading makes the applied core the new baseline, so Apply and Revert become
            // disabled again.
            this.ShowProperties();

            return true;
        }

        public override void Revert(bool showProperties = true)
        {
            // Whatever showProperties is, the editor is reloaded from the chart's current core,
            // discarding unapplied edits.
            this.ShowProperties();
            this.UpdateCommands();
        }

        /// <summary>
        /// Returns null when nothing is pending; otherwise it returns the dialog's result, where
        /// false means the user cancelled.
        /// </summary>
        public override bool? AllowSelectionChange(bool showPropertiesOnRevert)
        {
            if (this.GetPropertyChanges().HasItems())
            {
                return ApplyRevertDialog.ShowApplyRevertDialog(this, showPropertiesOnRevert);
            }

            return null;
        }   
             
        public void EditSeries(int index)
        {
            ctlCoreProperties.EditSeries(index);
        }

        private void GoBack()
        {
            bool? allowSelectionChange = this.AllowSelectionChange(false);

            // Do not continue the back action if the user doesnt allow it (via the allow selection change dialog).
            if (allowSelectionChange == false)
            {
                return;
            }

            // The side bar's revert result is checked for false only, so true and null both
            // continue to the summary.
            bool? revertedChanges = this.GetSideBar().RevertPropertyChanges(false);

            if (revertedChanges != false)
            {
                this.GetSideBar().ShowSummary(null);

                this.GetSideBar().UpdateAxes(updateDimensions: true,
                    updateSeriesSort: true,
                    updateBinSize: true);
            }            
        }

        private void Remove()
        {
            this.TableControl.RemoveAnalysisObject(this.AnalysisChart);
        }

        public void SelectTabByObject(object obj)
        {
            this.ctlCoreProperties.SelectTabByObject(obj);
        }

        private void ctlNote_NoteChanged(object sender, ValueChangingEventArgs e)
        {
            // The undo item is built before the chart is updated, so it captures the previous note
            // alongside the new one.
            UndoRedoManager.Push(new ObjectDescriptionItem(this.AnalysisChart,
                this.AnalysisChart.Note,
                this.ctlNote.Note));
            this.AnalysisChart.Note = this.ctlNote.Note;
            // A changed note can change the note control's height, which alters the space left for
            // the scroll viewer.
            this.Resize();
        }
    }
}
