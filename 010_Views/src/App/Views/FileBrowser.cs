/*
 * Two WPF views live here. FileBrowserDialog is a modal picker: the caller fills its settings
 * through the setters (or ShowBrowser does so), and OnLoaded then applies them and loads
 * FolderTree from the root browser. Tree and name-box events keep NameBox and PathBox in step, and
 * OnOkClick settles the result path and Tag before it closes the dialog or shows a message. The
 * token given to FolderTree on load is cancelled when the window closes. ActionPanel spreads the
 * context's actions over five tabs and builds one ActionListHolder per tab the first time that tab
 * is shown. Refresh, run, cancel and the button state all walk that cache of holders.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;


namespace App.Views
{
    internal sealed partial class FileBrowserDialog : DialogWindowBase
    {
        /// <summary>
        /// When true, the name and path controls are shown and OK returns the PathBox text instead
        /// of the selected tree item.
        /// </summary>
        private bool folderMode;

        /// <summary>
        /// In file mode, lets OK accept FolderTree.sdi() being null, giving a null path. It also
        /// picks which message appears when no path results.
        /// </summary>
        private bool emptyAllowed;

        /// <summary>
        /// Lets OK succeed with an empty path when the chosen item is a Folder that has no
        /// ParentFolder.
        /// </summary>
        private bool rootAllowed;

        /// <summary>
        /// Tree source passed to FolderTree on load; when it is null, OnLoaded loads no tree.
        /// </summary>
        private FileBrowserBase rootBrowser;

        /// <summary>
        /// Holds the starting path on entry and the chosen path after OK. A non-empty starting path
        /// makes OnLoaded use scw instead of scu.
        /// </summary>
        private string resultPath = string.Empty;

        /// <summary>
        /// Copied to FilterLabel only when non-empty; otherwise the label keeps its markup text.
        /// </summary>
        private string filter = string.Empty;

        /// <summary>
        /// Used only as the message text when OK produces no path, taking precedence over both
        /// built-in messages.
        /// </summary>
        private string fileName = string.Empty;

        private string preselectedName = string.Empty;

        /// <summary>
        /// Handed to FolderTree in OnLoaded and cancelled in OnClosing.
        /// </summary>
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        /// <summary>
        /// Control setup waits for Loaded, so setters called after construction are already in
        /// effect when it runs.
        /// </summary>
        public FileBrowserDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        public string GetResultPath()
        {
            return resultPath;
        }

        public void SetResultPath(string value)
        {
            resultPath = value;
        }

        public string GetFilter()
        {
            return filter;
        }

        public void SetFilter(string value)
        {
            filter = value;
        }

        public string GetFileName()
        {
            return fileName;
        }

        public void SetFileName(string value)
        {
            fileName = value;
        }

        public bool IsFolderMode()
        {
            return folderMode;
        }

        public void SetFolderMode(bool value)
        {
            folderMode = value;
        }

        public bool IsEmptyAllowed()
        {
            return emptyAllowed;
        }

        public void SetEmptyAllowed(bool value)
        {
            emptyAllowed = value;
        }

        public bool IsRootAllowed()
        {
            return rootAllowed;
        }

        public void SetRootAllowed(bool value)
        {
            rootAllowed = value;
        }

        public string GetPreselectedName()
        {
            return preselectedName;
        }

        public void SetPreselectedName(string value)
        {
            preselectedName = value;
        }

        public FileBrowserBase GetRootBrowser()
        {
            return rootBrowser;
        }

        public void SetRootBrowser(FileBrowserBase value)
        {
            rootBrowser = value;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            ApplyMode();
            FolderTree.Focus();
            // The token is handed over before the awaited loads start, so the token cancelled in
            // OnClosing is already in place for them.
            FolderTree.sdk(cancellation.Token);
            if (GetRootBrowser() != null)
            {
                // An empty starting path loads the tree with scu alone; a non-empty one goes to
                // scw together with that path.
                if (string.IsNullOrEmpty(GetResultPath()))
                {
                    await FolderTree.scu(GetRootBrowser());
                }
                else
                {
                    await FolderTree.scw(GetRootBrowser(), GetResultPath());
                }
            }
            // These run after the awaits, so the filter text and the preselected name appear only
            // once the tree load has finished.
            if (!string.IsNullOrEmpty(GetFilter()))
            {
                FilterLabel.Text = GetFilter();
            }
            if (IsFolderMode())
            {
                NameBox.Text = GetPreselectedName();
            }
        }

        /// <summary>
        /// Applied after base initialization: the dialog becomes resizable with a grip, and its
        /// size no longer follows its content.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        /// <summary>
        /// Folder mode gives the tree a uniform margin of 10; file mode drops the bottom margin to
        /// 0, since the name and path rows are hidden.
        /// </summary>
        private void ApplyMode()
        {
            WpfUtil.SetVisibility(IsFolderMode(), NameLabel, NameBox, PathLabel, PathBox);
            FolderTree.Margin = (IsFolderMode() ? new Thickness(10.0) : new Thickness(10.0, 10.0, 10.0, 0.0));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling before base.OnClosing raises Closing means the token is cancelled even if
            // a Closing handler later keeps the window open.
            cancellation.Cancel();
            base.OnClosing(e);
        }

        private void OnTreeSelectionChanged(object sender, EventArgs e)
        {
            // Only folder mode mirrors the tree selection into the boxes; file mode reads the tree
            // directly at OK.
            if (IsFolderMode())
            {
                // The handler is detached so that setting NameBox does not run OnNameTextChanged;
                // PathBox takes sdi().FullPath directly instead.
                NameBox.TextChanged -= OnNameTextChanged;
                if (FolderTree.sdi() != null)
                {
                    NameBox.Text = FolderTree.sdi().Name;
                    PathBox.Text = FolderTree.sdi().FullPath;
                }
                else
                {
                    NameBox.Text = string.Empty;
                    PathBox.Text = string.Empty;
                }
                NameBox.TextChanged += OnNameTextChanged;
            }
        }

        /// <summary>
        /// Logs e.bke() with e.bkg() (null treated as empty), then shows this window a message
        /// joining resource strings, the lower-cased bkg() text and bke().Message.
        /// </summary>
        private void OnTreeError(object sender, ErrorEventArgs e)
        {
            ErrorLogger.crf(e.bke(), e.bkg() ?? string.Empty);
            MessageDialogs.fae(StringResources.bcp(1620397586) + (e.bkg() ?? string.Empty).ToLower() + StringResources.bcp(1620397583) + e.bke().Message, this);
        }

        /// <summary>
        /// Rebuilds PathBox from the trimmed name. With sdi() set, its Path plus a joining resource
        /// string is prefixed, and the joiner is dropped when Path is empty, so Path "a" and name "
        /// b " give "a", joiner, "b". Otherwise sdj() is used: a root gives just the name, and any
        /// other item gives its FullPath, the joiner and the name. With neither set, PathBox is
        /// cleared.
        /// </summary>
        private void OnNameTextChanged(object sender, TextChangedEventArgs e)
        {
            string text = NameBox.Text.Trim();
            if (FolderTree.sdi() != null)
            {
                string text2 = FolderTree.sdi().Path;
                if (!string.IsNullOrEmpty(text2))
                {
                    text2 += StringResources.bcp(1620322522);
                }
                PathBox.Text = text2 + text;
            }
            else if (FolderTree.sdj() != null)
            {
                if (FolderTree.sdj().IsRoot)
                {
                    PathBox.Text = text;
                    return;
                }
                PathBox.Text = FolderTree.sdj().FullPath + StringResources.bcp(1620322522) + text;
            }
            else
            {
                PathBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Works in two stages: it first sets resultPath and Tag from the mode and tree state, then
        /// closes with DialogResult true or shows a message and stays open.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            if (IsFolderMode())
            {
                // Folder mode takes the PathBox text as typed, with no Tag.
                SetResultPath(PathBox.Text);
                Tag = null;
            }
            else if (FolderTree.sdh() != null)
            {
                // With emptyAllowed set and no sdi(), the result is null even though sdh() is set.
                if (IsEmptyAllowed() && FolderTree.sdi() == null)
                {
                    SetResultPath(null);
                    Tag = null;
                }
                else
                {
                    SetResultPath(FolderTree.sdh().FullPath);
                    Tag = FolderTree.sdh().Tag;
                }
            }
            else
            {
                SetResultPath(null);
                Tag = null;
            }
            // Any non-empty path closes the dialog with success.
            if (!string.IsNullOrEmpty(GetResultPath()))
            {
                base.DialogResult = true;
                return;
            }
            // An empty path can still succeed for a parentless Folder when rootAllowed is set; Tag
            // keeps whatever was assigned above.
            if (FolderTree.sdh() is Folder && FolderTree.sdh().ParentFolder == null && IsRootAllowed())
            {
                base.DialogResult = true;
                return;
            }
            // Otherwise the dialog stays open with a message: fileName if it was given, else one
            // of two resource strings chosen by emptyAllowed.
            string text;
            if (!string.IsNullOrEmpty(GetFileName()))
            {
                text = GetFileName();
            }
            else if (IsEmptyAllowed())
            {
                text = StringResources.bcp(1620361377);
            }
            else
            {
                text = StringResources.bcp(1620397573);
            }
            MessageDialogs.fae(text, this);
        }

        /// <summary>
        /// These four pass straight through to FolderTree. ShowBrowser calls the setters before
        /// ShowDialog, so they run before OnLoaded loads the tree.
        /// </summary>
        public string GetInitialDirectory()
        {
            return FolderTree.scq();
        }

        public void SetInitialDirectory(string value)
        {
            FolderTree.scr(value);
        }

        public string GetExtensionFilter()
        {
            return FolderTree.scs();
        }

        public void SetExtensionFilter(string value)
        {
            FolderTree.sct(value);
        }

        /// <summary>
        /// Builds the dialog and shows it modally. On success, path and tag receive the dialog's
        /// results; on cancel, both become null. Title, initial directory and extension filter are
        /// applied only when non-empty.
        /// </summary>
        private static bool ShowBrowser(FileBrowserBase browser, ref string path, out object tag, string title, string filter, string fileName, bool folderMode, bool emptyAllowed, bool rootAllowed, string preselectedName, string initialDirectory, string extensionFilter, Window owner)
        {
            FileBrowserDialog dialog = new FileBrowserDialog();
            dialog.SetRootBrowser(browser);
            dialog.SetResultPath(path);
            dialog.SetFilter(filter);
            dialog.SetFileName(fileName);
            dialog.SetFolderMode(folderMode);
            dialog.SetEmptyAllowed(emptyAllowed);
            dialog.SetRootAllowed(rootAllowed);
            dialog.SetPreselectedName(preselectedName);
            dialog.Owner = owner;
            FileBrowserDialog shownDialog = dialog;
            if (!string.IsNullOrEmpty(title))
            {
                shownDialog.Title = title;
            }
            if (!string.IsNullOrEmpty(initialDirectory))
            {
                shownDialog.SetInitialDirectory(initialDirectory);
            }
            if (!string.IsNullOrEmpty(extensionFilter))
            {
                shownDialog.SetExtensionFilter(extensionFilter);
            }
            // ShowDialog blocks until the window closes; it gives true only when OnOkClick has set
            // DialogResult.
            bool result = shownDialog.ShowDialog().Value;
            if (result)
            {
                path = shownDialog.GetResultPath();
                tag = shownDialog.Tag;
                return result;
            }
            path = null;
            tag = null;
            return result;
        }

        /// <summary>
        /// Returns null on cancel, otherwise the chosen path, which can be empty or null when
        /// rootAllowed lets an empty path succeed. The tag is dropped, and no initial directory or
        /// extension filter is set.
        /// </summary>
        public static string ShowBrowser(FileBrowserBase browser, string path, string title, string filter, string fileName, bool folderMode, bool emptyAllowed, bool rootAllowed, string preselectedName, Window owner)
        {
            string selectedPath = path;
            object tag;
            if (!ShowBrowser(browser, ref selectedPath, out tag, title, filter, fileName, folderMode, emptyAllowed, rootAllowed, preselectedName, string.Empty, string.Empty, owner))
            {
                return null;
            }
            return selectedPath;
        }

        /// <summary>
        /// Same as above, but also hands back the chosen item's Tag and forwards initialDirectory
        /// and extensionFilter.
        /// </summary>
        public static string ShowBrowser(FileBrowserBase browser, out object tag, string path, string title, string filter, string fileName, bool folderMode, bool emptyAllowed, bool rootAllowed, string preselectedName, string initialDirectory, string extensionFilter, Window owner)
        {
            string selectedPath = path;
            if (!ShowBrowser(browser, ref selectedPath, out tag, title, filter, fileName, folderMode, emptyAllowed, rootAllowed, preselectedName, initialDirectory, extensionFilter, owner))
            {
                return null;
            }
            return selectedPath;
        }
    }

    internal sealed partial class ActionPanel : UserControl
    {
        /// <summary>
        /// Static, so the last tab chosen in any ActionPanel is the one the next panel selects in
        /// its constructor.
        /// </summary>
        private static int currentTab;

        /// <summary>
        /// Holder shown in ActionHost and the only one that expand and collapse act on; it stays
        /// null until ShowCurrentTab runs.
        /// </summary>
        private ActionListHolder currentHolder;

        /// <summary>
        /// Keyed by tab index. A holder is created the first time its tab is shown and reused
        /// afterwards, and run, cancel and collect cover every cached tab, not only the visible
        /// one.
        /// </summary>
        private Dictionary<int, ActionListHolder> holders = new Dictionary<int, ActionListHolder>();

        public ActionPanel()
        {
            InitializeComponent();
            // Host height depends on the panel's own height, so it is recomputed on every resize.
            SizeChanged += delegate
            {
                UpdateHostHeight();
            };
            TabSelector.rix(GetCurrentTab());
        }

        public static int GetCurrentTab()
        {
            return currentTab;
        }

        public static void SetCurrentTab(int value)
        {
            currentTab = value;
        }

        /// <summary>
        /// Refills every cached holder with a freshly filtered list through cdf, passing true as
        /// the third argument for every tab except 0, as ShowCurrentTab does. The empty text is
        /// updated only for the selected tab.
        /// </summary>
        public void RefreshAll()
        {
            foreach (KeyValuePair<int, ActionListHolder> item in holders)
            {
                List<ActionBase> list = GetActionsForTab(item.Key);
                item.Value.cdf(list, AppContext2.bvz(), item.Key != 0);
                if (item.Key == TabSelector.riw())
                {
                    UpdateEmptyText(list);
                }
            }
            UpdateButtons();
            UpdateHostHeight();
        }

        /// <summary>
        /// Tab 0 never shows ListGrid; other tabs show it only when their list has items. A new
        /// holder gets a cdo callback that refreshes the buttons, is filled with cdf, and is cached
        /// under the tab index before it is displayed.
        /// </summary>
        private void ShowCurrentTab()
        {
            List<ActionBase> list = GetActionsForTab(TabSelector.riw());
            bool flag = TabSelector.riw() != 0;
            bool flag2 = !CollectionUtil.IsListNullOrEmpty(list);
            WpfUtil.SetVisibility(flag2 && flag, ListGrid);
            if (!holders.ContainsKey(TabSelector.riw()))
            {
                ActionListHolder holder = new ActionListHolder();
                holder.cdo(delegate
                {
                    UpdateButtons();
                });
                holder.cdf(list, AppContext2.bvz(), flag);
                holders.Add(TabSelector.riw(), holder);
                WpfUtil.SetVisibility(flag2, ActionHost);
                WpfUtil.SetVisibility(!flag2, EmptyText);
            }
            currentHolder = holders[TabSelector.riw()];
            ActionHost.Content = currentHolder;
            UpdateEmptyText(list);
            UpdateButtons();
            UpdateHostHeight();
        }

        /// <summary>
        /// Tab indexes 0 to 4 map to filtered action lists; any other index gives null.
        /// </summary>
        private List<ActionBase> GetActionsForTab(int tab)
        {
            switch (tab)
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

        private string GetTabCaption(int tab)
        {
            switch (tab)
            {
                case 0:
                    return StringResources.bcp(1620420387);
                case 1:
                    return StringResources.bcp(1620418780);
                case 2:
                    return StringResources.bcp(1620418761);
                case 3:
                    return StringResources.bcp(1620418808);
                case 4:
                    return StringResources.bcp(1620334782);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The caption comes from the selected tab. The empty text joins resource strings, that
        /// caption and the context's TypeName, and beb on the list decides whether ActionHost or
        /// EmptyText is shown.
        /// </summary>
        private void UpdateEmptyText(List<ActionBase> actions)
        {
            string text = GetTabCaption(TabSelector.riw());
            if (!CollectionHelper.beb<ActionBase>(actions))
            {
                EmptyText.Text = StringResources.bcp(1620418805) + text + StringResources.bcp(1620418787) + AppContext2.bvz().TypeName + StringResources.bcp(1620349452);
            }
            WpfUtil.SetVisibility(CollectionHelper.beb<ActionBase>(actions), ActionHost);
            WpfUtil.SetVisibility(!CollectionHelper.beb<ActionBase>(actions), EmptyText);
        }

        /// <summary>
        /// Sizes ActionHost to its content's desired height plus 2, capped by the space left after
        /// the header, tab selector, button panel and (when visible) ListGrid, never below 0. For
        /// example, a 500 panel with parts of 40, 30, 50 and 80 leaves 300: content wanting 350
        /// gets 300, and content wanting 100 gets 102.
        /// </summary>
        private void UpdateHostHeight()
        {
            // Skipped before the panel has any height or before a tab has filled ActionHost.
            if (base.ActualHeight > 0.0 && ActionHost.Content != null)
            {
                FrameworkElement frameworkElement = (FrameworkElement)ActionHost.Content;
                // Layout is updated first so that DesiredSize reflects the current contents.
                frameworkElement.UpdateLayout();
                double available = base.ActualHeight - WpfUtil.ActualHeightWithMargins(HeaderText) - WpfUtil.ActualHeightWithMargins(TabSelector) - WpfUtil.ActualHeightWithMargins(ButtonPanel);
                if (ListGrid.IsVisible)
                {
                    available -= WpfUtil.ActualHeightWithMargins(ListGrid);
                }
                double height = frameworkElement.DesiredSize.Height + 2.0;
                if (available < 0.0)
                {
                    available = 0.0;
                }
                if (height > available)
                {
                    height = available;
                }
                ActionHost.Height = height;
            }
        }

        /// <summary>
        /// Each tab filters AppContext2.bvz().Actions anew into a new list, so an action matching
        /// several predicates appears on several tabs.
        /// </summary>
        private List<ActionBase> GetImportActions()
        {
            return AppContext2.bvz().Actions.Where((ActionBase e) => e.IsImportAction()).ToList();
        }

        private List<ActionBase> GetExportActions()
        {
            return AppContext2.bvz().Actions.Where((ActionBase e) => e.IsExportAction()).ToList();
        }

        private List<ActionBase> GetExternalActions()
        {
            return AppContext2.bvz().Actions.Where((ActionBase e) => e.IsExternalAction()).ToList();
        }

        private List<ActionBase> GetFilterActions()
        {
            return AppContext2.bvz().Actions.Where((ActionBase e) => e.IsFilterAction()).ToList();
        }

        private List<ActionBase> GetDisabledActions()
        {
            return AppContext2.bvz().Actions.Where((ActionBase e) => e.IsDisabled).ToList();
        }

        private void OnTabSelectionChanged(object sender, EventArgs e)
        {
            // The index is stored first, so later panels start on this tab.
            SetCurrentTab(TabSelector.riw());
            ShowCurrentTab();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            CancelAll();
        }

        private void OnRunClick(object sender, RoutedEventArgs e)
        {
            RunAll();
        }

        /// <summary>
        /// Gathers both lists from all cached holders and passes them to bvw().acjq with false;
        /// tabs never opened add nothing.
        /// </summary>
        public bool RunAll()
        {
            CollectCheckedActions(out List<ActionBase> alwaysChecked, out List<ActionBase> alwaysUnchecked);
            return AppContext2.bvw().acjq(alwaysChecked, alwaysUnchecked, false);
        }

        public void CancelAll()
        {
            // Calls cdn on every cached holder, whether or not its tab is showing.
            foreach (ActionListHolder value in holders.Values)
            {
                value.cdn();
            }
        }

        /// <summary>
        /// Every holder appends into the same two lists, in the dictionary's enumeration order.
        /// </summary>
        private void CollectCheckedActions(out List<ActionBase> alwaysChecked, out List<ActionBase> alwaysUnchecked)
        {
            alwaysChecked = new List<ActionBase>();
            alwaysUnchecked = new List<ActionBase>();
            foreach (ActionListHolder value in holders.Values)
            {
                value.cdm(alwaysChecked, alwaysUnchecked);
            }
        }

        /// <summary>
        /// Collects afresh on each call; UpdateButtons runs it after every holder change through
        /// the cdo callback.
        /// </summary>
        public bool HasActions()
        {
            CollectCheckedActions(out List<ActionBase> list, out List<ActionBase> list2);
            return CollectionHelper.beb<ActionBase>(list2) || CollectionHelper.beb<ActionBase>(list);
        }

        private void UpdateButtons()
        {
            WpfUtil.EnableControls(HasActions(), CollapseAllButton, ExpandAllButton);
        }

        private void OnExpandAllClick(object sender, RoutedEventArgs e)
        {
            // currentHolder is set once any tab has been shown through ShowCurrentTab.
            currentHolder.cdh(true);
        }

        private void OnCollapseAllClick(object sender, RoutedEventArgs e)
        {
            currentHolder.cdh(false);
        }
    }
}
