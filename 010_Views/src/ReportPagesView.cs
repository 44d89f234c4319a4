/*
 * Shows a report's pages as reorderable tabs, where each ReportTab wraps one ReportPage and its
 * ReportDesignerControl. It keeps the report's Pages collection, the tab items and the undo stack
 * in step for page and object edits. ShowReport builds the tabs from a report. Page edits (add,
 * insert, delete, move, reorder, rename, copy and paste) change GetReport().Pages alongside the
 * matching tab, and most of them push an UndoRedoManager entry and log through Loggers.Ui. Object
 * edits go through the selected tab's designer, whose selection and move or resize events are
 * raised again to handlers added through the Add/Remove methods. The header menu items also serve
 * as named commands in the ShortcutManager, which is filled on Loaded and cleared on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Morph;
using Morph.Controls.TabControlEx;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Logging;
using Morph.CSContracts.PdfReporting;
using ReportImage = Morph.CSContracts.Reporting.ReportImage;
using Morph.CSContracts.Util;
using Morph.PdfReporting;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.WorkArea;
using Views;

/// <summary>
/// Tab control that shows one designer tab per page of a report.
/// </summary>
internal sealed class ReportPagesView : ReorderableTabControl
{
    /// <summary>
    /// The report whose pages are shown. Only ShowReport sets it, through SetReport. Until then
    /// GetReportPages and GetModule return null.
    /// </summary>
    private Report _report;
    /// <summary>
    /// One menu shared by every tab header. AddPageTab hands it to each new ReportTab and
    /// RemovePage detaches it. The commands its items trigger work on the selected page or tab.
    /// </summary>
    private ContextMenu _headerContextMenu;
    /// <summary>
    /// The menu items are kept as fields so RegisterCommands can bind each one to a command name
    /// and HeaderContextMenu_Opened can enable or disable it.
    /// </summary>
    private MenuItem _renameMenuItem;
    private MenuItem _moveLeftMenuItem;
    private MenuItem _moveRightMenuItem;
    private MenuItem _reorderMenuItem;
    private MenuItem _copyMenuItem;
    private MenuItem _pasteMenuItem;
    private MenuItem _deleteMenuItem;
    private MenuItem _goToMenuItem;
    /// <summary>
    /// Backing delegates for the four events offered through the Add/Remove method pairs. The
    /// matching On... methods raise them with this view as sender.
    /// </summary>
    private EventHandler _pagesChanged;
    private CancelObjectEventHandler _selectionChanging;
    private EventHandler _selectionChanged;
    private ObjectEventHandler _objectLocationSizeChanged;

    /// <summary>
    /// The command and shortcut set. RegisterCommands fills it on each Loaded and OnUnloaded
    /// empties it with Clear3, so commands are bound while the control is loaded.
    /// </summary>
    public ShortcutManager Commands = new ShortcutManager();

    public ReportPagesView() : base(true)
    {
        // The template is looked up by a resource key. FindResource throws when no resource with
        // that key is found.
        Template = (ControlTemplate)FindResource(ResourceStrings.GetString(548498525));
        SetAllowEmpty(false);
        // With selection synchronized to the current item, switching tabs moves CurrentItem of the
        // Items view. CurrentChanging below therefore fires before each switch and can veto it.
        IsSynchronizedWithCurrentItem = true;
        Items.CurrentChanging += (sender, e) =>
        {
            // Only a cancelable change can be vetoed, so the others are let through untouched.
            if (!e.IsCancelable)
                return;
            // When the side bar is not showing a report object there is nothing to ask it, and the
            // switch proceeds.
            if (!GetSideBar().IsReportObjectShown())
                return;
            // CanChangeSelection gives a nullable bool. Only an explicit false blocks the switch;
            // true and null both let it through.
            bool? canChange = GetSideBar().CanChangeSelection(true);
            ICollectionView view = (ICollectionView)sender;
            if (canChange == false)
            {
                e.Cancel = true;
                // Setting SelectedItem back to the view's CurrentItem, which the cancel keeps in
                // place, returns the tab strip to the tab that stays selected.
                SelectedItem = view.CurrentItem;
            }
            // The refresh runs whether or not the change was cancelled. An
            // InvalidOperationException from it is swallowed so the handler still reaches the
            // focus step.
            try
            {
                view.Refresh();
            }
            catch (InvalidOperationException)
            {
            }
            // Focus then goes to whichever tab ends up selected.
            WpfUtil.FocusSelectedItem(this);
        };
        // The menu is built before any tab exists because AddPageTab passes _headerContextMenu to
        // every new ReportTab.
        CreateContextMenu();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public Report GetReport()
    {
        return _report;
    }

    /// <summary>
    /// The report the tabs show (one per module), as the report toolbox asks for the selected one.
    /// </summary>
    public Report GetSelectedReport() => GetReport();

    /// <summary>
    /// A new page at the end of the report, the step of the tabs' new-page button.
    /// </summary>
    public void AddNewPage() => OnNewTabRequested();

    private void SetReport(Report report)
    {
        _report = report;
    }

    public WorkAreaControl GetWorkArea()
    {
        return Global.WorkArea;
    }

    public ReportPageCollection GetReportPages()
    {
        return GetReport()?.Pages;
    }

    public Module GetModule()
    {
        return GetReport()?.Module;
    }

    private SidebarHost GetSideBar()
    {
        return GetWorkArea()?.SideBar;
    }

    /// <summary>
    /// Commands are registered on each Loaded and cleared on each Unloaded, which pairs the
    /// bindings with the control's time in the visual tree.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        RegisterCommands();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        Commands.Clear3();
    }

    /// <summary>
    /// The three Designer_ handlers are attached to each page's designer in AddPageTab and detached
    /// in RemovePage. They raise the view's own events, so subscribers see this view as sender
    /// whichever page fired.
    /// </summary>
    private void Designer_SelectionChanging(object sender, CancelObjectEventArgs e)
    {
        OnSelectionChanging(e);
    }

    private void Designer_SelectionChanged(object sender, EventArgs e)
    {
        OnSelectionChanged(e);
    }

    private void Designer_ObjectLocationSizeChanged(object sender, ObjectEventArgs e)
    {
        OnObjectLocationSizeChanged(e.Object);
    }

    /// <summary>
    /// Shows the pages of the given report, or refreshes them if the report is already shown.
    /// </summary>
    public void ShowReport(Report report)
    {
        // When the same report is shown again, only the designers are refreshed; the tabs and the
        // current selection are kept.
        if (GetReport() == report)
        {
            RefreshView();
            return;
        }
        SetReport(report);
        ClearTabs();
        foreach (ReportPage page in report.Pages)
        {
            // An index of -1 appends, so the tabs follow the order of report.Pages.
            AddPageTab(page, -1);
        }
        if (report.SelectedPage != null)
        {
            // FindPageTab gives null when no tab shows the report's selected page, and then the
            // fallback below applies.
            SelectedItem = FindPageTab(report.SelectedPage);
        }
        // Otherwise the first item in Items is selected.
        if (SelectedItem == null && Items.Count > 0)
        {
            SelectedItem = Items[0];
        }
        RefreshView();
    }

    /// <summary>
    /// This is async void, so the caller gets control back at the first await. The designers are
    /// then refreshed one after another, each awaited before the next starts.
    /// </summary>
    public async void RefreshView()
    {
        foreach (ReportDesignerControl designer in GetDesignerControls())
        {
            await designer.Refresh();
        }
    }

    public void AddTableAt(Point? location)
    {
        Table table = null;
        // The dialog fills table through ref and returns false on cancel. A true result with a
        // null table also adds nothing.
        if (!AddReportTableDialog.ShowDialog(GetModule().Tables.ToList(), ref table, GetModule().Groups, Window.GetWindow(this)))
            return;
        if (table != null)
        {
            // The new report table takes over the table's active analysis object, so it shows the
            // same analysis as the table does.
            ReportTable reportTable = new ReportTable(table, null) { ActiveAnalysisObject = table.ActiveAnalysisObject };
            PlaceReportObject(reportTable, location, true);
        }
    }

    /// <summary>
    /// Logs the action, pushes the undo entry before the object is added, fills in a missing
    /// location, then adds the object to the selected page and refreshes its control. Nothing
    /// happens without a selected page or object.
    /// </summary>
    public async void PlaceReportObject(ReportObject reportObject, Point? location, bool select)
    {
        if (GetSelectedPage() == null || reportObject == null)
            return;
        Loggers.Ui.Debug(ResourceStrings.GetString(548523043), reportObject.DisplayName, GetSelectedPage().Name, GetSelectedPage().Module.DisplayName);
        UndoRedoManager.Push(new ReportActionCommand(reportObject, GetSelectedPage()));
        // With no location given, a random position in the selected designer is used.
        if (!location.HasValue)
        {
            ReportDesignerControl designer = GetSelectedDesigner();
            location = WindowHelper.GetRandomPosition(designer, null);
        }
        // Both coordinates go through RoundToMultiple with the same step of 19, whether they came
        // from the caller or from the random pick.
        reportObject.Left = WindowHelper.RoundToMultiple(location.Value.X, 19);
        reportObject.Top = WindowHelper.RoundToMultiple(location.Value.Y, 19);
        // AddObjectToPage adds the object to the page model and the designer and returns its
        // control. The awaited refresh then draws the control's content.
        await AddObjectToPage(reportObject, GetSelectedPage(), select).RefreshAsync();
    }

    /// <summary>
    /// With no selected object, DeleteObject gets null and does nothing.
    /// </summary>
    public void DeleteSelectedObject()
    {
        DeleteObject(GetSelectedObject());
    }

    public void DeleteObject(ReportObject reportObject)
    {
        if (GetSelectedPage() != null && reportObject != null)
        {
            Loggers.Ui.Debug(ResourceStrings.GetString(548520534), reportObject.DisplayName, GetSelectedPage().Name, GetSelectedPage().Module.DisplayName);
            // The undo entry is pushed before the removal, while the object is still on the page.
            UndoRedoManager.Push(new ReportObjectNavigator(reportObject, GetSelectedPage()));
            // The object is removed from the selected page, not from reportObject.Page, so it must
            // be on the selected page.
            RemoveObjectFromPage(reportObject, GetSelectedPage());
        }
    }

    public ResizableReportItem AddObjectToPage(ReportObject reportObject, ReportPage page, bool select)
    {
        // The model changes first, then the designer. FindDesigner gives null when the page has no
        // tab, and the designer call then throws NullReferenceException.
        page.ReportObjects.Add(reportObject);
        return FindDesigner(page).AddReportObject(reportObject, select);
    }

    public void RemoveObjectFromPage(ReportObject reportObject, ReportPage page)
    {
        page.ReportObjects.Remove(reportObject);
        FindDesigner(page).RemoveReportObject(reportObject);
    }

    public bool HasSelectedObject()
    {
        return GetSelectedObject() != null;
    }

    public bool CanMoveObjectToOtherPage()
    {
        // A move needs a report with at least two pages, so that a page other than the object's
        // own exists.
        return GetReport() != null && GetReport().Pages.Count >= 2 && GetSelectedObject() != null;
    }

    public void MoveObjectToExistingPage()
    {
        try
        {
            if (CanMoveObjectToOtherPage())
            {
                ReportObject reportObject = GetSelectedObject();
                // These are the candidate targets: every page except the one holding the object.
                // For example, with pages "P1" and "P2" and the object on "P1", the list is ["P2"]
                // and the dialog starts on "P2".
                List<ReportPage> otherPages = GetReport().Pages.Except(new SingleItemList<ReportPage>(reportObject.Page)).ToList();
                IEnumerable<string> pageNames = otherPages.Select(p => p.Name);
                string pageName = otherPages[0].Name;
                string newPageName = GetReport().GetNewPageName();
                bool createNewPage;
                // The dialog returns false on cancel. Otherwise pageName holds the chosen or typed
                // name, and createNewPage tells whether a page should be created.
                if (!MoveObjectDialog.ShowDialog(pageNames, newPageName, ref pageName, out createNewPage, ResourceStrings.GetString(548520549), ResourceStrings.GetString(548632505), Window.GetWindow(this)))
                    return;
                ReportPage targetPage = null;
                if (!createNewPage)
                {
                    // The target is matched by name among the other pages. If no page has that
                    // name, targetPage stays null, the log call below throws, and the catch
                    // reports the error.
                    targetPage = otherPages.SingleOrDefault(p => p.Name == pageName);
                }
                else
                {
                    // The name is made unique against the existing page names, which RenamePage
                    // and ReorderPages(List) rely on.
                    targetPage = new ReportPage(ContractsUtil.GetUniqueName(pageName, GetReport().Pages.Names, false));
                    InsertPage(targetPage, -1);
                }
                ReportTable reportTable = reportObject as ReportTable;
                // The log names a table by its table name and any other object by its CLR type
                // name.
                string objectName = reportTable != null ? reportTable.TableName : reportObject.GetType().Name;
                Loggers.Ui.Debug(ResourceStrings.GetString(548520466), new object[] { objectName, reportObject.Page.Name, targetPage.Name, targetPage.Report.Module.DisplayName });
                // The undo entry records the source page, the target page and whether the target
                // was created. It is pushed before the move, while reportObject.Page is still the
                // source.
                UndoRedoManager.Push(new ReportObjectMove(reportObject, reportObject.Page, targetPage, createNewPage));
                MoveObjectBetweenPages(reportObject, targetPage);
            }
        }
        catch (Exception ex)
        {
            Global.HandleException(ex, ResourceStrings.GetString(548520482), null);
        }
    }

    public void MoveObjectToNewPage(bool useDefaultName)
    {
        try
        {
            if (GetSelectedObject() != null)
            {
                ReportObject reportObject = GetSelectedObject();
                string pageName = GetReport().GetNewPageName();
                // With useDefaultName the dialog is skipped and GetNewPageName's name is used.
                // Otherwise the dialog edits pageName through ref and a false result cancels the
                // move.
                if (!useDefaultName && !InputDialog.ShowDialog(ref pageName, ResourceStrings.GetString(548520445), 0, true, false, ResourceStrings.GetString(548658757), ResourceStrings.GetString(548520425), Window.GetWindow(this)))
                    return;
                // The page name is made unique against the existing pages before the page is
                // appended to the report and its tab added.
                ReportPage newPage = new ReportPage(ContractsUtil.GetUniqueName(pageName, GetReport().Pages.Names, false));
                InsertPage(newPage, -1);
                ReportTable reportTable = reportObject as ReportTable;
                string objectName = reportTable != null ? reportTable.TableName : reportObject.GetType().Name;
                Loggers.Ui.Debug(ResourceStrings.GetString(548520466), new object[] { objectName, reportObject.Page.Name, newPage.Name, newPage.Report.Module.DisplayName });
                UndoRedoManager.Push(new ReportObjectMove(reportObject, reportObject.Page, newPage, true));
                MoveObjectBetweenPages(reportObject, newPage);
            }
        }
        catch (Exception ex)
        {
            Global.HandleException(ex, ResourceStrings.GetString(548520323), null);
        }
    }

    public async void MoveObjectBetweenPages(ReportObject reportObject, ReportPage targetPage)
    {
        // Moving to the page the object is already on is rejected with an exception.
        if (reportObject.Page == targetPage)
            throw new Exception(ResourceStrings.GetString(548520951));
        // Both tabs are looked up before the collections change, while reportObject.Page still
        // names the source.
        ReportTab sourceTab = FindPageTab(reportObject.Page);
        ReportTab targetTab = FindPageTab(targetPage);
        reportObject.Page.ReportObjects.Remove(reportObject);
        sourceTab.GetDesigner().RemoveReportObject(reportObject);
        targetPage.ReportObjects.Add(reportObject);
        // The target designer adds the object with selection on. The target page is then selected
        // so the moved object shows at once.
        ResizableReportItem control = targetTab.GetDesigner().AddReportObject(reportObject, true);
        SelectPage(targetPage);
        await control.RefreshAsync();
    }

    /// <summary>
    /// Adds the tab at the index (-1 appends) and attaches the three designer handlers that
    /// RemovePage later detaches.
    /// </summary>
    private ReportTab AddPageTab(ReportPage page, int index)
    {
        ReportTab tab = new ReportTab(page, _headerContextMenu);
        AddTab(tab, index, true);
        tab.GetDesigner().SelectionChanging += Designer_SelectionChanging;
        tab.GetDesigner().SelectionChanged += Designer_SelectionChanged;
        tab.GetDesigner().ObjectLocationSizeChanged += Designer_ObjectLocationSizeChanged;
        return tab;
    }

    public ReportPage GetSelectedPage()
    {
        // Gives null when no tab is selected or the selected item is not a ReportTab.
        return GetSelectedPageTab()?.GetPage();
    }

    public void SelectPage(ReportPage page)
    {
        SelectPageTab(FindPageTab(page));
    }

    /// <summary>
    /// Puts a deleted page back at the index it had (the undo of DeleteSelectedPage, which pushes the
    /// page with that index) and selects it, as ReportPageAction.Restore does.
    /// </summary>
    public void SelectReportAtNodeIndex(ReportPage page, int nodeIndex)
    {
        InsertPage(page, nodeIndex);
        SelectPage(page);
    }

    internal ReportObject GetSelectedObject()
    {
        return GetSelectedDesigner()?.SelectedObject;
    }

    internal void SetSelectedObject(ReportObject reportObject)
    {
        if (GetSelectedDesigner() != null)
        {
            GetSelectedDesigner().SelectedObject = reportObject;
        }
    }

    internal ResizableReportItem GetSelectedObjectControl()
    {
        return GetSelectedDesigner()?.SelectedObjectControl;
    }

    public ReportDesignerControl GetSelectedDesigner()
    {
        return GetSelectedPageTab()?.GetDesigner();
    }

    /// <summary>GetSelectedDesigner under the name the report object editors call.</summary>
    public ReportDesignerControl ReportDesigner() => GetSelectedDesigner();

    /// <summary>
    /// The report object panel's tabs button: the object selection is dropped and the side bar
    /// shows the report with its page tabs.
    /// </summary>
    public void ShowReportOverview()
    {
        SetSelectedObject(null);
        GetWorkArea()?.SideBar.ShowReportOverview();
    }

    /// <summary>
    /// The as cast gives null for any selected item that is not a ReportTab.
    /// </summary>
    public ReportTab GetSelectedPageTab()
    {
        return GetSelectedTab() as ReportTab;
    }

    public void SelectPageTab(ReportTab tab)
    {
        // The assignment is skipped when the tab is already selected.
        if (SelectedItem != tab)
        {
            SelectedItem = tab;
        }
    }

    public List<ReportTab> GetPageTabs()
    {
        // Cast<ReportTab> throws InvalidCastException for any item from GetTabItems that is not a
        // ReportTab.
        return GetTabItems().Cast<ReportTab>().ToList();
    }

    public List<ReportDesignerControl> GetDesignerControls()
    {
        return GetPageTabs().Select(tab => tab.GetDesigner()).ToList();
    }

    public ReportTab FindPageTab(ReportPage page)
    {
        // SingleOrDefault gives null when no tab shows the page and throws when two tabs show it,
        // so each page may have at most one tab.
        return GetPageTabs().SingleOrDefault(tab => tab.GetPage() == page);
    }

    public ReportDesignerControl FindDesigner(ReportPage page)
    {
        return FindPageTab(page)?.GetDesigner();
    }

    /// <summary>
    /// Collects presenters from every page's designer, so a table placed on several pages yields
    /// all of its presenters.
    /// </summary>
    public List<ReportTablePresenter> FindTableControls(Table table)
    {
        List<ReportTablePresenter> controls = new List<ReportTablePresenter>();
        foreach (ReportDesignerControl designer in GetDesignerControls())
        {
            controls.AddRange(designer.FindTableControlsByTable(table));
        }
        return controls;
    }

    /// <summary>
    /// The report views under the names the group tabs, the chart properties panel and the side bar call: a
    /// refresh of the shown pages, of the tables showing an analysis object, and the selected page object.
    /// </summary>
    public void Refresh() => RefreshView();

    /// <summary>
    /// UpdateReport and RefreshTable both forward to RefreshTableAnalysis with the same arguments.
    /// </summary>
    public void UpdateReport(Table table, AnalysisObject analysisObject) => RefreshTableAnalysis(table, analysisObject);

    public void RefreshTable(Table table, AnalysisObject analysisObject) => RefreshTableAnalysis(table, analysisObject);

    /// <summary>
    /// GetAttachedReport returns the selected designer's selected object, or null.
    /// </summary>
    public ReportObject GetAttachedReport() => GetSelectedObject();

    /// <summary>
    /// Does nothing without a report. With analysisObject null, every presenter of the table is
    /// refreshed. Otherwise only presenters whose ReportTable has that exact object as
    /// ActiveAnalysisObject are refreshed. For example, a table shown twice with analyses X and Y
    /// refreshes only the X presenter when X is passed.
    /// </summary>
    public async void RefreshTableAnalysis(Table table, AnalysisObject analysisObject)
    {
        if (GetReport() == null)
            return;
        foreach (ReportTablePresenter control in FindTableControls(table))
        {
            if (analysisObject != null && control.GetReport().ActiveAnalysisObject != analysisObject)
                continue;
            await control.RefreshAsync();
        }
    }

    /// <summary>
    /// Each presenter's ReportTable updates its table name first, and the presenter is then
    /// refreshed to show it.
    /// </summary>
    public async void UpdateTableNames(Table table)
    {
        foreach (ReportTablePresenter control in FindTableControls(table))
        {
            control.GetReport().UpdateTableName();
            await control.RefreshAsync();
        }
    }

    /// <summary>
    /// The flag lives on the module's report. The project is marked changed and every designer is
    /// redrawn.
    /// </summary>
    public void TogglePageBorders()
    {
        GetModule().Report.ShowPageBorders = !GetModule().Report.ShowPageBorders;
        GetModule().Project.IsChanged = true;
        RefreshView();
    }

    /// <summary>
    /// Each command name is the same resource string in three places: Register here, the triggered
    /// handler below and OnCommandStatusRequested. All three must use the same string, or a command
    /// is bound but never runs or is never enabled. For move left, move right, reorder and go-to,
    /// the menu captions from CreateContextMenu use different resource strings from these names.
    /// </summary>
    private void RegisterCommands()
    {
        Commands.Reset();
        Commands.Register(ResourceStrings.GetString(548663532), _renameMenuItem, null);
        Commands.Register(ResourceStrings.GetString(548663455), _moveLeftMenuItem, null);
        Commands.Register(ResourceStrings.GetString(548663440), _moveRightMenuItem, null);
        Commands.Register(ResourceStrings.GetString(548648414), _reorderMenuItem, null);
        Commands.Register(ResourceStrings.GetString(548663424), _goToMenuItem, null);
        Commands.Register(ResourceStrings.GetString(548664008), _copyMenuItem, null);
        Commands.Register(ResourceStrings.GetString(548667011), _pasteMenuItem, null);
        Commands.Register(ResourceStrings.GetString(548612714), _deleteMenuItem, null);
        Commands.SetHostElement(this);
        // OnCommandStatusRequested answers the status queries that decide whether each command is
        // enabled.
        Commands.AddDiagramRequestedHandler(new CanExecuteHandler(OnCommandStatusRequested));
        Commands.AddTriggeredHandler(new CommandExecutedHandler((sender, e) =>
        {
            string name = e.GetName();
            // A command without a name is ignored, and a name that matches none of the strings
            // below does nothing.
            if (name == null)
                return;
            if (name == ResourceStrings.GetString(548663532))
                StartEditingSelected();
            else if (name == ResourceStrings.GetString(548663455))
                MovePageLeft();
            else if (name == ResourceStrings.GetString(548663440))
                MovePageRight();
            else if (name == ResourceStrings.GetString(548648414))
                ReorderPages();
            else if (name == ResourceStrings.GetString(548663424))
                SelectTabFromDialog();
            else if (name == ResourceStrings.GetString(548664008))
                CopyPage();
            else if (name == ResourceStrings.GetString(548667011))
                PastePage(GetSelectedPage());
            else if (name == ResourceStrings.GetString(548612714))
                DeleteSelectedPage();
        }));
        // Once everything is registered, every command's status is queried, so the enabled states
        // are current from the start.
        RefreshCommandStates();
    }

    public void RefreshCommandStates()
    {
        Commands.RequestAll();
    }

    private void OnCommandStatusRequested(object sender, StatusEventArgs e)
    {
        // SetIsHandled receives the enabled state. Rename, copy and any unmatched name always
        // report true; the others use the same checks as HeaderContextMenu_Opened.
        string name = e.GetMessage();
        if (name == ResourceStrings.GetString(548663532))
            e.SetIsHandled(true);
        else if (name == ResourceStrings.GetString(548663455))
            e.SetIsHandled(CanMoveLeft);
        else if (name == ResourceStrings.GetString(548663440))
            e.SetIsHandled(CanMoveRight);
        else if (name == ResourceStrings.GetString(548648414))
            e.SetIsHandled(CanReorder);
        else if (name == ResourceStrings.GetString(548663424))
            e.SetIsHandled(HasMultipleVisibleTabs());
        else if (name == ResourceStrings.GetString(548664008))
            e.SetIsHandled(true);
        else if (name == ResourceStrings.GetString(548667011))
            e.SetIsHandled(CanPastePage());
        else if (name == ResourceStrings.GetString(548612714))
            e.SetIsHandled(CanRemove);
        else
            e.SetIsHandled(true);
    }

    /// <summary>
    /// Builds the shared header menu: rename, then move left, move right and reorder, then go-to,
    /// then copy and paste, then delete, with separators between the groups. The items are created
    /// with only a caption, and RegisterCommands binds them to commands.
    /// </summary>
    private void CreateContextMenu()
    {
        _headerContextMenu = new ContextMenu();
        _headerContextMenu.Opened += HeaderContextMenu_Opened;
        _headerContextMenu.Closed += HeaderContextMenu_Closed;
        _renameMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(548663532), null, null, null, null);
        _headerContextMenu.Items.Add(_renameMenuItem);
        _headerContextMenu.Items.Add(new Separator());
        _moveLeftMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(548663459), null, null, null, null);
        _headerContextMenu.Items.Add(_moveLeftMenuItem);
        _moveRightMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(548663379), null, null, null, null);
        _headerContextMenu.Items.Add(_moveRightMenuItem);
        _reorderMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(548520282), null, null, null, null);
        _headerContextMenu.Items.Add(_reorderMenuItem);
        _headerContextMenu.Items.Add(new Separator());
        _goToMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(548520259), null, null, null, null);
        _headerContextMenu.Items.Add(_goToMenuItem);
        _headerContextMenu.Items.Add(new Separator());
        _copyMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(548664008), null, null, null, null);
        _headerContextMenu.Items.Add(_copyMenuItem);
        _pasteMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(548667011), null, null, null, null);
        _headerContextMenu.Items.Add(_pasteMenuItem);
        _headerContextMenu.Items.Add(new Separator());
        _deleteMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(548612714), null, null, null, null);
        _headerContextMenu.Items.Add(_deleteMenuItem);
    }

    protected override async void OnNewTabRequested()
    {
        try
        {
            // CommitEditing runs before anything else, so the side bar check and the new page come
            // after it.
            CommitEditing();
            // Only an explicit false from the side bar cancels the new page; null lets it go
            // ahead.
            bool? canChange = GetWorkArea().SideBar.CanChangeSelection(false);
            if (canChange == false)
                return;
            // The page is added to the model and its tab appended, then the new designer's refresh
            // is awaited.
            string pageName = GetReport().GetNewPageName();
            ReportPage page = new ReportPage(pageName);
            GetReport().Pages.Add(page);
            ReportTab tab = AddPageTab(page, -1);
            await tab.GetDesigner().Refresh();
            Loggers.Ui.Debug(ResourceStrings.GetString(548523116), page.Name, page.Module.DisplayName);
            // The undo entry with index -1 and the selection of the new tab happen only after that
            // refresh has finished.
            UndoRedoManager.Push(new ReportPageAction(page, -1));
            SelectedItem = tab;
        }
        catch (Exception ex)
        {
            Global.HandleException(ex, ResourceStrings.GetString(548523069), null);
        }
    }

    public void InsertPage(ReportPage page, int index)
    {
        // An index of -1 or past the last page appends; anything else inserts. For example, with 3
        // pages, index 3 appends and index 1 inserts before the second page. The tab receives the
        // same index as given.
        if (index == -1 || index > GetReportPages().Count - 1)
        {
            GetReportPages().Add(page);
        }
        else
        {
            GetReportPages().Insert(index, page);
        }
        AddPageTab(page, index);
    }

    public void DeleteSelectedPage()
    {
        // CanRemove comes from the base tab control. When it is false the call returns without
        // asking or logging.
        if (!CanRemove)
            return;
        try
        {
            bool? canChange = GetWorkArea().SideBar.CanChangeSelection(false);
            if (canChange == false)
                return;
            ReportPage page = GetSelectedPage();
            // The index is taken before the removal, so the undo entry can put the page back where
            // it was.
            int index = GetReportPages().IndexOf(page);
            // Confirmation is asked only when the page holds report objects; answering no cancels
            // the delete.
            if (!CollectionUtil.IsListNullOrEmpty(page.ReportObjects) && !MessageDialogs.ConfirmYesNo(ResourceStrings.GetString(548520303), this))
                return;
            Loggers.Ui.Debug(ResourceStrings.GetString(548520254), page.Name, page.Module.DisplayName);
            UndoRedoManager.Push(new ReportPageDeleteAction(page, index));
            RemovePage(page);
        }
        catch (Exception ex)
        {
            Global.HandleException(ex, ResourceStrings.GetString(548520186), null);
        }
    }

    /// <summary>
    /// Detaches the shared header menu and the three designer handlers that AddPageTab attached, so
    /// the removed designer no longer reports to this view. The page then leaves the model before
    /// its tab is removed.
    /// </summary>
    public void RemovePage(ReportPage page)
    {
        ReportTab tab = FindPageTab(page);
        tab.HeaderContextMenu = null;
        tab.GetDesigner().SelectionChanging -= Designer_SelectionChanging;
        tab.GetDesigner().SelectionChanged -= Designer_SelectionChanged;
        tab.GetDesigner().ObjectLocationSizeChanged -= Designer_ObjectLocationSizeChanged;
        GetReport().Pages.Remove(page);
        RemoveTab(tab, true);
    }

    protected override void OnTabItemMoved(TabItemEx item, int oldIndex, int newIndex)
    {
        // The base moves the tab first. The model page is then moved to the same newIndex, which
        // assumes tab positions match page positions.
        base.OnTabItemMoved(item, oldIndex, newIndex);
        try
        {
            ReportPage page = ((ReportTab)item).GetPage();
            Loggers.Ui.Debug(ResourceStrings.GetString(548520093), new object[] { page.Name, oldIndex, newIndex, page.Report.Module.DisplayName });
            // The page order is captured as names before and after the move. The undo command
            // restores order by name.
            List<string> oldNames = GetReport().Pages.Names.ToList();
            GetReportPages().MoveItem(page, newIndex);
            List<string> newNames = GetReport().Pages.Names.ToList();
            UndoRedoManager.Push(new ReportModuleExtensionsCommand(GetReport(), oldNames, newNames));
        }
        catch (Exception ex)
        {
            Global.HandleException(ex, ResourceStrings.GetString(548520021), null);
        }
    }

    public void MovePageLeft()
    {
        try
        {
            ReportTab tab = GetSelectedPageTab();
            ReportPage page = tab.GetPage();
            Loggers.Ui.Debug(ResourceStrings.GetString(548520058), page.Name, page.Report.Module.DisplayName);
            // The target index is one less than the selected tab's index. For example, selected
            // index 2 becomes 1. The model page and the tab move to that same index.
            int newIndex = SelectedIndex - 1;
            List<string> oldNames = GetReport().Pages.Names.ToList();
            GetReportPages().MoveItem(page, newIndex);
            MoveTab(tab, newIndex);
            List<string> newNames = GetReport().Pages.Names.ToList();
            UndoRedoManager.Push(new ReportModuleExtensionsCommand(GetReport(), oldNames, newNames));
            // The moved tab is selected again once both the model and the tab strip have changed.
            SelectPageTab(tab);
        }
        catch (Exception ex)
        {
            Global.HandleException(ex, ResourceStrings.GetString(548519951), null);
        }
    }

    public void MovePageRight()
    {
        try
        {
            ReportTab tab = GetSelectedPageTab();
            ReportPage page = tab.GetPage();
            Loggers.Ui.Debug(ResourceStrings.GetString(548519983), page.Name, page.Report.Module.DisplayName);
            // The target index is one more than the selected tab's index. For example, selected
            // index 1 becomes 2. The model and the tab are then moved just as in MovePageLeft.
            int newIndex = SelectedIndex + 1;
            List<string> oldNames = GetReport().Pages.Names.ToList();
            GetReport().Pages.MoveItem(page, newIndex);
            MoveTab(tab, newIndex);
            List<string> newNames = GetReport().Pages.Names.ToList();
            UndoRedoManager.Push(new ReportModuleExtensionsCommand(GetReport(), oldNames, newNames));
            SelectPageTab(tab);
        }
        catch (Exception ex)
        {
            Global.HandleException(ex, ResourceStrings.GetString(548521923), null);
        }
    }

    private void ReorderPages()
    {
        // The dialog works on a copy of the pages, so a cancel leaves the report unchanged.
        ReportPageCollection pages = new ReportPageCollection(GetReport(), GetReportPages());
        // Changes are applied only when the dialog is confirmed and the new order differs from the
        // current one.
        if (ListReorderDialog<ReportPage>.ShowDialog(pages, ResourceStrings.GetString(548613903), null, ResourceStrings.GetString(548521954), null, null, Window.GetWindow(this)) && !pages.SequenceEqual(GetReportPages()))
        {
            List<string> oldNames = GetReport().Pages.Names.ToList();
            List<string> newNames = pages.Names.ToList();
            Loggers.Ui.Debug(ResourceStrings.GetString(548521870), GetReport().Module.DisplayName);
            UndoRedoManager.Push(new ReportModuleExtensionsCommand(GetReport(), oldNames, newNames));
            // The report takes the reordered copy. ReorderPages(names) then rebuilds both the tabs
            // and that collection from the names, and pagesChanged is raised only here.
            GetReport().Pages = pages;
            ReorderPages(newNames);
            OnPagesChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Rebuilds Items and the report's Pages in the order of pageNames. Tabs are keyed by page
    /// name, so Dictionary.Add throws on two pages with the same name, and a name without a tab
    /// throws KeyNotFoundException. For example, names ["B", "A"] give Items [tabB, tabA, add item]
    /// and Pages [B, A].
    /// </summary>
    public void ReorderPages(List<string> pageNames)
    {
        List<ReportTab> tabs = GetPageTabs();
        Dictionary<string, ReportTab> tabsByName = new Dictionary<string, ReportTab>();
        for (int i = 0; i <= tabs.Count - 1; i++)
        {
            tabsByName.Add(tabs[i].GetPage().Name, tabs[i]);
        }
        // The selected tab is remembered before Items.Clear and selected again afterwards.
        ReportTab selectedTab = GetSelectedPageTab();
        Items.Clear();
        GetReport().Pages.Clear();
        for (int i = 0; i <= pageNames.Count - 1; i++)
        {
            Items.Add(tabsByName[pageNames[i]]);
            GetReport().Pages.Add(tabsByName[pageNames[i]].GetPage());
        }
        // Items.Clear also removed the add-tab item, so it is appended again after the pages.
        Items.Add(AddTabItem2);
        SelectPageTab(selectedTab);
    }

    protected override void OnTabItemRenaming(ValueChangingEventArgs e)
    {
        // The base runs first. An exception from RenamePage cancels the rename, so the old title
        // stays, the error is shown, and no undo entry is pushed.
        base.OnTabItemRenaming(e);
        try
        {
            ReportPage page = ((ReportTab)e.Object).GetPage();
            RenamePage(page, e.GetNewValue());
            Loggers.Ui.Debug(ResourceStrings.GetString(548521896), e.GetOldValue(), e.GetNewValue(), GetModule().DisplayName);
            UndoRedoManager.Push(new ReportPageRenameAction(page, e.GetOldValue(), e.GetNewValue()));
        }
        catch (Exception ex)
        {
            e.Cancel = true;
            Loggers.App.Error(ex, ResourceStrings.GetString(548521849));
            MessageDialogs.ShowError(ex.Message, this);
        }
    }

    public void RenamePage(ReportPage page, string newName)
    {
        // Blank names are rejected. A name already used by another page is also rejected, while
        // renaming a page to its own name is allowed. For example, with pages "A" and "B",
        // renaming B to "A" throws, but renaming A to "A" succeeds.
        if (string.IsNullOrWhiteSpace(newName))
            throw new Exception(ResourceStrings.GetString(548521756));
        ReportPage existingPage = GetReport().Pages.FindByKey(newName);
        if (existingPage != null && existingPage != page)
            throw new Exception(ResourceStrings.GetString(548521788));
        // The collection's key changes before page.Name, so lookups by the new name work, and then
        // the tab title follows.
        GetReport().Pages.ChangeKey(page, newName);
        page.Name = newName;
        FindPageTab(page).Title = newName;
    }

    public bool HasSelectedPage()
    {
        return GetSelectedPage() != null;
    }

    public bool CanPastePage()
    {
        // Checks for the clipboard format that CopyPage writes and PastePage reads; both use this
        // same resource string.
        return Clipboard.ContainsData(ResourceStrings.GetString(548520831));
    }

    public void CopyPage()
    {
        if (!HasSelectedPage())
            return;
        try
        {
            // Image bytes are written into SerializedImage as Base64 before saving, so the page
            // XML carries the images. PastePage and PasteObjectAt decode them again.
            foreach (ReportImage image in GetSelectedPage().ReportObjects.OfType<ReportImage>())
            {
                if (image.ImageData != null)
                {
                    image.SerializedImage = Convert.ToBase64String(image.ImageData);
                }
            }
            XDocument document = new XDocument();
            document.Add(GetSelectedPage().Save(ResourceStrings.GetString(548521680)));
            string xml = document.ToString();
            ClipboardHelper.Copy(ResourceStrings.GetString(548520831), xml, this);
        }
        catch (Exception ex)
        {
            Loggers.App.Error(ex, ResourceStrings.GetString(548521727));
            MessageDialogs.ShowError(ResourceStrings.GetString(548604150) + ex.Message, this);
        }
    }

    /// <summary>
    /// Reads the page from clipboard XML, gives it a unique name, places it after afterPage in both
    /// the model and the tabs, and pushes a PastePageAction with that index. A null afterPage
    /// throws in the log call, and the catch shows the error.
    /// </summary>
    public async void PastePage(ReportPage afterPage)
    {
        if (!CanPastePage())
            return;
        try
        {
            Loggers.Ui.Debug(ResourceStrings.GetString(548520885), afterPage.Name, afterPage.Module.DisplayName);
            XDocument document = XDocument.Parse(Clipboard.GetData(ResourceStrings.GetString(548520831)).ToString());
            ReportPage page = new ReportPage();
            page.Read(document.Root);
            page.Name = ContractsUtil.GetUniqueName(page.Name, GetReport().Pages.Names, false);
            // The page and its tab are placed right after afterPage. If afterPage is not found,
            // IndexOf returns -1, which gives index 0.
            int index = GetReportPages().IndexOf(afterPage) + 1;
            // For example, with 3 pages, an afterPage at index 2 gives index 3, which is past the
            // last index, so the page is appended. An afterPage at index 0 gives an insert at 1.
            if (index > GetReportPages().Count - 1)
            {
                GetReportPages().Add(page);
            }
            else
            {
                GetReportPages().Insert(index, page);
            }
            // Table references are read only after the page is already in the report's Pages.
            foreach (ReportTable table in page.ReportTables)
            {
                table.ReadReferences(true);
            }
            foreach (ReportImage image in page.ReportObjects.OfType<ReportImage>())
            {
                if (!string.IsNullOrEmpty(image.SerializedImage))
                {
                    image.ImageData = Convert.FromBase64String(image.SerializedImage);
                }
            }
            // The tab is added at the same index the page took in the model, then selected, and
            // the undo entry is pushed.
            ReportTab tab = AddPageTab(page, index);
            SelectedItem = tab;
            UndoRedoManager.Push(new PastePageAction(page, index));
            WpfUtil.Refresh(this);
            await tab.RefreshAsync();
        }
        catch (Exception ex)
        {
            Loggers.App.Error(ex, ResourceStrings.GetString(548520735));
            MessageDialogs.ShowError(string.Concat(ResourceStrings.GetString(548520707), ex.Message), this);
        }
    }

    public void CopyObject()
    {
        if (GetSelectedObject() == null)
            return;
        try
        {
            XDocument document = new XDocument();
            ReportImage image = GetSelectedObject() as ReportImage;
            if (image != null && image.ImageData != null)
            {
                image.SerializedImage = Convert.ToBase64String(image.ImageData);
            }
            // The root element is named after the object's CLR type, so PasteObjectAt can rebuild
            // the same type through ReportObject.Create. Objects use a clipboard format separate
            // from pages.
            document.Add(GetSelectedObject().Save(GetSelectedObject().GetType().Name));
            string xml = document.ToString();
            ClipboardHelper.Copy(ResourceStrings.GetString(548520678), xml, this);
        }
        catch (Exception ex)
        {
            Loggers.App.Error(ex, ResourceStrings.GetString(548521700));
            MessageDialogs.ShowError(ResourceStrings.GetString(548604150) + ex.Message, this);
        }
    }

    public bool CanPasteObject()
    {
        return Clipboard.ContainsData(ResourceStrings.GetString(548520678));
    }

    /// <summary>
    /// The paste location is used unrounded, unlike PlaceReportObject. The object joins the page
    /// model before the designer. Without a selected page the log call throws and the catch shows
    /// the error.
    /// </summary>
    public async void PasteObjectAt(Point location)
    {
        if (!CanPasteObject())
            return;
        try
        {
            Loggers.Ui.Debug(ResourceStrings.GetString(548520670), GetSelectedPage().Name, GetSelectedPage().Module.DisplayName);
            XDocument document = XDocument.Parse(Clipboard.GetData(ResourceStrings.GetString(548520678)).ToString());
            ReportObject reportObject = ReportObject.Create(document.Root.Name.LocalName);
            reportObject.Read(document.Root);
            reportObject.Left = location.X;
            reportObject.Top = location.Y;
            GetSelectedPage().ReportObjects.Add(reportObject);
            // A table reads its references; an image with serialized data decodes it back into
            // ImageData.
            ReportTable table = reportObject as ReportTable;
            if (table != null)
            {
                table.ReadReferences(true);
            }
            else
            {
                ReportImage image = reportObject as ReportImage;
                if (image != null && !string.IsNullOrEmpty(image.SerializedImage))
                {
                    image.ImageData = Convert.FromBase64String(image.SerializedImage);
                }
            }
            ResizableReportItem control = GetSelectedDesigner().AddReportObject(reportObject, true);
            // The undo entry is pushed after the designer has added the control.
            UndoRedoManager.Push(new ReportObjectItem(reportObject, GetSelectedPage()));
            WpfUtil.Refresh(this);
            ReportTable pastedTable = reportObject as ReportTable;
            // Totals are computed only for a pasted table whose table is present and whose view
            // has totals, before its control refreshes.
            if (pastedTable != null && !pastedTable.IsTableMissing && pastedTable.TableView.HasTotals)
            {
                Morph.Engine.Totals.Calculate(pastedTable.Table.LastAction);
            }
            await control.RefreshAsync();
        }
        catch (Exception ex)
        {
            Loggers.Ui.Error(ex, ResourceStrings.GetString(548520580));
            MessageDialogs.ShowError(string.Concat(ResourceStrings.GetString(548520626), ex.Message), this);
        }
    }

    /// <summary>
    /// The Add/Remove pairs combine and remove plain delegates. Removing a handler that was never
    /// added leaves the delegate unchanged.
    /// </summary>
    public void AddPagesChanged(EventHandler handler)
    {
        _pagesChanged += handler;
    }

    public void RemovePagesChanged(EventHandler handler)
    {
        _pagesChanged -= handler;
    }

    public void AddSelectionChanging(CancelObjectEventHandler handler)
    {
        _selectionChanging += handler;
    }

    public void RemoveSelectionChanging(CancelObjectEventHandler handler)
    {
        _selectionChanging -= handler;
    }

    public void AddSelectionChanged(EventHandler handler)
    {
        _selectionChanged += handler;
    }

    public void RemoveSelectionChanged(EventHandler handler)
    {
        _selectionChanged -= handler;
    }

    public void AddObjectLocationSizeChanged(ObjectEventHandler handler)
    {
        _objectLocationSizeChanged += handler;
    }

    public void RemoveObjectLocationSizeChanged(ObjectEventHandler handler)
    {
        _objectLocationSizeChanged -= handler;
    }

    private void OnPagesChanged(EventArgs e)
    {
        // The null-conditional invoke makes raising with no subscribers a no-op. The other three
        // On... methods work the same way.
        _pagesChanged?.Invoke(this, e);
    }

    private void OnSelectionChanging(CancelObjectEventArgs e)
    {
        _selectionChanging?.Invoke(this, e);
    }

    private void OnSelectionChanged(EventArgs e)
    {
        _selectionChanged?.Invoke(this, e);
    }

    private void OnObjectLocationSizeChanged(object obj)
    {
        _objectLocationSizeChanged?.Invoke(this, new ObjectEventArgs(obj));
    }

    /// <summary>
    /// Enabled states are worked out again each time the menu opens, using the same checks as
    /// OnCommandStatusRequested. Rename and copy are never disabled here.
    /// </summary>
    private void HeaderContextMenu_Opened(object sender, RoutedEventArgs e)
    {
        _moveLeftMenuItem.IsEnabled = CanMoveLeft;
        _moveRightMenuItem.IsEnabled = CanMoveRight;
        _reorderMenuItem.IsEnabled = CanReorder;
        _pasteMenuItem.IsEnabled = CanPastePage();
        _deleteMenuItem.IsEnabled = CanRemove;
        _goToMenuItem.IsEnabled = HasMultipleVisibleTabs();
    }

    private void HeaderContextMenu_Closed(object sender, RoutedEventArgs e)
    {
        // Because the menu is shared by every tab header, the target left from the last opening is
        // cleared and placement goes back to the mouse.
        _headerContextMenu.PlacementTarget = null;
        _headerContextMenu.Placement = PlacementMode.Mouse;
    }
}
