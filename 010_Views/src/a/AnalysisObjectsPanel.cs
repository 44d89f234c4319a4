/*
 * Hosts a tabbed set of analysis objects and keeps the toolbar and the shared AnalysisView in step
 * with them. InitializePanel wires AnalysisTabs back to this panel through two callbacks and
 * subscribes to selection and clipboard events; ClosePanel undoes the clipboard subscription.
 * Toolbar and menu handlers forward to AnalysisTabs, then refresh button states through
 * UpdateControls and report edits through the overridable HandleModelChanged hook. Recalculate
 * clears every object and recomputes them against MetaDataset and FilteredDataset, raising the
 * isUpdating flag so UpdateControls locks editing until the run finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.Analysis;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Microsoft.Win32;
using Morph.DataServices;
using Morph.Engine;
using Morph.Server.Sdk.Extensions;

namespace a
{
    abstract partial class AnalysisObjectsPanel : System.Windows.Controls.UserControl
    {
        public AnalysisObjectsPanel()
        {
            InitializeComponent();
        }

        #region Virtual members

        /// <summary>
        /// These virtual accessors return the private fields by default, and the rest of the panel
        /// reads data only through them, so a subclass can supply the view, datasets, dialog
        /// geometry and colors by overriding them.
        /// </summary>
        protected virtual AnalysisView AnalysisView => analysisView;

        protected virtual Morph.CSContracts.MetaDataset MetaDataset => metaDataset;

        protected virtual IDataset FilteredDataset => filteredDataset;

        public virtual LocationAndSize AnalysisChartDialogLocationAndSize => chartDialogLocationAndSize;

        public virtual void SetAnalysisChartDialogLocationAndSize(LocationAndSize value) => chartDialogLocationAndSize = value;

        public virtual LocationAndSize AnalysisCrossTableDialogLocationAndSize => crossTableDialogLocationAndSize;

        public virtual void SetAnalysisCrossTableDialogLocationAndSize(LocationAndSize value) => crossTableDialogLocationAndSize = value;

        public virtual ColorPalette CustomColors => customColors;

        public virtual void SetCustomColors(ColorPalette value) => customColors = value;

        #endregion

        #region Function definitions

        /// <summary>
        /// Each subscription is removed before it is added, so calling this again does not attach
        /// the handlers twice.
        /// </summary>
        protected void InitializePanel()
        {
            AnalysisTabs.AnalysisObjectsPanel = this;
            // SelectionChanged stays detached while SetAnalysisView loads the view, so selection
            // changes raised during loading do not reach the handler and overwrite the view's
            // selected object.
            AnalysisTabs.SelectionChanged -= AnalysisTabs_SelectionChanged;
            // AnalysisTabs recalculates a single control by calling back into this panel, using
            // the MetaDataset and FilteredDataset supplied here.
            AnalysisTabs.UpdateCallback = (AnalysisObjectControlBase control) => Recalculate(control);
            AnalysisTabs.ModelChangedCallback = () => HandleModelChanged();
            AnalysisTabs.SetAnalysisView(AnalysisView);
            AnalysisTabs.SelectionChanged += AnalysisTabs_SelectionChanged;
            UpdateControls();
            ClipboardMonitor.Instance.ClipboardChanged -= ClipboardMonitor_ClipboardChanged;
            ClipboardMonitor.Instance.ClipboardChanged += ClipboardMonitor_ClipboardChanged;
        }

        /// <summary>
        /// ClipboardMonitor.Instance is a shared singleton, so without this unsubscribe its event
        /// would keep a reference to the closed panel and keep calling UpdateControls on it.
        /// </summary>
        public void ClosePanel()
        {
            ClipboardMonitor.Instance.ClipboardChanged -= ClipboardMonitor_ClipboardChanged;
            AnalysisTabs.Close();
        }

        public void Reorder(List<string> names) => AnalysisTabs.Reorder(names);

        /// <summary>
        /// Empty hook called after adds, removals, edits, successful pastes, reorders and renames;
        /// overriding it is how a subclass learns that the analysis model changed.
        /// </summary>
        protected virtual void HandleModelChanged()
        {
        }
        #endregion

        #region Fields

        private readonly Morph.CSContracts.Analysis.AnalysisView analysisView;
        private readonly Morph.CSContracts.MetaDataset metaDataset;
        private readonly Morph.FSContracts.IDataset filteredDataset;
        private Morph.CSContracts.Configuration.LocationAndSize chartDialogLocationAndSize;
        private Morph.CSContracts.Configuration.LocationAndSize crossTableDialogLocationAndSize;
        private Morph.CSContracts.Configuration.ColorPalette customColors;
        private bool isUpdating;
        #endregion

        #region Event Handlers

        private void ClipboardMonitor_ClipboardChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void AddChartMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AnalysisTabs.AddChart();
            UpdateControls();
            HandleModelChanged();
        }

        private void AddCrossTableMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AnalysisTabs.AddCrossTable();
            UpdateControls();
            HandleModelChanged();
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetSelectedObjectControl() != null)
                EditSelectedObject();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            AnalysisTabs.RemoveSelectedObject();
        }

        private void CopyObjectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AnalysisTabs.Copy();
        }

        private void CopyDataMenuItem_Click(object sender, RoutedEventArgs e)
        {
            GetSelectedObjectControl()?.CopyData();
        }

        private void CopyImageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            GetSelectedObjectControl()?.CopyImage();
        }

        /// <summary>
        /// HandleModelChanged runs only when Paste reports true, so a paste that adds nothing does
        /// not signal a change.
        /// </summary>
        private void PasteButton_Click(object sender, RoutedEventArgs e)
        {
            if (AnalysisTabs.Paste())
                HandleModelChanged();
        }

        private void AnalysisTabs_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Keeps the view's selected object in line with the selected tab; it becomes null when
            // no object control is selected.
            AnalysisView.SelectedAnalysisObject = GetSelectedObjectControl()?.AnalysisObject;
            UpdateControls();
        }

        private void AnalysisTabs_ObjectAdded(object sender, ObjectEventArgs e)
        {
            HandleModelChanged();
        }

        private void AnalysisTabs_ObjectRemoved(object sender, ObjectEventArgs e)
        {
            HandleModelChanged();
            UpdateControls();
        }

        private void AnalysisTabs_ObjectChanged(object sender, ObjectEventArgs e)
        {
            HandleModelChanged();
        }

        private void AnalysisTabs_ObjectsReordered(object sender, ObjectEventArgs<Tuple<AnalysisView, List<string>, List<string>>> e)
        {
            HandleModelChanged();
        }

        private void AnalysisTabs_ObjectRenamed(object sender, ObjectEventArgs<Tuple<AnalysisObject, string, string>> e)
        {
            HandleModelChanged();
        }
        #endregion

        #region Public methods

        public fp AddChart(AnalysisChart chart) => AnalysisTabs.AddChart(chart);

        public oi AddCrossTable(AnalysisCrossTable crossTable) => AnalysisTabs.AddCrossTable(crossTable);

        /// <summary>
        /// The tab is looked up by its object and passed to enh with false; RemoveCrossTable below
        /// follows the same path.
        /// </summary>
        public void RemoveChart(AnalysisChart chart)
        {
            var tabItem = AnalysisTabs.FindTabItemByObject(chart);
            AnalysisTabs.enh(tabItem, false);
        }

        public void RemoveCrossTable(AnalysisCrossTable crossTable)
        {
            var tabItem = AnalysisTabs.FindTabItemByObject(crossTable);
            AnalysisTabs.enh(tabItem, false);
        }

        public void UpdateObjectTitle(AnalysisObject analysisObject) => AnalysisTabs.FindTabItemByObject(analysisObject).Title = analysisObject.Name;

        /// <summary>
        /// The two branches give two button states: normal editing, and a locked state during
        /// Recalculate in which only Edit and Copy stay usable, and only for a selected control
        /// that has already finished computing.
        /// </summary>
        protected void UpdateControls()
        {
            if (!IsUpdating())
            {
                WpfUtil.EnableControls(true, AddDropDownButton);
                WpfUtil.EnableControls(GetSelectedObjectControl() != null, EditButton, RemoveButton, CopyDropDownButton);
                WpfUtil.EnableControls(AnalysisTabs.CanPaste, PasteButton);
                // When copying is possible, the selected object's type name is formatted into the
                // localized text; otherwise the localized text is used unformatted.
                CopyObjectMenuItem.Header = AnalysisTabs.CanCopy ? string.Format(Localizer.Localize("CopyAnalysisObject"), AnalysisTabs.SelectedObject.TypeName) : Localizer.Localize("CopyAnalysisObject");
                WpfUtil.EnableControls(GetSelectedObjectControl()?.CanCopyImage == true, CopyImageMenuItem);
            }
            else
            {
                WpfUtil.EnableControls(false, AddDropDownButton, RemoveButton, PasteButton);
                WpfUtil.EnableControls(GetSelectedObjectControl()?.IsUpdated == true, EditButton, CopyDropDownButton);
            }
        }

        /// <summary>
        /// Edits whichever kind of control is selected; if it matches neither type, nothing
        /// happens. When the edit call returns true, the control is recomputed, the selected tab's
        /// title is refreshed from the object's possibly renamed Name, and the model change is
        /// reported.
        /// </summary>
        public async void EditSelectedObject()
        {
            if (GetSelectedChartControl() is fp chartControl)
            {
                if (bo.cvr(chartControl.eii(), chartControl.MetaDataset, AnalysisView, AnalysisChartDialogLocationAndSize, CustomColors, Window.GetWindow(this)))
                {
                    await chartControl.Update();
                    AnalysisTabs.eny().Title = chartControl.eii().Name;
                    HandleModelChanged();
                }
            }
            else
            {
                if (GetSelectedCrossTableControl() is oi crossTableControl)
                {
                    if (pe.hdw(crossTableControl.gwz(), crossTableControl.MetaDataset, AnalysisView, AnalysisCrossTableDialogLocationAndSize, CustomColors, Window.GetWindow(this)))
                    {
                        await crossTableControl.Update();
                        AnalysisTabs.eny().Title = crossTableControl.gwz().Name;
                        HandleModelChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes every object in three passes: cancel and clear all of them, compute the
        /// selected tab first, then compute the rest in tab order. With tabs A, B and C and B
        /// selected, B is computed first, then A and C, with B skipped in the second loop because
        /// IsUpdated is already true.
        /// </summary>
        public async Task Recalculate()
        {
            SetUpdating(true);
            // The loops walk a copy of the tab list, so changes to the tab collection during the
            // awaits do not disturb them.
            var tabItems = new List<hi>(AnalysisTabs.enz().Cast<hi>());
            foreach (var tabItem in tabItems)
            {
                var control = tabItem.evd();
                control.Cancel();
                control.Clear();
                // Every IsUpdated flag is reset before any computation starts, so the later loops
                // recompute each control exactly once and UpdateControls keeps Edit and Copy
                // disabled for controls that are not finished.
                control.IsUpdated = false;
                control.ShowUncalculatedIndicator();
            }

            if (AnalysisTabs.SelectedItem is hi selectedTab && !selectedTab.evd().IsUpdated)
            {
                await selectedTab.evd().Update(MetaDataset, FilteredDataset);
                // Refreshing after each control enables Edit and Copy for a control as soon as it
                // finishes, instead of after the whole run.
                UpdateControls();
            }

            foreach (var tabItem in tabItems)
            {
                var control = tabItem.evd();

                if (control.IsUpdated)
                    continue;
                await control.Update(MetaDataset, FilteredDataset);
                UpdateControls();
            }

            SetUpdating(false);
        }

        /// <summary>
        /// Used as the UpdateCallback set in InitializePanel. Because it is async void, the caller
        /// cannot await completion or observe exceptions.
        /// </summary>
        public async void Recalculate(AnalysisObjectControlBase control)
        {
            await control.Update(MetaDataset, FilteredDataset);
        }

        /// <summary>
        /// Collects each control that uses at least one of the given columns, adding each control
        /// once even if it matches several columns. It then calls the parameterless Update on each
        /// collected control without awaiting, so those updates may still be running when this
        /// method returns.
        /// </summary>
        public void UpdateObjectsUsingColumns(IEnumerable<MetaColumn> columns)
        {
            var affectedControls = new HashSet<AnalysisObjectControlBase>();

            foreach (var control in GetAnalysisObjectControls())
            {
                foreach (var column in columns)
                {
                    if (control.UsesMetaColumn(column) && !affectedControls.Contains(control))
                        affectedControls.Add(control);
                }
            }

            foreach (var control in affectedControls)
            {
                control.Update();
            }
        }

        public bool IsUpdating() => isUpdating;

        #endregion

        #region Private methods

        /// <summary>
        /// Setting the flag immediately refreshes the buttons, so the lock applies as soon as
        /// Recalculate starts and is lifted when it ends.
        /// </summary>
        private void SetUpdating(bool value)
        {
            isUpdating = value;
            UpdateControls();
        }

        #endregion

        protected Morph.Analysis.AnalysisObjectControlBase GetSelectedObjectControl() => AnalysisTabs.SelectedObjectControl;

        /// <summary>
        /// These casts return null when nothing is selected or when the selected control is a
        /// different type, which is how EditSelectedObject tells the two kinds apart.
        /// </summary>
        protected oi GetSelectedCrossTableControl() => GetSelectedObjectControl() as oi;

        protected fp GetSelectedChartControl() => GetSelectedObjectControl() as fp;

        public List<AnalysisObjectControlBase> GetAnalysisObjectControls() => AnalysisTabs.AnalysisObjectControls;

        public AnalysisObject GetSelectedObject() => AnalysisTabs.SelectedObject;

        public void SetSelectedObject(AnalysisObject analysisObject) => AnalysisTabs.SelectedObject = analysisObject;
    }
}
