/*
 * Hosts the tabbed chart and cross-table analyses of the workspace table it is attached to, and
 * keeps their buttons and menus in step with the selection, the session, the clipboard and the
 * work area. Attach must run before any other member is used, because the table, work area and
 * session are all reached through the attached control. Tab events mark the project changed and
 * notify the session's editor while it is editing. Adding, saving and switching tabs feed into
 * SaveCurrent, which saves through the session.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for WorkspacePanel.xaml
    /// </summary>
    internal sealed partial class WorkspacePanel : UserControl
    {
        /// <summary>
        /// Set only by Attach; GetTable dereferences it without a null check, so calls before
        /// Attach throw.
        /// </summary>
        private WorkspaceTableControl tableControl;

        public WorkspacePanel()
        {
            InitializeComponent();
        }

        private Table GetTable()
        {
            return tableControl.Table;
        }

        public WorkAreaControl GetWorkArea()
        {
            return tableControl?.WorkArea;
        }

        private AnalysisSession GetSession()
        {
            return GetWorkArea()?.Session;
        }

        public void Attach(WorkspaceTableControl control)
        {
            tableControl = control;
            // The handler is unhooked while LoadView fills the tabs, so loading does not record a
            // selection or save through analysisTabs_SelectionChanged; the unhook also keeps a
            // second Attach from subscribing twice.
            analysisTabs.SelectionChanged -= analysisTabs_SelectionChanged;
            // Each added tab is refreshed at once from the current output and override dataset.
            analysisTabs.SetOnItemAdded(new Action<AnalysisContentItem>(RefreshAnalysis));
            analysisTabs.LoadView(GetTable().AnalysisView);
            analysisTabs.SelectionChanged += analysisTabs_SelectionChanged;
            UpdateControls();
            AppServices.GetClipboard().ClipboardChanged += OnClipboardChanged;
            GetSession().StateChanged += OnSessionStateChanged;
            GetWorkArea().AddLayoutChangedHandler(OnWorkAreaChanged);
            GetWorkArea().AddResultsChangedHandler(OnWorkAreaChanged);
        }

        /// <summary>
        /// Removes the clipboard, session and work-area handlers that Attach added, using the same
        /// work area, so it must run while the control is still attached.
        /// </summary>
        public void Detach()
        {
            AppServices.GetClipboard().ClipboardChanged -= OnClipboardChanged;
            GetSession().StateChanged -= OnSessionStateChanged;
            GetWorkArea().RemoveLayoutChangedHandler(OnWorkAreaChanged);
            GetWorkArea().RemoveResultsChangedHandler(OnWorkAreaChanged);
            analysisTabs.RefreshContents();
        }

        private void OnClipboardChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void OnSessionStateChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void OnWorkAreaChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void saveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit false cancels; true or null continues to add the chart and save.
            bool? confirmed = GetSession().ConfirmChanges(true);
            if (confirmed == false)
                return;
            analysisTabs.AddChart();
            UpdateControls();
            GetWorkArea().GetProject().IsChanged = true;
            // true makes the work area show the analysis results after saving.
            SaveCurrent(true);
        }

        private void applyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            bool? confirmed = GetSession().ConfirmChanges(true);
            if (confirmed == false)
                return;
            analysisTabs.AddCrossTable();
            UpdateControls();
            GetWorkArea().GetProject().IsChanged = true;
            SaveCurrent(true);
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            // With no tab selected the button does nothing, and no confirmation is asked.
            if (GetSelectedContent() != null)
            {
                bool? confirmed = GetSession().ConfirmChanges(true);
                if (confirmed == false)
                    return;
                SaveCurrent(true);
            }
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            analysisTabs.DeleteSelected();
        }

        private void analysisMenuItem_Click(object sender, RoutedEventArgs e)
        {
            analysisTabs.CopySelected();
        }

        private void exportMenuItem_Click(object sender, RoutedEventArgs e)
        {
            GetSelectedContent()?.Export();
        }

        private void printMenuItem_Click(object sender, RoutedEventArgs e)
        {
            GetSelectedContent()?.Print();
        }

        private void pasteButton_Click(object sender, RoutedEventArgs e)
        {
            analysisTabs.PasteObject();
        }

        private void analysisTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The table's analysis view records the selected object, or null when the selected tab
            // holds no analysis content.
            GetTable().AnalysisView.SelectedAnalysisObject = GetSelectedContent()?.GetAnalysisObject();
            // Switching tabs while editing saves the current item but leaves the results view as
            // it is.
            if (GetSession().IsEditing())
                SaveCurrent(false);
            UpdateControls();
        }

        private void analysisTabs_ObjectChanged(object sender, ObjectEventArgs e)
        {
            if (GetSession().IsEditing())
                GetSession().GetEditor().NotifyObjectChanged();
            GetWorkArea().GetProject().IsChanged = true;
        }

        private void analysisTabs_ObjectRemoved(object sender, ObjectEventArgs e)
        {
            GetWorkArea().GetProject().IsChanged = true;
            UpdateControls();
        }

        private void analysisTabs_ObjectRenamed(object sender, ObjectEventArgs e)
        {
            GetWorkArea().GetProject().IsChanged = true;
        }

        private void analysisTabs_LayoutChanged(object sender, EventArgs e)
        {
            GetWorkArea().GetProject().IsChanged = true;
        }

        private void analysisTabs_SettingsChanged(object sender, EventArgs e)
        {
            if (GetSession().IsEditing())
                GetSession().GetEditor().NotifyContentChanged();
            GetWorkArea().GetProject().IsChanged = true;
        }

        public void SaveCurrent(bool showResults)
        {
            // A chart is checked first, then a cross table; any other selection, or none, saves
            // the whole session instead.
            if (GetChartItem() != null)
            {
                GetSession().SaveChart(GetChartItem());
                if (showResults)
                    GetWorkArea().ShowAnalysisResults(true);
            }
            else if (GetCrossTableItem() != null)
            {
                GetSession().SaveCrossTable(GetCrossTableItem());
                if (showResults)
                    GetWorkArea().ShowAnalysisResults(true);
            }
            else
            {
                GetSession().SaveAll(true, true);
            }
            UpdateControls();
        }

        private void UpdateControls()
        {
            WpfUtil.EnableControls(GetSelectedContent() != null, new UIElement[] { deleteButton, secondaryActionMenu });
            // Primary buttons need a selected tab and must not be used while editing with results
            // showing: editing with results visible disables them, while editing with results
            // hidden leaves them enabled.
            WpfUtil.EnableControls(GetSelectedContent() != null && (!GetSession().IsEditing() || !GetWorkArea().IsShowingAnalysisResults()), new UIElement[] { primaryButtons });
            WpfUtil.EnableControls(analysisTabs.ClipboardHasObject(), new UIElement[] { pasteButton });
            // With a selection, the header names the selected object's type through the localized
            // format string.
            if (analysisTabs.HasSelection())
                analysisMenuItem.Header = string.Format(Localize("AnalysisMenuItemHeaderFormat"), analysisTabs.GetSelectedObject().TypeName);
            else
                analysisMenuItem.Header = Localize("AnalysisMenuItemHeader");
            // Printing stays disabled when nothing is selected, because the null result falls back
            // to false.
            WpfUtil.EnableControls(GetSelectedContent()?.CanPrint() ?? false, new UIElement[] { printMenuItem });
        }

        private AnalysisContentItem GetSelectedContent()
        {
            return analysisTabs.GetSelectedContent();
        }

        private CrossTableTabItem GetCrossTableItem()
        {
            return GetSelectedContent() as CrossTableTabItem;
        }

        private ChartTabItem GetChartItem()
        {
            return GetSelectedContent() as ChartTabItem;
        }

        /// <summary>
        /// Every tab is invalidated first, then the selected tab is refreshed ahead of the others.
        /// The loop skips it by reference, so it is refreshed only once.
        /// </summary>
        public void RefreshAllAnalyses()
        {
            InvalidateAnalyses();
            // Either value may be null when no control is attached, the control has no active
            // action or no override is set; content receives them as they are.
            MetaDataset output = tableControl?.ActiveAction?.FirstOutput;
            IDataset overrideDataset = tableControl?.OverrideDataset;
            TabItem selectedTab = analysisTabs.SelectedItem as TabItem;
            if (selectedTab != null)
            {
                AnalysisContentItem content = selectedTab.Content as AnalysisContentItem;
                if (content != null)
                    content.Refresh(output, overrideDataset);
            }
            foreach (TabItem tab in analysisTabs.Items)
            {
                if (!ReferenceEquals(tab, analysisTabs.SelectedItem))
                {
                    AnalysisContentItem content = tab.Content as AnalysisContentItem;
                    if (content != null)
                        content.Refresh(output, overrideDataset);
                }
            }
        }

        private void InvalidateAnalyses()
        {
            foreach (object item in analysisTabs.Items)
            {
                // Every tab item is cast to TabItem, unlike the typed loop in RefreshAllAnalyses,
                // and tabs without analysis content are skipped.
                AnalysisContentItem content = ((TabItem)item).Content as AnalysisContentItem;
                if (content != null)
                    content.Invalidate();
            }
        }

        /// <summary>
        /// Refreshes one tab with the same output and override dataset that RefreshAllAnalyses
        /// uses, without invalidating the other tabs.
        /// </summary>
        public void RefreshAnalysis(AnalysisContentItem item)
        {
            MetaDataset output = tableControl?.ActiveAction?.FirstOutput;
            IDataset overrideDataset = tableControl?.OverrideDataset;
            item.Refresh(output, overrideDataset);
        }

        protected string Localize(string key)
        {
            // A missing key gives an empty string, so headers are never set to null.
            return Localizer.Localize(this, key) ?? string.Empty;
        }
    }
}
