/*
 * Shows the current module's actions in five categories (import, export, external, filters and
 * disabled), one tab each. An ActionListControl is built the first time a category is shown and
 * then cached by category index. RefreshCurrent builds or reuses the selected category's list and
 * puts it in the scroll viewer, while Refresh re-populates every cached list. Enable/disable edits
 * stay inside the cached lists until Apply gathers them and passes them to the session;
 * HasPropertyChanges gathers the same edits to decide whether Apply and Revert are enabled. Resize
 * caps the scroll viewer at whatever height the other elements leave free.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Editors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Engine;

#endregion

namespace Morph.Controls.ModuleActions
{
    /// <summary>
    ///     Interaction logic for ModuleActionsControl.xaml
    /// </summary>
    internal partial class ModuleActionsControl : UserControl
    {
        /// <summary>
        /// These values are the tab indices of tsCategories; GetActionsByCategory and
        /// GetCategoryDescription both switch on them.
        /// </summary>
        private const int CategoryImport = 0;
        private const int CategoryExport = 1;
        private const int CategoryExternal = 2;
        private const int CategoryFilters = 3;
        private const int CategoryDisabled = 4;
        /// <summary>
        /// Filled lazily by RefreshCurrent, so only categories visited so far have an entry, and
        /// Refresh, Revert and GetPropertyChanges see only those.
        /// </summary>
        private Dictionary<int, ActionListControl> _actionButtonsControls = new Dictionary<int, ActionListControl>();

        /// <summary>
        /// The list currently placed in scrollViewer, assigned by RefreshCurrent and used by the
        /// enable-all and disable-all links.
        /// </summary>
        private ActionListControl _activeControl;

        public ModuleActionsControl()
        {
            InitializeComponent();
            SizeChanged += control_SizeChanged;

            // Reopens the category last chosen in any instance, because SelectedCategory is
            // static.
            tsCategories.SelectedIndex = SelectedCategory;
        }

        /// <summary>
        /// Shared by all instances and written on every tab change.
        /// </summary>
        public static int SelectedCategory { get; set; }

        /// <summary>
        /// Re-queries the actions of each cached category and redraws its list; the header and the
        /// no-actions message are updated only for the selected one.
        /// </summary>
        public void Refresh()
        {
            foreach (var control in _actionButtonsControls)
            {
                var actions = GetActionsByCategory(control.Key);

                // The third argument is false only for the Import category.
                control.Value.View(actions, AppHost.GetCurrentModule(), control.Key != CategoryImport);

                if (control.Key == tsCategories.SelectedIndex)
                {
                    // The header shows only when the selected category has actions and is not
                    // Import.
                    WpfUtil.SetVisibility(CollectionChecks.HasItems(actions) && control.Key != CategoryImport, gridHeader);
                    ShowNoActionsMessage(actions);
                }
            }

            // Runs after every list is redrawn, so button availability and height reflect the new
            // contents.
            SetAvailabilityOfControls();
            Resize();
        }

        private void RefreshCurrent() // Refresh current tab
        {
            var actions = GetActionsByCategory(tsCategories.SelectedIndex);
            var isCategoryOfNormalActions = tsCategories.SelectedIndex != CategoryImport;
            var hasActions = !CollectionUtil.IsListNullOrEmpty(actions);

            WpfUtil.SetVisibility(hasActions && isCategoryOfNormalActions, gridHeader);

            // First visit to this category: the new list's PropertyChanged is wired before
            // caching, so its edits re-evaluate Apply and Revert availability.
            if (!_actionButtonsControls.ContainsKey(tsCategories.SelectedIndex))
            {
                var control = new ActionListControl();
                control.PropertyChanged += ctlActionButtons_PropertyChanged;
                control.View(actions, AppHost.GetCurrentModule(), isCategoryOfNormalActions);
                _actionButtonsControls.Add(tsCategories.SelectedIndex, control);

                WpfUtil.SetVisibility(hasActions, scrollViewer);
                WpfUtil.SetVisibility(!hasActions, tbNoActions);
            }

            // On later visits the cached list is reused as is, keeping unapplied edits; it is not
            // re-queried here.
            _activeControl = _actionButtonsControls[tsCategories.SelectedIndex];

            scrollViewer.Content = _activeControl;

            // Sets the visibility of scrollViewer and tbNoActions for every visit, not only the
            // first.
            ShowNoActionsMessage(actions);
            SetAvailabilityOfControls();
            Resize();
        }

        /// <summary>
        /// Any index outside 0 to 4 gives null.
        /// </summary>
        private List<ActionBase> GetActionsByCategory(int category)
        {
            switch (category)
            {
                case CategoryImport:
                    return GetImportActions();
                case CategoryExport:
                    return GetExportActions();
                case CategoryExternal:
                    return GetExternalActions();
                case CategoryFilters:
                    return GetFilterActions();
                case CategoryDisabled:
                    return GetDisabledActions();
                default:
                    return null;
            }
        }

        private string GetCategoryDescription(int category)
        {
            switch (category)
            {
                case CategoryImport:
                    return "import actions";
                case CategoryExport:
                    return "export actions";
                case CategoryExternal:
                    return "external actions";
                case CategoryFilters:
                    return "filters";
                case CategoryDisabled:
                    return "disabled actions";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The text is rewritten only when the list is empty; for an Export tab with no actions it
        /// reads "export actions of a &lt;TypeName&gt; module are not yet retrieved!", with only
        /// the template localized.
        /// </summary>
        private void ShowNoActionsMessage(List<ActionBase> actions)
        {
            var actionsHeader = GetCategoryDescription(tsCategories.SelectedIndex);

            if (!CollectionChecks.HasItems(actions))
            {
                tbNoActions.Text = string.Format(Localize("{0} of a {1} module are not yet retrieved!"), actionsHeader, AppHost.GetCurrentModule().TypeName);
            }

            WpfUtil.SetVisibility(CollectionChecks.HasItems(actions), scrollViewer);
            WpfUtil.SetVisibility(!CollectionChecks.HasItems(actions), tbNoActions);
        }

        /// <summary>
        ///     Resize to fit the available height.
        /// </summary>
        private void Resize()
        {
            // Nothing can be measured before layout or while no list is shown.
            if (ActualHeight <= 0 || scrollViewer.Content == null)
            {
                return;
            }

            var visibleControl = (FrameworkElement) scrollViewer.Content;

            // Forces layout so DesiredSize reflects actions that View has just put in the list.
            visibleControl.UpdateLayout();

            // Free height is the control's height minus the info text, the tab strip and the
            // command panel, and minus the header when it is visible.
            var height = ActualHeight
                         - tbInfo.ActualHeightWithMargins() - tsCategories.ActualHeightWithMargins() - pnlCommands.ActualHeightWithMargins();

            if (gridHeader.IsVisible)
            {
                height -= gridHeader.ActualHeightWithMargins();
            }

            // For example, if 250 is free and the list wants 300, the desired 302 is cut to 250
            // and the viewer scrolls; if the list wants 100, the viewer gets 102.
            var desiredHeight = visibleControl.DesiredSize.Height + 2; // 2 is fudge factor

            if (height < 0)
            {
                height = 0;
            }

            if (desiredHeight > height)
            {
                desiredHeight = height;
            }

            scrollViewer.Height = desiredHeight;
        }

        /// <summary>
        /// Each category queries the current module's Actions on every call, so results reflect
        /// that module at the time of the call.
        /// </summary>
        private List<ActionBase> GetImportActions()
        {
            return AppHost.GetCurrentModule().Actions.Where(e => e.IsImportAction()).ToList();
        }

        private List<ActionBase> GetExportActions()
        {
            return AppHost.GetCurrentModule().Actions.Where(e => e.IsExportAction()).ToList();
        }

        private List<ActionBase> GetExternalActions()
        {
            return AppHost.GetCurrentModule().Actions.Where(e => e.IsExternalAction()).ToList();
        }

        private List<ActionBase> GetFilterActions()
        {
            return AppHost.GetCurrentModule().Actions.Where(e => e.IsFilterAction()).ToList();
        }

        private List<ActionBase> GetDisabledActions()
        {
            return AppHost.GetCurrentModule().Actions.Where(e => e.IsDisabled).ToList();
        }

        #region Event handling

        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Resize();
        }

        /// <summary>
        /// The static selection is stored before the refresh, so new instances open on this tab.
        /// </summary>
        private void tsCategories_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedCategory = tsCategories.SelectedIndex;
            RefreshCurrent();
        }

        private void btnRevert_Click(object sender, RoutedEventArgs e)
        {
            Revert();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        /// <summary>
        /// Any change inside a list re-evaluates whether Apply and Revert are enabled.
        /// </summary>
        private void ctlActionButtons_PropertyChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        #endregion

        #region Properties editing

        /// <summary>
        /// Gathers pending changes from every cached list and hands both lists to the session in
        /// one call, passing false as the third argument; the session's result is returned.
        /// </summary>
        public bool Apply()
        {
            List<ActionBase> disableActions, enableActions;
            GetPropertyChanges(out disableActions, out enableActions);

            return AppHost.GetSession().DisableEnableActions(disableActions, enableActions, false);
        }

        /// <summary>
        /// Only lists already created are reverted; unvisited categories have no edits.
        /// </summary>
        public void Revert()
        {
            foreach (var actionButtonsControl in _actionButtonsControls.Values)
            {
                actionButtonsControl.Revert();
            }
        }

        /// <summary>
        /// Starts from fresh lists each time; each cached control appends its own pending enables
        /// and disables.
        /// </summary>
        private void GetPropertyChanges(out List<ActionBase> disableActions, out List<ActionBase> enableActions)
        {
            disableActions = new List<ActionBase>();
            enableActions = new List<ActionBase>();

            foreach (var actionButtonsControl in _actionButtonsControls.Values)
            {
                actionButtonsControl.AddPropertyChange(disableActions, enableActions);
            }
        }

        /// <summary>
        /// Rebuilt on every read by walking all cached lists; true if either list is non-empty.
        /// </summary>
        public bool HasPropertyChanges
        {
            get
            {
                List<ActionBase> disableActions, enableActions;
                GetPropertyChanges(out disableActions, out enableActions);

                return CollectionChecks.HasItems(enableActions) || CollectionChecks.HasItems(disableActions);
            }
        }

        private void SetAvailabilityOfControls()
        {
            WpfUtil.EnableControls(HasPropertyChanges, btnApply, btnRevert);
        }

        #endregion

        #region Links

        /// <summary>
        /// Disable-all passes true and enable-all passes false, and both act on the visible list
        /// only.
        /// </summary>
        private void lnkDisableAll_Click(object sender, RoutedEventArgs e)
        {
            _activeControl.EnableDisableAll(true);
        }

        private void lnkEnableAll_Click(object sender, RoutedEventArgs e)
        {
            _activeControl.EnableDisableAll(false);
        }

        #endregion

        /// <summary>
        /// Localizes through Localizer, with this control as the context.
        /// </summary>
        private string Localize(string str)
        {
            return Localizer.Localize(this, str);
        }
    }
}
