namespace AnalysisPanels
{
    using Morph.Analysis;
    using Morph.CSContracts;
    using Morph.CSContracts.Analysis;
    using Morph.CSContracts.Configuration;
    using Morph.CSContracts.Localization;
    using Morph.FSContracts;
    using Morph.Wpf.Common.Services;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AnalysisObjectsPanel.xaml
    /// </summary>
    internal abstract partial class AnalysisObjectsPanel : UserControl
    {
        #region Fields

        /// <summary>
        /// The analysis view
        /// </summary>
        private readonly AnalysisView analysisView;

        /// <summary>
        /// The metadataset
        /// </summary>
        private readonly MetaDataset metaDataset;

        /// <summary>
        /// The filtered dataset
        /// </summary>
        private readonly IDataset filteredDataset;

        /// <summary>
        /// The analysis chart dialog location and size
        /// </summary>
        private LocationAndSize analysisChartDialogLocationAndSize;

        /// <summary>
        /// The analysis cross table dialog location and size
        /// </summary>
        private LocationAndSize analysisCrossTableDialogLocationAndSize;

        /// <summary>
        /// The custom colors
        /// </summary>
        private ColorPalette customColors;

        /// <summary>
        /// The is busy
        /// </summary>
        private bool isBusy;

        /// <summary>
        /// The handlers invoked when a note is changed
        /// </summary>
        private ObjectEventHandler<Tuple<AnalysisObject, string, string>> noteChangedHandler;

        /// <summary>
        /// The handlers invoked when an object is renamed
        /// </summary>
        private ObjectEventHandler<Tuple<AnalysisObject, string, string>> objectRenamedHandler;

        /// <summary>
        /// The handlers invoked when an object is added
        /// </summary>
        private ObjectEventHandler<AnalysisObject> objectAddedHandler;

        /// <summary>
        /// The handlers invoked when an object is removed
        /// </summary>
        private ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>> objectRemovedHandler;

        /// <summary>
        /// The handlers invoked when objects are reordered
        /// </summary>
        private ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>> objectsReorderedHandler;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisObjectsPanel"/> class.
        /// </summary>
        public AnalysisObjectsPanel()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the <see cref="Morph.CSContracts.Analysis.AnalysisView"/> that the analysis objects belong to.
        /// </summary>
        /// <value>The analysis view.</value>
        protected virtual AnalysisView AnalysisView
        {
            get
            {
                return this.analysisView;
            }
        }

        /// <summary>
        /// Gets the <see cref="MetaDataset"/> that analysis objects are defined by.
        /// </summary>
        /// <value>The metadataset.</value>
        protected virtual MetaDataset MetaDataset
        {
            get
            {
                return this.metaDataset;
            }
        }

        /// <summary>
        /// Gets the user filtered <see cref="IDataset"/> that the analysis objects are applied on.
        /// </summary>
        /// <value>The filtered dataset.</value>
        protected virtual IDataset FilteredDataset
        {
            get
            {
                return this.filteredDataset;
            }
        }

        /// <summary>
        /// Gets the <see cref="LocationAndSize"/> of the chart dialog.
        /// </summary>
        /// <value>The analysis chart dialog location and size.</value>
        public virtual LocationAndSize AnalysisChartDialogLocationAndSize
        {
            get
            {
                return this.analysisChartDialogLocationAndSize;
            }
        }

        /// <summary>
        /// Gets the <see cref="LocationAndSize"/> of the cross table dialog.
        /// </summary>
        /// <value>The analysis cross table dialog location and size.</value>
        public virtual LocationAndSize AnalysisCrossTableDialogLocationAndSize
        {
            get
            {
                return this.analysisCrossTableDialogLocationAndSize;
            }
        }

        /// <summary>
        /// Gets the user defined <see cref="ColorPalette"/> to use in chart dialogs.
        /// </summary>
        /// <value>The custom colors.</value>
        public virtual ColorPalette CustomColors
        {
            get
            {
                return this.customColors;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets the <see cref="LocationAndSize"/> of the chart dialog.
        /// </summary>
        /// <param name="locationAndSize">The location and size.</param>
        public virtual void SetAnalysisChartDialogLocationAndSize(LocationAndSize locationAndSize)
        {
            this.analysisChartDialogLocationAndSize = locationAndSize;
        }

        /// <summary>
        /// Sets the <see cref="LocationAndSize"/> of the cross table dialog.
        /// </summary>
        /// <param name="locationAndSize">The location and size.</param>
        public virtual void SetAnalysisCrossTableDialogLocationAndSize(LocationAndSize locationAndSize)
        {
            this.analysisCrossTableDialogLocationAndSize = locationAndSize;
        }

        /// <summary>
        /// Sets the user defined <see cref="ColorPalette"/>.
        /// </summary>
        /// <param name="colors">The custom colors.</param>
        public virtual void SetCustomColors(ColorPalette colors)
        {
            this.customColors = colors;
        }

        /// <summary>
        /// Initializes the analysis objects.
        /// </summary>
        protected void InitializeAnalysisTabs()
        {
            // The tab control gets a reference back to this panel before its view is set. It calls
            // back through UpdateCallback and ModelChangedCallback.
            this.analysisTabControl.AnalysisObjectsPanel = this;
            // Unsubscribing first keeps the handler from being attached twice when this method
            // runs more than once. It also keeps SetAnalysisView from firing selection handling
            // before the callbacks are in place. The handler is attached again only after the view
            // is set.
            this.analysisTabControl.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(OnTabSelectionChanged);
            this.analysisTabControl.UpdateCallback = new System.Action<AnalysisObjectControlBase>(UpdateObjectAsync);
            this.analysisTabControl.ModelChangedCallback = new System.Action(this.HandleModelChanged);
            this.analysisTabControl.SetAnalysisView(this.AnalysisView);

            this.analysisTabControl.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(OnTabSelectionChanged);

            this.UpdateControlStates();
            // This subscription to the process-wide ClipboardMonitor keeps the paste button in
            // step with the clipboard. CloseTabs must remove it, or the singleton keeps this panel
            // reachable and keeps calling it after it is closed.
            ClipboardMonitor.Instance.ClipboardChanged -= this.OnClipboardChanged;
            ClipboardMonitor.Instance.ClipboardChanged += this.OnClipboardChanged;
        }

        /// <summary>
        /// Closes all properties dialogs of the analysis objects.
        /// </summary>
        public void CloseTabs()
        {
            // Unsubscribes before closing, pairing with the subscription in
            // InitializeAnalysisTabs.
            ClipboardMonitor.Instance.ClipboardChanged -= this.OnClipboardChanged;
            this.analysisTabControl.Close();
        }

        /// <summary>
        /// Re-orders the analysis objects.
        /// </summary>
        /// <param name="list">The list.</param>
        public void ReorderObjects(List<string> list)
        {
            this.analysisTabControl.Reorder(list);
        }

        /// <summary>
        /// Handles the model changed.
        /// </summary>
        protected virtual void HandleModelChanged()
        {
        }

        /// <summary>
        /// Handles the ClipboardChanged event of the ClipboardMonitor control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnClipboardChanged(object sender, EventArgs e)
        {
            this.UpdateControlStates();
        }

        /// <summary>
        /// Handles the Click event of the addChartMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAddChartClick(object sender, RoutedEventArgs e)
        {
            this.analysisTabControl.AddChart();
            // The button states are refreshed before the owner is notified, so the new tab is
            // enabled for properties and removal.
            this.UpdateControlStates();
            this.HandleModelChanged();
        }

        /// <summary>
        /// Handles the Click event of the addCrossTableMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAddCrossTableClick(object sender, RoutedEventArgs e)
        {
            this.analysisTabControl.AddCrossTable();
            this.UpdateControlStates();
            this.HandleModelChanged();
        }

        /// <summary>
        /// Handles the Click event of the properties button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnOpenPropertiesClick(object sender, RoutedEventArgs e)
        {
            // This guard avoids opening a dialog when no tab is selected. UpdateSelectedAsync also
            // checks for this itself.
            if (this.GetSelectedObjectControl() != null)
            {
                this.UpdateSelectedAsync();
            }
        }

        /// <summary>
        /// Handles the Click event of the remove button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            this.analysisTabControl.RemoveSelectedObject();
        }

        /// <summary>
        /// Handles the Click event of the Copy control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            this.analysisTabControl.Copy();
        }

        /// <summary>
        /// Handles the Click event of the CopyData control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCopyDataClick(object sender, RoutedEventArgs e)
        {
            this.GetSelectedObjectControl()?.CopyData();
        }

        /// <summary>
        /// Handles the Click event of the CopyImage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCopyImageClick(object sender, RoutedEventArgs e)
        {
            this.GetSelectedObjectControl()?.CopyImage();
        }

        /// <summary>
        /// Handles the Click event of the Paste control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnPasteClick(object sender, RoutedEventArgs e)
        {
            this.PasteObject();
        }

        /// <summary>
        /// Handles the SelectionChanged event of the analysisTabControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The view's selected object is kept in step with the tabs. It becomes null when no
            // tab is selected.
            this.AnalysisView.SelectedAnalysisObject = this.GetSelectedObjectControl()?.AnalysisObject;
            this.UpdateControlStates();
        }

        /// <summary>
        /// Handles the ObjectRenamed event of the analysisTabControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ObjectEventArgs{Tuple{AnalysisObject,string,string}}"/> instance containing the event data.</param>
        private void OnTabObjectRenamed(object sender, ObjectEventArgs<Tuple<AnalysisObject, string, string>> e)
        {
            // The owner is told the model changed before the rename is forwarded, the same order
            // used for notes, removals and reorders.
            this.HandleModelChanged();
            this.OnObjectRenamed(e);
        }

        /// <summary>
        /// Handles the ObjectAdded event of the analysisTabControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ObjectEventArgs{AnalysisObject}" /> instance containing the event data.</param>
        private void OnTabObjectAdded(object sender, ObjectEventArgs<AnalysisObject> e)
        {
            this.OnObjectAdded(e);
        }

        /// <summary>
        /// Handles the ObjectRemoved event of the analysisTabControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void OnTabObjectRemoved(object sender, ObjectEventArgs<Tuple<AnalysisObject, AnalysisView, int>> e)
        {
            this.HandleModelChanged();
            // Control states are refreshed because the removed tab may have been the selected one,
            // and removal may leave no selection.
            this.UpdateControlStates();
            this.OnObjectRemoved(e);
        }

        /// <summary>
        /// Handles the ObjectsReordered event of the analysisTabControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void OnTabObjectsReordered(object sender, ObjectEventArgs<Tuple<AnalysisView, List<string>, List<string>>> e)
        {
            this.HandleModelChanged();
            this.OnObjectsReordered(e);
        }

        /// <summary>
        /// Handles the NoteChanged event of the analysisTabControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void OnTabNoteChanged(object sender, ObjectEventArgs<Tuple<AnalysisObject, string, string>> e)
        {
            this.HandleModelChanged();
            this.OnNoteChanged(e);
        }

        /// <summary>
        /// Adds a new chart analysis object.
        /// </summary>
        /// <returns>ChartControl.</returns>
        public ChartControl AddChart()
        {
            return this.analysisTabControl.AddChart();
        }

        /// <summary>
        /// Adds the chart.
        /// </summary>
        /// <param name="chart">The chart.</param>
        /// <returns>ChartControl.</returns>
        public ChartControl AddChart(AnalysisChart chart)
        {
            return this.analysisTabControl.AddChart(chart);
        }

        /// <summary>
        /// Add a new cross table analysis object.
        /// </summary>
        /// <returns>CrossTableControl.</returns>
        public CrossTableControl AddCrossTable()
        {
            return this.analysisTabControl.AddCrossTable();
        }

        /// <summary>
        /// Adds the cross table.
        /// </summary>
        /// <param name="crossTable">The cross table.</param>
        /// <returns>CrossTableControl.</returns>
        public CrossTableControl AddCrossTable(AnalysisCrossTable crossTable)
        {
            return this.analysisTabControl.AddCrossTable(crossTable);
        }

        /// <summary>
        /// Returns whether can paste.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public bool CanPasteObject()
        {
            return this.analysisTabControl.CanPaste;
        }

        /// <summary>
        /// Pastes this instance.
        /// </summary>
        public void PasteObject()
        {
            // The owner is told of a model change only when the paste actually added something.
            if (this.analysisTabControl.Paste())
            {
                this.HandleModelChanged();
            }
        }

        /// <summary>
        /// Closes the tab of the specified analysis <see cref="AnalysisObject"/>.
        /// </summary>
        /// <param name="analysisObject">The analysis object.</param>
        public void CloseTab(AnalysisObject analysisObject)
        {
            AnalysisTabItem tabItem = this.analysisTabControl.FindTabItemByObject(analysisObject);
            this.analysisTabControl.ovl(tabItem, false);
        }

        /// <summary>
        /// Removes the AnalysisObjectItem that corresponds to the specified AnalysisObject from the list.
        /// </summary>
        /// <param name="analysisObject">The analysis object.</param>
        public void RemoveObject(AnalysisObject analysisObject)
        {
            this.analysisTabControl.RemoveObject(analysisObject);
        }

        /// <summary>
        /// Update the tab title to the name of the analysis object.
        /// </summary>
        /// <param name="analysisObject">The analysis object.</param>
        public void UpdateTabTitle(AnalysisObject analysisObject)
        {
            // This throws if the object has no tab, because the result of FindTabItemByObject is
            // used without a null check.
            this.analysisTabControl.FindTabItemByObject(analysisObject).Title = analysisObject.Name;
        }

        /// <summary>
        /// Opens the properties.
        /// </summary>
        public async void UpdateSelectedAsync()
        {
            if (this.GetSelectedObject() == null)
            {
                return;
            }

            // The name is captured before the dialog runs because the dialog can rename the
            // object. It is compared afterwards to decide whether to retitle the tab and raise
            // ObjectRenamed.
            var oldName = this.GetSelectedObject().Name;
            var isChanged = false;

            // Charts and cross tables use different dialog launchers. A selected control that is
            // neither leaves isChanged false.
            if (this.GetSelectedChart() != null)
            {
                isChanged = ChartDialogLauncher.ltw(this.GetSelectedChart().lqm(), this.GetSelectedChart().MetaDataset, this.AnalysisView, this.AnalysisChartDialogLocationAndSize, this.CustomColors, Window.GetWindow(this));
            }
            else if (this.GetSelectedCrossTable() != null)
            {
                isChanged = CrossTableDialogLauncher.ffy(this.GetSelectedCrossTable().lex(), this.GetSelectedCrossTable().MetaDataset, this.AnalysisView, this.AnalysisCrossTableDialogLocationAndSize, this.CustomColors, Window.GetWindow(this));
            }

            // The object is recalculated and the owner told of a model change only when the dialog
            // reports a change. A rename alone is handled separately below.
            if (isChanged)
            {
                await this.GetSelectedObjectControl().Update();
                this.HandleModelChanged();
            }

            // The rename is detected by comparing names, so it is raised even when isChanged is
            // false, for example when only the name was edited.
            if (this.GetSelectedObject().Name != oldName)
            {
                // The tab title is set from the updated name before listeners are notified, so
                // they see the renamed tab.
                this.analysisTabControl.owc().Title = this.GetSelectedObject().Name;
                this.RaiseObjectRenamed(this.GetSelectedObject(), oldName, this.GetSelectedObject().Name);
            }
        }

        /// <summary>
        /// Disables controls depending on selected <see cref="AnalysisObjectControlBase"/>.
        /// </summary>
        protected void UpdateControlStates()
        {
            if (this.IsBusy())
            {
                WpfUtil.EnableControls(false, this.addChartButton, this.removeButton, this.pasteButton);
                WpfUtil.EnableControls(this.GetSelectedObjectControl()?.IsUpdated ?? false, this.propertiesButton, this.editButton);
            }
            else
            {
                WpfUtil.EnableControls(true, this.addChartButton);
                WpfUtil.EnableControls(this.GetSelectedObjectControl() != null, this.propertiesButton, this.removeButton, this.editButton);
                WpfUtil.EnableControls(this.analysisTabControl.CanPaste, this.pasteButton);

                // CanCopy is checked before SelectedObject is dereferenced. Without that check the
                // selected object may be null, and the generic "CopyObject" text is used instead.
                this.copyMenuItem.Header = this.analysisTabControl.CanCopy
                    ? string.Format(Localizer.Localize("CopySpecificObject"), this.analysisTabControl.SelectedObject.TypeName)
                    : Localizer.Localize("CopyObject");
                WpfUtil.EnableControls(this.GetSelectedObjectControl()?.CanCopyImage ?? false, this.copyImageMenuItem);
            }
        }

        /// <summary>
        /// Returns the selected analysis object.
        /// </summary>
        public AnalysisObject GetSelectedObject()
        {
            return this.analysisTabControl.SelectedObject;
        }

        /// <summary>
        /// Selects/Highlights the supplied <see cref="AnalysisObject"/>.
        /// </summary>
        /// <param name="analysisObject">The analysis object.</param>
        public void SetSelectedObject(AnalysisObject analysisObject)
        {
            this.analysisTabControl.SelectedObject = analysisObject;
        }

        /// <summary>
        /// Gets the selected <see cref="AnalysisObjectControlBase"/>.
        /// </summary>
        protected AnalysisObjectControlBase GetSelectedObjectControl()
        {
            return this.analysisTabControl.SelectedObjectControl;
        }

        /// <summary>
        /// Gets the selected <see cref="CrossTableControl"/>.
        /// </summary>
        protected CrossTableControl GetSelectedCrossTable()
        {
            return this.GetSelectedObjectControl() as CrossTableControl;
        }

        /// <summary>
        /// Gets the selected <see cref="ChartControl"/>.
        /// </summary>
        protected ChartControl GetSelectedChart()
        {
            return this.GetSelectedObjectControl() as ChartControl;
        }

        /// <summary>
        /// Gets the list of all analysis objects in this panel.
        /// </summary>
        public List<AnalysisObjectControlBase> GetAnalysisObjectControls()
        {
            return this.analysisTabControl.AnalysisObjectControls;
        }

        /// <summary>
        /// Updates all analysis objects.
        /// </summary>
        public async Task UpdateAllAsync()
        {
            // While busy, UpdateControlStates disables add, remove and paste, and allows
            // properties and edit only for an updated selection.
            this.SetBusy(true);

            try
            {
                // Takes a snapshot of the tabs before the awaits below. Tabs added or removed while an
                // update is in flight then do not change the list being iterated, so the loop never
                // throws for a modified collection.
                var tabItems = new List<AnalysisTabItem>(this.analysisTabControl.owd().Cast<AnalysisTabItem>());

                foreach (var tabItem in tabItems)
                {
                    // Every tab is cancelled, cleared and marked not updated before any recalculation
                    // starts. That way results from an earlier pass never stay on screen for the new
                    // filtered data, and the IsUpdated checks below see a uniform starting state.
                    tabItem.nrc().Cancel();
                    tabItem.nrc().Clear();
                    tabItem.nrc().IsUpdated = false;
                    tabItem.nrc().ShowUncalculatedIndicator();
                }

                // Update selected object first
                if (this.analysisTabControl.SelectedItem is AnalysisTabItem selectedTabItem && !selectedTabItem.nrc().IsUpdated)
                {
                    await selectedTabItem.nrc().Update(this.MetaDataset, this.FilteredDataset);
                    // Runs after each awaited update so the properties and edit buttons turn on for a
                    // tab as soon as that tab is updated, even while the panel is still busy.
                    this.UpdateControlStates();
                }

                // Tabs run one after another, each awaited in turn, never in parallel. With three tabs
                // where the second is selected, the order is 2, 1, 3.
                foreach (var tabItem in tabItems)
                {
                    if (!tabItem.nrc().IsUpdated)
                    {
                        await tabItem.nrc().Update(this.MetaDataset, this.FilteredDataset);
                        this.UpdateControlStates();
                    }
                }
            }
            finally
            {
                // The busy state is cleared even if an Update throws or is cancelled.
                this.SetBusy(false);
            }
        }

        /// <summary>
        /// Updates the specified analysis object.
        /// </summary>
        public async void UpdateObjectAsync(AnalysisObjectControlBase control)
        {
            await control.Update(this.MetaDataset, this.FilteredDataset);
        }

        /// <summary>
        /// Updates the analysis objects that use any of the specified columns.
        /// </summary>
        public void UpdateObjectsUsingColumns(IEnumerable<MetaColumn> columns)
        {
            // The set keeps each control once even when it uses several of the given columns. With
            // columns A and B both used by one chart, that chart is updated once, not twice.
            var controls = new System.Collections.Generic.HashSet<AnalysisObjectControlBase>();

            foreach (var control in this.GetAnalysisObjectControls())
            {
                foreach (var col in columns)
                {
                    if (control.UsesMetaColumn(col) && !controls.Contains(control))
                    {
                        controls.Add(control);
                    }
                }
            }

            foreach (var control in controls)
            {
                // This overload is called without awaiting and without the panel's datasets, and
                // the busy state is not set here.
                control.Update();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AnalysisObjectsPanel"/> is busy updating.
        /// </summary>
        /// <value><c>true</c> if busy; otherwise, <c>false</c>.</value>
        public bool IsBusy()
        {
            return this.isBusy;
        }

        /// <summary>
        /// Sets whether this <see cref="AnalysisObjectsPanel"/> is busy updating.
        /// </summary>
        /// <param name="busy"><c>true</c> if busy; otherwise, <c>false</c>.</param>
        private void SetBusy(bool busy)
        {
            this.isBusy = busy;
            this.UpdateControlStates();
        }

        /// <summary>
        /// Adds a handler for note changes.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void AddNoteChangedHandler(ObjectEventHandler<Tuple<AnalysisObject, string, string>> handler)
        {
            // This is a lock-free add. The combined delegate is published only if the field still
            // holds the value it was built from; otherwise the loop retries with the newer value.
            // A handler added concurrently is therefore never lost.
            ObjectEventHandler<Tuple<AnalysisObject, string, string>> current;
            ObjectEventHandler<Tuple<AnalysisObject, string, string>> previous;
            current = this.noteChangedHandler;
            while (true)
            {
                previous = current;
                current = Interlocked.CompareExchange(ref this.noteChangedHandler, (ObjectEventHandler<Tuple<AnalysisObject, string, string>>)Delegate.Combine(previous, handler), previous);
                // A reference match means the exchange succeeded. Otherwise another thread changed
                // the field in between and the loop runs again.
                if (object.ReferenceEquals(current, previous))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Removes a handler for note changes.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void RemoveNoteChangedHandler(ObjectEventHandler<Tuple<AnalysisObject, string, string>> handler)
        {
            // The same compare-and-swap loop as the add methods. Delegate.Remove drops the last
            // matching occurrence, and it leaves the list unchanged if the handler is not present.
            ObjectEventHandler<Tuple<AnalysisObject, string, string>> current;
            ObjectEventHandler<Tuple<AnalysisObject, string, string>> previous;
            current = this.noteChangedHandler;
            while (true)
            {
                previous = current;
                current = Interlocked.CompareExchange(ref this.noteChangedHandler, (ObjectEventHandler<Tuple<AnalysisObject, string, string>>)Delegate.Remove(previous, handler), previous);
                if (object.ReferenceEquals(current, previous))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Adds a handler for renamed objects.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void AddObjectRenamedHandler(ObjectEventHandler<Tuple<AnalysisObject, string, string>> handler)
        {
            ObjectEventHandler<Tuple<AnalysisObject, string, string>> current;
            ObjectEventHandler<Tuple<AnalysisObject, string, string>> previous;
            current = this.objectRenamedHandler;
            while (true)
            {
                previous = current;
                current = Interlocked.CompareExchange(ref this.objectRenamedHandler, (ObjectEventHandler<Tuple<AnalysisObject, string, string>>)Delegate.Combine(previous, handler), previous);
                if (object.ReferenceEquals(current, previous))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Removes a handler for renamed objects.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void RemoveObjectRenamedHandler(ObjectEventHandler<Tuple<AnalysisObject, string, string>> handler)
        {
            ObjectEventHandler<Tuple<AnalysisObject, string, string>> current;
            ObjectEventHandler<Tuple<AnalysisObject, string, string>> previous;
            current = this.objectRenamedHandler;
            while (true)
            {
                previous = current;
                current = Interlocked.CompareExchange(ref this.objectRenamedHandler, (ObjectEventHandler<Tuple<AnalysisObject, string, string>>)Delegate.Remove(previous, handler), previous);
                if (object.ReferenceEquals(current, previous))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Adds a handler for added objects.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void AddObjectAddedHandler(ObjectEventHandler<AnalysisObject> handler)
        {
            ObjectEventHandler<AnalysisObject> current;
            ObjectEventHandler<AnalysisObject> previous;
            current = this.objectAddedHandler;
            while (true)
            {
                previous = current;
                current = Interlocked.CompareExchange(ref this.objectAddedHandler, (ObjectEventHandler<AnalysisObject>)Delegate.Combine(previous, handler), previous);
                if (object.ReferenceEquals(current, previous))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Removes a handler for added objects.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void RemoveObjectAddedHandler(ObjectEventHandler<AnalysisObject> handler)
        {
            ObjectEventHandler<AnalysisObject> current;
            ObjectEventHandler<AnalysisObject> previous;
            current = this.objectAddedHandler;
            while (true)
            {
                previous = current;
                current = Interlocked.CompareExchange(ref this.objectAddedHandler, (ObjectEventHandler<AnalysisObject>)Delegate.Remove(previous, handler), previous);
                if (object.ReferenceEquals(current, previous))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Adds a handler for removed objects.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void AddObjectRemovedHandler(ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>> handler)
        {
            ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>> current;
            ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>> previous;
            current = this.objectRemovedHandler;
            while (true)
            {
                previous = current;
                current = Interlocked.CompareExchange(ref this.objectRemovedHandler, (ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>>)Delegate.Combine(previous, handler), previous);
                if (object.ReferenceEquals(current, previous))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Removes a handler for removed objects.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void RemoveObjectRemovedHandler(ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>> handler)
        {
            ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>> current;
            ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>> previous;
            current = this.objectRemovedHandler;
            while (true)
            {
                previous = current;
                current = Interlocked.CompareExchange(ref this.objectRemovedHandler, (ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>>)Delegate.Remove(previous, handler), previous);
                if (object.ReferenceEquals(current, previous))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Adds a handler for reordered objects.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void AddObjectsReorderedHandler(ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>> handler)
        {
            ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>> current;
            ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>> previous;
            current = this.objectsReorderedHandler;
            while (true)
            {
                previous = current;
                current = Interlocked.CompareExchange(ref this.objectsReorderedHandler, (ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>>)Delegate.Combine(previous, handler), previous);
                if (object.ReferenceEquals(current, previous))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Removes a handler for reordered objects.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void RemoveObjectsReorderedHandler(ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>> handler)
        {
            ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>> current;
            ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>> previous;
            current = this.objectsReorderedHandler;
            while (true)
            {
                previous = current;
                current = Interlocked.CompareExchange(ref this.objectsReorderedHandler, (ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>>)Delegate.Remove(previous, handler), previous);
                if (object.ReferenceEquals(current, previous))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Raises the note changed notification.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnNoteChanged(ObjectEventArgs<Tuple<AnalysisObject, string, string>> e)
        {
            // The field is read once by the null-conditional operator, so a handler removed
            // concurrently cannot cause a null dereference between the check and the call.
            this.noteChangedHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the object renamed notification.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnObjectRenamed(ObjectEventArgs<Tuple<AnalysisObject, string, string>> e)
        {
            this.objectRenamedHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the object renamed notification.
        /// </summary>
        /// <param name="analysisObject">The analysis object.</param>
        /// <param name="oldName">The old name.</param>
        /// <param name="newName">The new name.</param>
        protected virtual void RaiseObjectRenamed(AnalysisObject analysisObject, string oldName, string newName)
        {
            this.OnObjectRenamed(new ObjectEventArgs<Tuple<AnalysisObject, string, string>>(new Tuple<AnalysisObject, string, string>(analysisObject, oldName, newName)));
        }

        /// <summary>
        /// Raises the object added notification.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnObjectAdded(ObjectEventArgs<AnalysisObject> e)
        {
            this.objectAddedHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the object removed notification.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnObjectRemoved(ObjectEventArgs<Tuple<AnalysisObject, AnalysisView, int>> e)
        {
            this.objectRemovedHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the objects reordered notification.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnObjectsReordered(ObjectEventArgs<Tuple<AnalysisView, List<string>, List<string>>> e)
        {
            this.objectsReorderedHandler?.Invoke(this, e);
        }

        #endregion Methods
    }
}
