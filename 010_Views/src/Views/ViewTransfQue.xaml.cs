/*
 * Shows the transformations of the current engine sorted into five tabs chosen by modeSelector:
 * import, export, external, filter and disabled. A TransformationPane is built the first time its
 * tab is shown and cached in tabs by tab index. RefreshViews later rebuilds every cached pane from
 * fresh lists. Checked items are gathered from all cached panes, not only the visible one, and
 * this decides whether the two action buttons are enabled and what ApplyChanges sends to the
 * service. After each rebuild, scrollHost is resized to fit its content within the space left by
 * the other panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Transformations.TransformationControl;
using Morph.CSContracts.Transformations.TransformationRelation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Util.Collections;

namespace Views
{
    internal sealed partial class ContractsPanel : UserControl
    {
        /// <summary>
        /// The pane now placed in scrollHost. It is set only by generateTab, and the select-all
        /// handlers act on it.
        /// </summary>
        private TransformationPane currentPane;
        /// <summary>
        /// Static, so every instance shares the last chosen tab, and a new panel reopens on it in
        /// the constructor.
        /// </summary>
        private static int exansionIndex;
        public static int GetSelectedTab() => exansionIndex;
        public static void SetSelectedTab(int value) => exansionIndex = value;

        public ContractsPanel()
        {
            InitializeComponent();
            SizeChanged += SizeChanged_QM;
            modeSelector.ExpansionChanged(GetSelectedTab());
        }

        /// <summary>
        /// Cache of panes keyed by tab index (0–4), filled lazily by generateTab and never emptied
        /// here.
        /// </summary>
        Dictionary<int, TransformationPane> tabs = new Dictionary<int, TransformationPane>();

        public void RefreshViews()
        {
            foreach (var kvp in tabs)
            {
                List<TransformationBase> transforms = getTransformationType(kvp.Key);
                
                // Tab 0 is the only one passed false for the workspace flag, matching the check in
                // generateTab. Only the visible tab refreshes the warning text, so the message
                // belongs to that tab.
                kvp.Value.generateShort(transforms, AppContext.getCurrentMorphEngine(), kvp.Key != 0);

                if (kvp.Key == modeSelector.GetTabIndex())
                    setWarningMessage(transforms);
            }

            enableControlsByTabSelect();
            setColumnToViewAllColumns();
        }

        private void generateTab()
        {
            List<TransformationBase> transformations = getTransformationType(modeSelector.GetTabIndex());
            bool isWorkspaceTransform = (modeSelector.GetTabIndex() != 0);
            bool hasTransforms = !CollectionUtil.IsListNullOrEmpty(transformations);

            // The extra grid shows only for a non-import tab that has transformations;
            // setColumnToViewAllColumns subtracts its height only while it is visible.
            WpfUtil.SetVisibility(hasTransforms && isWorkspaceTransform, contentGrid);
            
            if (!tabs.ContainsKey(modeSelector.GetTabIndex()))
            {
                TransformationPane transformationPane = new TransformationPane();
                // Each selection change inside the pane re-evaluates pending changes, enabling or
                // disabling the action buttons.
                transformationPane.setTransformationSelected(new EventHandler(
                     (transfEvSender, tsEvArgs) =>
                     {
                         enableControlsByTabSelect();
                     }));
                transformationPane.generateShort(transformations, AppContext.getCurrentMorphEngine(), isWorkspaceTransform);

                tabs.Add(modeSelector.GetTabIndex(), transformationPane);

                WpfUtil.SetVisibility(hasTransforms, scrollHost);
                WpfUtil.SetVisibility(!hasTransforms, messageText);
            }

            // The pane is reused on later visits, so its checked state survives switching tabs
            // until RefreshViews or ResetViews.
            currentPane = tabs[modeSelector.GetTabIndex()];

            scrollHost.Content = currentPane;

            // Runs after the cache lookup, so the list and message visibility also update for a
            // pane that already existed.
            setWarningMessage(transformations);
            enableControlsByTabSelect();
            setColumnToViewAllColumns();
        }

        private List<TransformationBase> getTransformationType(int selectedTabIndex)
        {
            // The tab order is 0 import, 1 export, 2 external, 3 filter and 4 disabled, and
            // getTransformationNameByTabIndex must follow the same order. Any other index gives
            // null.
            switch (selectedTabIndex)
            {
                case 0:
                    return getImportTransformation();
                case 1:
                    return getExportTransformation();
                case 2:
                    return getExternalTransformation();
                case 3:
                    return getFilterTransformation();
                case 4:
                    return getDisabledTransformation();
                default:
                    return null;
            }
        }

        private string getTransformationNameByTabIndex(int tabIndex) {
            switch (tabIndex)
            {
                case 0:
                    return LanguageDictionaryConstantTexts.ImportTransformations;
                case 1:
                    return LanguageDictionaryConstantTexts.ExportTransformations;
                case 2:
                    return LanguageDictionaryConstantTexts.ExternalTransformations;
                case 3:
                    return LanguageDictionaryConstantTexts.FilterTransformations;
                case 4:
                    return LanguageDictionaryConstantTexts.DisabledTransformations;
                default:
                    return string.Empty;
            }
        }

        private void setWarningMessage(List<TransformationBase> transformations)
        {
            var tabName = getTransformationNameByTabIndex(modeSelector.GetTabIndex());
            // The message text is rewritten only when the tab is empty; otherwise the list shows
            // and the old text stays hidden.
            if (!CollectionChecks.HasItems(transformations))
                messageText.Text = string.Format(LanguageDictionary.Current.Translate<string>
                                 ("Warnings.TransformationQueue.DragAndDrop.Labels.StartDragMessage", WarningsRes.TransformationQueue_DragAndDrop_Labels_StartDragMessage),
                                 tabName);

            WpfUtil.SetVisibility(CollectionChecks.HasItems(transformations), scrollHost);
            WpfUtil.SetVisibility(!CollectionChecks.HasItems(transformations), messageText);
        }

        private void enableControlsByTabSelect()
        {
            WpfUtil.EnableControls(HasPendingChanges(), secondaryButton, primaryButton);
        }

        private List<TransformationBase> getImportTransformation()
        {
            // Each of these queries reads the engine anew and returns a new list, so panes never
            // share a list instance.
            return AppContext.getCurrentMorphEngine().Transformations
                                .Where(e => ContractsUtil.IsImportTransformation(e))
                                .ToList();
        }

        private List<TransformationBase> getExportTransformation()
        {
            return AppContext.getCurrentMorphEngine().Transformations
                                .Where(e => ContractsUtil.IsExportTransformation(e))
                                .ToList();
        }

        private List<TransformationBase> getExternalTransformation()
        {
            return AppContext.getCurrentMorphEngine().Transformations
                                .Where(e => ContractsUtil.IsExternalTransformation(e))
                                .ToList();
        }

        private List<TransformationBase> getFilterTransformation()
        {
            return AppContext.getCurrentMorphEngine().Transformations
                                .Where(e => ContractsUtil.IsFilterTransformation(e))
                                .ToList();
        }

        private List<TransformationBase> getDisabledTransformation()
        {
            return AppContext.getCurrentMorphEngine().Transformations
                                .Where(e => e.IsDisabled)
                                .ToList();
        }

        /// <summary>
        /// Sizes scrollHost to its content but no taller than the space left. For example, with
        /// ActualHeight 500, selector 40, header 60 and a visible grid of 100, 300 remains. Content
        /// wanting 450 gets 300, and content wanting 120 gets 122. It does nothing before the first
        /// layout or when there is no content.
        /// </summary>
        private void setColumnToViewAllColumns()
        {
            if (ActualHeight > 0 && scrollHost.Content != null)
            {
                FrameworkElement content = (FrameworkElement)scrollHost.Content;
                // Forces a measure, so DesiredSize reflects the pane just placed or regenerated.
                content.UpdateLayout();

                double available = ActualHeight
                                   - WpfUtil.ActualHeightWithMargins(modeSelector)
                                   - WpfUtil.ActualHeightWithMargins(headerPanel);
                if (contentGrid.IsVisible)
                    available -= WpfUtil.ActualHeightWithMargins(contentGrid);

                double height = content.DesiredSize.Height + 2;
                // A negative remainder on very small sizes is clamped, so the height set is never
                // negative.
                if (available < 0)
                    available = 0;
                if (height > available)
                    height = available;

                scrollHost.Height = height;
            }
        }

        private void SizeChanged_QM(object sender, SizeChangedEventArgs e)
        {
            setColumnToViewAllColumns();
        }

        private void modeSelector_SelectionChanged(object sender, EventArgs e)
        {
            // The tab is stored before the rebuild, so the static value already matches when
            // generateTab runs.
            SetSelectedTab(modeSelector.GetTabIndex());
            generateTab();
        }

        private void DELETE_ALL_TRANSFORMATIONS_Click_QM(object sender, RoutedEventArgs e)
        {
            // Only clears selection and styling in the cached panes through ResetViews.
            ResetViews();
        }

        private void COPY_TRANSFORMATIONS_Click_QM(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        /// <summary>
        /// Returns false and sends nothing when no pane has anything checked; otherwise both lists
        /// go to the service in one call.
        /// </summary>
        public bool ApplyChanges()
        {
            List<TransformationBase> checkedTransformations;
            List<TransformationBase> checkedTransformationsForDelete;

            getTranfsormationsFromWorkspace(out checkedTransformations, out checkedTransformationsForDelete);

            //nic není vybráno > konec
            if (!CollectionChecks.HasItems(checkedTransformationsForDelete) && !CollectionChecks.HasItems(checkedTransformations))
                return false;

            AppContext.get_MorphService().transformation_appLogCopyTransformations(checkedTransformations, checkedTransformationsForDelete, false);
            return true;
        }

        public void ResetViews()
        {
            foreach (TransformationPane item in tabs.Values)
                item.unselectAndRestyleAll();
        }

        /// <summary>
        /// Both lists are created fresh, and each cached pane appends to them, so checks in tabs
        /// not currently shown are included.
        /// </summary>
        private void getTranfsormationsFromWorkspace(out List<TransformationBase> checkedTransfs, out List<TransformationBase> checkedForDeleteTransfs)
        {
            checkedTransfs = new List<TransformationBase>();
            checkedForDeleteTransfs = new List<TransformationBase>();

            foreach (TransformationPane item in tabs.Values)
            {
                item.getCheckedTransformationsForDelete(checkedTransfs, checkedForDeleteTransfs);
            }
        }

        /// <summary>
        /// Runs the same gathering as ApplyChanges, so the action buttons are enabled exactly when
        /// ApplyChanges would send something.
        /// </summary>
        public bool HasPendingChanges()
        {
            List<TransformationBase> checkedTransformations;
            List<TransformationBase> checkedTransformationsForDelete;

            getTranfsormationsFromWorkspace(out checkedTransformations, out checkedTransformationsForDelete);

            //nic není vybráno > konec
            return CollectionChecks.HasItems(checkedTransformationsForDelete) || CollectionChecks.HasItems(checkedTransformations);
        }

        private void SelectAll_Checked_QM(object sender, RoutedEventArgs e)
        {
            // Select-all affects only the visible pane, though pending changes count all panes.
            currentPane.SelectAll(true);
        }

        private void SelectAll_UnChecked_QM(object sender, RoutedEventArgs e)
        {
            currentPane.SelectAll(false);
        }
    }
}
