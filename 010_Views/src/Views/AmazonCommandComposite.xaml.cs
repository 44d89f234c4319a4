/*
 * Shows the default project's actions in five tabs, each holding one kind of action, and lets the
 * user tick actions so their enabled state changes can be sent to the action service. A tab's
 * ActionPage is built the first time that tab is selected and is then kept in m_actionViewMap, so
 * unapplied edits survive tab switches. CollectChanges gathers edits from every cached page for
 * both ApplyAll and HasPendingChanges. The selected tab index is held in a static field, so a new
 * instance reopens the last tab. After each load or edit, UpdateSignals switches between the list
 * and the empty message, UpdateButtons enables secondaryButton and primaryButton only while
 * changes are pending, and UpdateSize fits the scroller to the space left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for AmazonCommandComposite.xaml.
    /// </summary>
    internal sealed partial class AmazonCommandComposite : UserControl
    {
        /// <summary>
        /// Static, so it is shared by all instances and outlives any one control; it starts at 0,
        /// and the constructor selects this index.
        /// </summary>
        private static int m_prevTopTaskListSelecetionIndex;

        /// <summary>
        /// Assigned only in TopTaskListSelectionChanged, so it is the page of the last tab
        /// selected; the select-all and clear-all handlers act on it.
        /// </summary>
        ActionPage m_currentActionView;

        /// <summary>
        /// Pages keyed by tab index; entries are added but never removed, so changes on tabs the
        /// user has left are still collected and applied.
        /// </summary>
        Dictionary<int, ActionPage> m_actionViewMap = new Dictionary<int, ActionPage>();

        public AmazonCommandComposite()
        {
            this.InitializeComponent();
            this.SizeChanged += textControlsArea_SizeChanged;
            // Restores the tab that was last selected in any instance.
            tabSelector.SetSelectedIndex(GetSelectedTab());
        }

        public static int GetSelectedTab()
        {
            return m_prevTopTaskListSelecetionIndex;
        }

        public static void SetSelectedTab(int index)
        {
            m_prevTopTaskListSelecetionIndex = index;
        }

        public void RefreshAll()
        {
            // Reloads only pages that already exist; tabs never visited get their page when first
            // selected; the last argument is false only for tab 0, as canToggle is in
            // TopTaskListSelectionChanged.
            foreach (KeyValuePair<int, ActionPage> pair in m_actionViewMap)
            {
                List<ActionBase> actions = GetActionsForTab(pair.Key);
                pair.Value.LoadActions(actions, AppServices.GetDefault(), pair.Key != 0);
                // Only the visible tab decides whether the list or the empty message is shown.
                if (pair.Key == tabSelector.GetSelectedIndex())
                {
                    UpdateSignals(actions);
                }
            }

            UpdateButtons();
            UpdateSize();
        }

        public bool ApplyAll()
        {
            List<ActionBase> enabledActions, disabledActions;
            // Changes from every cached page go to the service in one call, and the service's
            // result is returned.
            CollectChanges(out enabledActions, out disabledActions);
            return AppServices.GetActionService().SetActionsEnabled(enabledActions, disabledActions, false);
        }

        public void ResetAllPages()
        {
            foreach (ActionPage actionView in m_actionViewMap.Values)
            {
                actionView.ResetChanges();
            }
        }

        public bool HasPendingChanges()
        {
            List<ActionBase> enabledActions, disabledActions;
            CollectChanges(out enabledActions, out disabledActions);
            // Rebuilds both lists from all pages on every call, which happens after each value
            // change through UpdateButtons.
            return CollectionChecks.HasItems(disabledActions) || CollectionChecks.HasItems(enabledActions);
        }

        #region private methods

        private void TopTaskListSelectionChanged()
        {
            List<ActionBase> actions = GetActionsForTab(tabSelector.GetSelectedIndex());
            // Tab 0 is loaded without toggling, and layoutGrid is shown only when the tab can
            // toggle and has at least one action.
            bool canToggle = tabSelector.GetSelectedIndex() != 0;
            bool hasActions = !CollectionUtil.IsListNullOrEmpty(actions);
            WpfUtil.SetVisibility(hasActions & canToggle, layoutGrid);

            // On the first visit to a tab its page is built, wired so each edit rechecks the
            // buttons, loaded and cached; later visits reuse it.
            if (!m_actionViewMap.ContainsKey(tabSelector.GetSelectedIndex()))
            {
                var actionView = new ActionPage();
                actionView.AddValueChangedHandler((sender, e) =>
                {
                    UpdateButtons();
                });
                actionView.LoadActions(actions, AppServices.GetDefault(), canToggle);
                m_actionViewMap.Add(tabSelector.GetSelectedIndex(), actionView);
                WpfUtil.SetVisibility(hasActions, pageScroller);
                WpfUtil.SetVisibility(!hasActions, emptyMessage);
            }

            m_currentActionView = m_actionViewMap[tabSelector.GetSelectedIndex()];
            // The content is assigned before UpdateSize runs, because UpdateSize measures
            // pageScroller.Content.
            pageScroller.Content = m_currentActionView;

            UpdateSignals(actions);
            UpdateButtons();
            UpdateSize();
        }

        private List<ActionBase> GetActionsForTab(int index)
        {
            // An index outside 0–4 yields null, which HasItems and IsListNullOrEmpty treat as an
            // empty tab.
            switch (index)
            {
                case 0:
                    return GetImportActions();
                case 1:
                    return GetExportActions();
                case 2:
                    return GetExternalActions();
                case 3:
                    return GetFilterActions();
                case 4:
                    return GetDisabledActions();
                default:
                    return null;
            }
        }

        private string GetActionIndexLabelName(int index)
        {
            // The returned label goes into the empty message; an unknown index gives an empty
            // string.
            switch (index)
            {
                case 0:
                    return "Amazon Put File";
                case 1:
                    return "Amazon Delete File";
                case 2:
                    return "Amazon Get File";
                case 3:
                    return "Amazon List Objects";
                case 4:
                    return "Filter";
                default:
                    return string.Empty;
            }
        }

        private void UpdateSignals(List<ActionBase> actions)
        {
            string taskLabelName = GetActionIndexLabelName(tabSelector.GetSelectedIndex());
            // The message text is set only when the list is empty; otherwise it stays hidden.
            if (!CollectionChecks.HasItems(actions))
            {
                emptyMessage.Text = string.Format("Please select at least one {0} Task from the Selector.", taskLabelName);
            }

            WpfUtil.SetVisibility(CollectionChecks.HasItems(actions), pageScroller);
            WpfUtil.SetVisibility(!CollectionChecks.HasItems(actions), emptyMessage);
        }

        private void UpdateSize()
        {
            // Does nothing before the first layout pass, when ActualHeight is 0, or before any
            // page is shown.
            if (this.ActualHeight > 0d && pageScroller.Content != null)
            {
                var content = (FrameworkElement)pageScroller.Content;
                // Forces layout so DesiredSize reflects actions that were just loaded.
                content.UpdateLayout();

                // Height left for the list after the tab selector, the footer and, when visible,
                // layoutGrid, margins included.
                double availableHeight = this.ActualHeight - WpfUtil.ActualHeightWithMargins(tabSelector)
                    - WpfUtil.ActualHeightWithMargins(footerPanel);
                if (layoutGrid.IsVisible)
                {
                    availableHeight -= WpfUtil.ActualHeightWithMargins(layoutGrid);
                }

                // The 2 is added to the content height; for example, with 500 total, 40 tabs, 60
                // footer and a visible 30 grid, 370 remains, so 200 of content gives 202, while
                // 400 gives 402, clamped to 370 so the scroller scrolls.
                double height = content.DesiredSize.Height + 2d;
                if (availableHeight < 0d)
                {
                    availableHeight = 0d;
                }
                if (height > availableHeight)
                {
                    height = availableHeight;
                }

                pageScroller.Height = height;
            }
        }

        private List<ActionBase> GetImportActions()
        {
            return AppServices.GetDefault().Actions.Where(i => ContractsUtil.IsImportAction(i)).ToList();
        }

        private List<ActionBase> GetExportActions()
        {
            return AppServices.GetDefault().Actions.Where(i => ContractsUtil.IsExportAction(i)).ToList();
        }

        private List<ActionBase> GetExternalActions()
        {
            return AppServices.GetDefault().Actions.Where(i => ContractsUtil.IsExternalAction(i)).ToList();
        }

        /// <summary>
        /// Returns any of the filters in the project.
        /// </summary>
        private List<ActionBase> GetFilterActions()
        {
            return AppServices.GetDefault().Actions
                .Where(ContractsUtil.IsFilterAction).ToList();
        }

        private List<ActionBase> GetDisabledActions()
        {
            // This tab lists every action marked disabled, whatever its kind.
            return AppServices.GetDefault().Actions.Where(i => i.IsDisabled).ToList();
        }

        private void textControlsArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSize();
        }

        private void Topic_TaskListFilter_SelectionChanged(object sender, EventArgs e)
        {
            // Stores the index in the static field first, so a later instance reopens this tab.
            SetSelectedTab(tabSelector.GetSelectedIndex());
            TopTaskListSelectionChanged();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            ResetAllPages();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyAll();
        }

        private void CollectChanges(out List<ActionBase> enabledActions, out List<ActionBase> disabledActions)
        {
            // New lists are made on each call, and each page appends its own enabled and disabled
            // actions to them.
            enabledActions = new List<ActionBase>();
            disabledActions = new List<ActionBase>();
            foreach (ActionPage actionView in m_actionViewMap.Values)
            {
                actionView.CollectChanges(enabledActions, disabledActions);
            }
        }

        private void UpdateButtons()
        {
            WpfUtil.EnableControls(HasPendingChanges(), secondaryButton, primaryButton);
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            m_currentActionView.SetAllChecked(true);
        }

        private void ClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            m_currentActionView.SetAllChecked(false);
        }

        #endregion
    }
}
